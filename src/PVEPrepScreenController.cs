using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The prep screen of a story quest (frontEnd_event, given "Quest"): the player's lineup against
/// the quest's opponents, with their link, trainer and matchup marks. The player picks a wrestler
/// for each slot from the select banner, then fights: the lineup and opponents go to the game
/// state and the battle scene loads. Its static helpers are shared with the PVP prep screen.
/// </summary>
public class PVEPrepScreenController : UIScreen
{
	/// <summary>
	/// A player's wrestler below this share of health gets a warning before the match.
	/// </summary>
	private const float LOW_HEALTH_WARNING = 0.25f;

	[Header("Lineups")]
	public GameObject PlayerSSGroup;
	public GameObject OpponentSSGroup;
	public Text TotalTalentText;
	public Text OpponentTalentText;
	public Text QuestNameText;
	public Button FightButton;

	[Header("Prefabs and tweens")]
	public GameObject RPSAdvantagePrefab;
	public GameObject RPSAdvantagePrefab_lowres;
	public UITweenController ShowManageWidgetTween1v1;
	public UITweenController ShowManageWidgetTween2v2Slot1;
	public UITweenController ShowManageWidgetTween2v2Slot2;

	/// <summary>
	/// Set while the screen is handing over to another (a roster screen, the battle), so a second
	/// tap does not start it twice; cleared when the screen has focus again.
	/// </summary>
	public bool InTransition;

	private int mSelectedSlot = 1;
	private WrestlerItem[] mOpponents = new WrestlerItem[0];

	/// <summary>
	/// The quest being prepared.
	/// </summary>
	public QuestData Quest { get; private set; }

	/// <summary>
	/// The layout of the match: how many wrestlers each side fields.
	/// </summary>
	public PrepType MatchPrepType { get; private set; }

	private PVEPrepScreenWrestlerSlot[] PlayerSlots
	{
		get { return PlayerSSGroup != null ? PlayerSSGroup.GetComponentsInChildren<PVEPrepScreenWrestlerSlot>(true) : new PVEPrepScreenWrestlerSlot[0]; }
	}

	private PVEPrepScreenWrestlerSlot[] OpponentSlots
	{
		get { return OpponentSSGroup != null ? OpponentSSGroup.GetComponentsInChildren<PVEPrepScreenWrestlerSlot>(true) : new PVEPrepScreenWrestlerSlot[0]; }
	}

	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		GameStateData state = Singleton<PlayerInfoScript>.Instance.StateData;
		Quest = info != null ? info.TryGet<QuestData>("Quest") : null;
		if (Quest == null)
		{
			Quest = state.CurrentActiveQuest;
		}
		InTransition = false;
		state.IsPVP = false;
		MatchPrepType = GetPrepType(GetMatchType());

		mOpponents = new WrestlerItem[0];
		if (Quest != null)
		{
			List<WrestlerItem> opponents = new List<WrestlerItem>();
			foreach (QuestLoadoutData loadout in Quest.SetLoadouts)
			{
				WrestlerItem opponent = BuildOpponentWrestler(loadout);
				if (opponent != null)
				{
					opponents.Add(opponent);
				}
			}
			mOpponents = opponents.ToArray();
		}

		FillLineup();
		Populate();
		return base.PushRoutine(info);
	}

	public override void OnFocus()
	{
		InTransition = false;
		Populate();
		base.OnFocus();
	}

	/// <summary>
	/// The slots follow their wrestlers' health as it recovers or is healed.
	/// </summary>
	private void Update()
	{
		foreach (PVEPrepScreenWrestlerSlot slot in PlayerSlots)
		{
			slot.Refresh();
		}
	}

	public override IEnumerator PopRoutine()
	{
		if (Singleton<MapCylinderController>.HasInstance)
		{
			Singleton<MapCylinderController>.Instance.QuestSelected = false;
		}
		return base.PopRoutine();
	}

	public SpecialMatchType GetMatchType()
	{
		return Quest != null ? Quest.MatchType : SpecialMatchType.Single;
	}

	/// <summary>
	/// Opens the wrestler select banner for the slot (numbered from 1); the wrestler in the other
	/// slot's group and wrestlers failing the slot's requirement are locked in it.
	/// </summary>
	public void OnBookButtonPressed(int slot)
	{
		if (InTransition)
		{
			return;
		}
		mSelectedSlot = Mathf.Max(1, slot);

		WrestlerSelectBanner banner = WrestlerSelectBanner.GetDefaultBanner();
		if (banner == null)
		{
			return;
		}
		WrestlerItem[] lineup = Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers;
		WrestlerItem other = null;
		for (int i = 0; i < GetPlayerCount() && i < lineup.Length; i++)
		{
			if (i != mSelectedSlot - 1 && lineup[i] != null)
			{
				other = lineup[i];
				break;
			}
		}
		banner.Open(WrestlerSelectBanner.SelecMode.BattlePrep, null, null, other, GetRequirement(mSelectedSlot));
	}

	/// <summary>
	/// The select banner closed: the wrestler picked in it (the roster's current one) takes the
	/// slot it was opened for, unless it is already in the lineup or cannot fight this match.
	/// </summary>
	public void WrestlerSelectBannerClosed()
	{
		WrestlerItem picked = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler();
		WrestlerItem[] lineup = Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers;
		int index = mSelectedSlot - 1;
		if (picked != null && index >= 0 && index < lineup.Length && index < GetPlayerCount()
			&& System.Array.IndexOf(lineup, picked) < 0 && picked.CanHeFightThisMatch(GetRequirement(mSelectedSlot)))
		{
			lineup[index] = picked;
		}
		Populate();
	}

	/// <summary>
	/// The consumables button (while consumables are released): the consumables to take into the
	/// match, shown against the quest's opponents.
	/// </summary>
	public void OnClickConsumables()
	{
		if (InTransition || !Singleton<UIManager>.Instance.Consumable_r11_Active)
		{
			return;
		}
		SetOpponents(Singleton<PlayerInfoScript>.Instance.StateData);
		Singleton<UIManager>.Instance.QueuePush("frontEnd_consumables", null);
	}

	public void OnRPSInfoPressed()
	{
		Singleton<UIManager>.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("all_rps_popup"), null);
	}

	/// <summary>
	/// Takes the server's wrestler update at the start of the match: the lineup is read again
	/// from the roster, and the battle loads when no one in it is injured.
	/// </summary>
	public void ConfirmWrestlerHealthFF(List<object> updatedWrestlers)
	{
		List<WrestlerItem> roster = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers;
		WrestlerItem[] lineup = Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers;
		for (int i = 0; i < lineup.Length; i++)
		{
			if (lineup[i] != null && lineup[i].Form != null)
			{
				string id = lineup[i].Form.ID;
				lineup[i] = roster.Find(w => w != null && w.Form != null && w.Form.ID == id) ?? lineup[i];
			}
		}
		Populate();

		if (FindInjured() != null)
		{
			InTransition = false;
			Singleton<SimplePopupController>.Instance.ShowMessage(LORNETIALocalization.Get("!!PVP_INJURED_WRESTLER"), LORNETIALocalization.Get("!!PVP_INJURED_WRESTLER_DESC"));
			return;
		}
		sLoadBattleScene(Quest);
	}

	/// <summary>
	/// The fight button: the lineup must be full and uninjured; after any warning the player
	/// agrees to, the match starts.
	/// </summary>
	public void OnClickFight()
	{
		if (InTransition || Quest == null)
		{
			return;
		}
		WrestlerItem[] lineup = Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers;
		for (int i = 0; i < GetPlayerCount(); i++)
		{
			if (i >= lineup.Length || lineup[i] == null)
			{
				Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
				return;
			}
		}
		if (FindInjured() != null)
		{
			Singleton<SimplePopupController>.Instance.ShowMessage(LORNETIALocalization.Get("!!PVP_INJURED_WRESTLER"), LORNETIALocalization.Get("!!PVP_INJURED_WRESTLER_DESC"));
			return;
		}

		WrestlerItem second = GetPlayerCount() > 1 ? lineup[1] : null;
		WrestlerItem oppBoss = mOpponents.Length > 0 ? mOpponents[0] : null;
		WrestlerItem oppMenace = mOpponents.Length > 1 ? mOpponents[1] : null;
		if (CheckForWarningMessage(lineup[0], second, oppBoss, oppMenace, MatchStart))
		{
			return;
		}
		MatchStart();
	}

	/// <summary>
	/// A quest opponent: the loadout's wrestler at full health; null without a loadout.
	/// </summary>
	public static WrestlerItem BuildOpponentWrestler(QuestLoadoutData loadout)
	{
		if (loadout == null || string.IsNullOrEmpty(loadout.WrestlerID))
		{
			return null;
		}
		WrestlerItem opponent = new WrestlerItem(loadout);
		opponent.IsPlayerOwned = false;
		return opponent;
	}

	/// <summary>
	/// The text shown when the server refuses to start or end a match: the reason and the match's
	/// book, league, quest and difficulty.
	/// </summary>
	public static string MatchStartError(int errorCode, string bookID, int difficulty, string leagueID, string questID)
	{
		return string.Format("{0}\n({1}: {2} / {3} / {4} / {5})", LORNETIALocalization.Get("!!MATCH_START_ERROR"), errorCode, bookID, leagueID, questID, difficulty);
	}

	/// <summary>
	/// Shows on each slot the trainer boosts and the link bonus of its wrestler.
	/// </summary>
	public static void UpdateLinkAndTrainerIcons(PVEPrepScreenWrestlerSlot[] slots, bool isOpponent, WrestlerItem[] wrestlers)
	{
		if (slots == null)
		{
			return;
		}
		for (int i = 0; i < slots.Length; i++)
		{
			if (slots[i] == null)
			{
				continue;
			}
			WrestlerItem wrestler = wrestlers != null && i < wrestlers.Length ? wrestlers[i] : null;
			if (wrestler == null)
			{
				slots[i].UpdateBoostsFX(0, false);
				continue;
			}
			int trainers = Singleton<BoostController>.Instance.GetBoostCountOfWreslter(wrestler, isOpponent);
			bool linked = Singleton<LinkBonusController>.Instance.GetLinkBoostWithWrestler(wrestler, isOpponent) != null;
			slots[i].UpdateBoostsFX(trainers, linked);
		}
	}

	/// <summary>
	/// Before a match: when a wrestler of the player's (first, second) is low on health, or the
	/// opponents (boss, menace) outweigh the player's team in talent, asks whether to fight anyway
	/// (onContinue runs on yes) and returns true; otherwise returns false and asks nothing.
	/// </summary>
	public static bool CheckForWarningMessage(WrestlerItem first, WrestlerItem second, WrestlerItem oppBoss, WrestlerItem oppMenace, SimplePopupController.PopupButtonCallback onContinue)
	{
		List<string> warnings = new List<string>();
		if (IsLowOnHealth(first) || IsLowOnHealth(second))
		{
			warnings.Add(LORNETIALocalization.Get("!!WARNING_LOW_HEALTH"));
		}
		int talent = (first != null ? first.Talent : 0) + (second != null ? second.Talent : 0);
		int opponentTalent = (oppBoss != null ? oppBoss.Talent : 0) + (oppMenace != null ? oppMenace.Talent : 0);
		if (opponentTalent > talent)
		{
			warnings.Add(LORNETIALocalization.Get("!!WARNING_STRONGER_OPPONENT"));
		}
		if (warnings.Count == 0)
		{
			return false;
		}
		Singleton<SimplePopupController>.Instance.ShowPrompt(LORNETIALocalization.Get("!!WARNING"), string.Join("\n", warnings.ToArray()), onContinue);
		return true;
	}

	/// <summary>
	/// Loads the battle of the quest; a story quest is remembered as the one played last and the
	/// front end returns to its map (the PVP hub after a PVP match).
	/// </summary>
	public static void sLoadBattleScene(QuestData quest)
	{
		PlayerInfoScript player = Singleton<PlayerInfoScript>.Instance;
		SceneFlowManager sceneFlow = LORNETIASingleton<SceneFlowManager>.Instance;
		if (player.StateData.IsPVP)
		{
			sceneFlow.SetReturnLocation(SceneFlowManager.ReturnLocation.PVPMain);
		}
		else
		{
			if (quest != null)
			{
				player.SaveData.PVEProgressionData.LastActiveQuest = quest.ID;
			}
			sceneFlow.SetReturnLocation(player.StateData.IsFightCard ? SceneFlowManager.ReturnLocation.FightCardHub : SceneFlowManager.ReturnLocation.Map);
		}
		if (quest != null && player.StateData.CurrentActiveQuest != quest)
		{
			player.StateData.SetActiveQuest(quest, quest.League);
		}
		sceneFlow.LoadBattleScene(false);
	}

	/// <summary>
	/// Puts the lineup and the opponents into the game state and loads the battle.
	/// </summary>
	private void MatchStart()
	{
		InTransition = true;
		GameStateData state = Singleton<PlayerInfoScript>.Instance.StateData;
		for (int i = 0; i < state.PlayerWrestlers.Length; i++)
		{
			if (i >= GetPlayerCount())
			{
				state.PlayerWrestlers[i] = null;
			}
		}
		SetOpponents(state);
		state.IsPVP = false;
		state.IsFactionFeud = false;
		state.IsFightCard = Quest.League != null && Singleton<FightCardManager>.Instance.GetFightCardOfLeagueID(Quest.League.ID) != null;
		state.SetActiveQuest(Quest, Quest.League);
		Singleton<PlayerInfoScript>.Instance.SaveWP(() => sLoadBattleScene(Quest));
	}

	private void SetOpponents(GameStateData state)
	{
		for (int i = 0; i < state.OpponentWrestlers.Length; i++)
		{
			state.OpponentWrestlers[i] = i < mOpponents.Length ? mOpponents[i] : null;
		}
	}

	/// <summary>
	/// Fills the empty places of the lineup: the roster's current wrestler first, then the most
	/// talented uninjured wrestlers of other groups that meet the slot's requirement.
	/// </summary>
	private void FillLineup()
	{
		WrestlerItem[] lineup = Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers;
		List<WrestlerItem> roster = new List<WrestlerItem>(Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers);
		roster.RemoveAll(w => w == null || w.Form == null);
		roster.Sort((a, b) => b.Talent.CompareTo(a.Talent));

		if (lineup.Length > 0 && lineup[0] == null)
		{
			lineup[0] = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler();
		}
		for (int i = 0; i < GetPlayerCount() && i < lineup.Length; i++)
		{
			string requirement = GetRequirement(i + 1);
			if (lineup[i] != null && lineup[i].CanHeFightThisMatch(requirement))
			{
				continue;
			}
			lineup[i] = roster.Find(w => !w.IsInjured() && w.CanHeFightThisMatch(requirement)
				&& System.Array.Find(lineup, o => o != null && o.Form != null && o.Form.GroupID == w.Form.GroupID) == null);
		}
	}

	private void Populate()
	{
		WrestlerItem[] lineup = Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers;
		int players = GetPlayerCount();
		WrestlerItem[] shown = new WrestlerItem[players];
		PVEPrepScreenWrestlerSlot[] playerSlots = PlayerSlots;
		int talent = 0;
		for (int i = 0; i < playerSlots.Length; i++)
		{
			WrestlerItem wrestler = i < players && i < lineup.Length ? lineup[i] : null;
			if (i < players)
			{
				shown[i] = wrestler;
			}
			playerSlots[i].SlotMode = WrestlerSlotMode.PVE;
			playerSlots[i].Populate(wrestler, false);
			if (wrestler != null)
			{
				talent += wrestler.Talent;
			}
		}

		PVEPrepScreenWrestlerSlot[] opponentSlots = OpponentSlots;
		int opponentTalent = 0;
		for (int i = 0; i < opponentSlots.Length; i++)
		{
			WrestlerItem opponent = i < mOpponents.Length ? mOpponents[i] : null;
			opponentSlots[i].SlotMode = WrestlerSlotMode.PVE;
			opponentSlots[i].Populate(opponent, true);
			if (opponent != null)
			{
				opponentTalent += opponent.Talent;
			}
		}

		if (TotalTalentText != null)
		{
			TotalTalentText.text = talent.ToString();
		}
		if (OpponentTalentText != null)
		{
			OpponentTalentText.text = opponentTalent.ToString();
		}
		if (QuestNameText != null && Quest != null)
		{
			QuestNameText.text = LORNETIALocalization.Get(Quest.LevelName);
		}
		if (FightButton != null)
		{
			FightButton.interactable = System.Array.IndexOf(shown, null) < 0;
		}

		Singleton<LinkBonusController>.Instance.UpdateLinkBonuses(shown, mOpponents);
		if (Singleton<UIManager>.Instance.DevTrainer_Active)
		{
			Singleton<BoostController>.Instance.UpdatePreviewBoosts(shown, mOpponents, Singleton<PlayerInfoScript>.Instance.StateData.IsFightCard);
			UpdateLinkAndTrainerIcons(playerSlots, false, shown);
			UpdateLinkAndTrainerIcons(opponentSlots, true, mOpponents);
		}
	}

	private int GetPlayerCount()
	{
		return Mathf.Min(WPGame.GetPlayerWrestlerCount(GetMatchType()), GameStateData.MAX_WRESTLERS_PER_SIDE);
	}

	/// <summary>
	/// What the slot (numbered from 1) requires: the quest's requirement for it, else the quest's
	/// stable; null for nothing.
	/// </summary>
	private string GetRequirement(int slot)
	{
		if (Quest == null)
		{
			return null;
		}
		if (Quest.QuestRequirements != null && slot - 1 < Quest.QuestRequirements.Length && !string.IsNullOrEmpty(Quest.QuestRequirements[slot - 1]))
		{
			return Quest.QuestRequirements[slot - 1];
		}
		return string.IsNullOrEmpty(Quest.StableGroupRequirement) ? null : Quest.StableGroupRequirement;
	}

	private WrestlerItem FindInjured()
	{
		WrestlerItem[] lineup = Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers;
		for (int i = 0; i < GetPlayerCount() && i < lineup.Length; i++)
		{
			if (lineup[i] != null && lineup[i].IsInjured())
			{
				return lineup[i];
			}
		}
		return null;
	}

	private static bool IsLowOnHealth(WrestlerItem wrestler)
	{
		return wrestler != null && wrestler.HP > 0 && wrestler.GetCurrentHP() < wrestler.HP * LOW_HEALTH_WARNING;
	}

	private static PrepType GetPrepType(SpecialMatchType matchType)
	{
		int players = WPGame.GetPlayerWrestlerCount(matchType);
		if (players >= 3)
		{
			return PrepType.Match_3v3;
		}
		if (players == 2)
		{
			return PrepType.Match_2v2;
		}
		switch (matchType.GetOpponentCount())
		{
			case 1:
				return PrepType.Match_1v1;
			case 2:
				return PrepType.Match_1v1v1;
			default:
				return PrepType.Match_1v3;
		}
	}
}
