using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The fight card screen: a fight card's hub (frontEnd_fight_card_hub, given "FightCard") or a
/// faction feud member's card (frontEnd_factionfeud_fightcard, given "FactionFeud",
/// "FactionFeudMember", "FactionFeudMemberAllianceName" and "IsOpponentFactionFeudMember"). It
/// shows the card's title and team and tints itself in the card's colours; a feud member's card
/// claims the member and starts the fight against them.
/// </summary>
public class FightClubController : UIScreen
{
	/// <summary>
	/// The quest the battle plays a feud fight on.
	/// </summary>
	private const string FeudQuestID = "Q_NXT_001";

	public Text TitleText;
	public Text TotalTalentText;
	public Image[] BGColor1Images;
	public Image[] AccentColor1Images;

	private FightCard mFightCard;
	private FactionFeudData mFeud;
	private FactionFeudMember mFeudMember;
	private string mFeudMemberAllianceName;

	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		if (info != null)
		{
			mFightCard = info.TryGet<FightCard>("FightCard");
			mFeud = info.TryGet<FactionFeudData>("FactionFeud");
			mFeudMember = info.TryGet<FactionFeudMember>("FactionFeudMember");
			mFeudMemberAllianceName = info.TryGet<string>("FactionFeudMemberAllianceName");
		}
		Refresh();
		return base.PushRoutine(info);
	}

	public override void OnFocus()
	{
		Refresh();
		base.OnFocus();
	}

	/// <summary>
	/// The title the top bar shows: a feud member's name with their faction's, or the fight
	/// card's league name (localized); empty without either.
	/// </summary>
	public string GetCardTitle()
	{
		if (mFeudMember != null)
		{
			if (string.IsNullOrEmpty(mFeudMemberAllianceName))
			{
				return mFeudMember.name;
			}
			return mFeudMember.name + " - " + mFeudMemberAllianceName;
		}
		if (mFightCard != null && mFightCard.League != null)
		{
			return LORNETIALocalization.Get(mFightCard.League.Name);
		}
		return string.Empty;
	}

	private void Refresh()
	{
		if (TitleText != null)
		{
			TitleText.text = GetCardTitle();
		}

		int talent = 0;
		if (mFeudMember != null)
		{
			talent = mFeudMember.totalTalent;
		}
		else if (mFightCard != null)
		{
			talent = mFightCard.LockedTotalTalent;
			if (talent == 0)
			{
				foreach (WrestlerItem wrestler in mFightCard.Wrestlers)
				{
					if (wrestler != null)
					{
						talent += wrestler.Talent;
					}
				}
			}
		}
		if (TotalTalentText != null)
		{
			TotalTalentText.text = talent.ToString();
		}

		Color background = Color.white;
		Color accent = Color.white;
		if (mFightCard != null)
		{
			background = mFightCard.Data.PrimaryColor_1;
			accent = mFightCard.Data.SecondaryColor_1;
		}
		else if (mFeud != null)
		{
			background = mFeud.primaryColor1;
			accent = mFeud.secondaryColor1;
		}
		Tint(BGColor1Images, background);
		Tint(AccentColor1Images, accent);
	}

	/// <summary>
	/// A feud member's fight button: claims the member (unless the player holds the claim) and
	/// starts the feud fight, the player's first uninjured wrestler of their team against the
	/// member's; with none to fight, nothing starts.
	/// </summary>
	public void OnClickFight()
	{
		if (mFeudMember == null)
		{
			return;
		}
		FactionFeudManager feud = Singleton<FactionFeudManager>.Instance;
		FactionFeudMember me = feud.curAllianceMatchup != null ? feud.curAllianceMatchup.GetMemberByID(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID) : null;
		WrestlerItem mine = me != null ? System.Array.Find(me.wrestlers, w => w != null && !w.IsInjured()) : null;
		WrestlerItem theirs = System.Array.Find(mFeudMember.wrestlers, w => w != null && !w.IsInjured());
		if (mine == null || theirs == null)
		{
			Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
			return;
		}
		feud.ClaimOpponent(mFeudMember, delegate(bool claimed)
		{
			if (!claimed)
			{
				return;
			}
			GameStateData state = Singleton<PlayerInfoScript>.Instance.StateData;
			state.IsPVP = false;
			state.IsFightCard = false;
			state.IsFactionFeud = true;
			System.Array.Clear(state.PlayerWrestlers, 0, state.PlayerWrestlers.Length);
			System.Array.Clear(state.OpponentWrestlers, 0, state.OpponentWrestlers.Length);
			state.PlayerWrestlers[0] = mine;
			state.OpponentWrestler = theirs;
			// The battle plays every feud fight on this quest (WPGame.Setup).
			QuestData quest = QuestDataManager.Instance.GetDataWithDifficulty(FeudQuestID, Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty());
			state.SetActiveQuest(quest, quest.League);
			LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.FactionFeud);
			LORNETIASingleton<SceneFlowManager>.Instance.LoadBattleScene(false);
		});
	}

	/// <summary>
	/// Lets the player's claim on the feud member go.
	/// </summary>
	public void OnClickRelease()
	{
		Singleton<FactionFeudManager>.Instance.ReleaseOpponent();
	}

	private static void Tint(Image[] images, Color color)
	{
		if (images == null)
		{
			return;
		}
		foreach (Image image in images)
		{
			if (image != null)
			{
				image.color = color;
			}
		}
	}
}
