using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The battle's state of one side's wrestler: health, moves and their meters, badges, pin and
/// submission state, and the timed effects on it (damage boosts, bleeds, recurring effects).
/// Serializable, as WPGame's public player arrays are: they start empty in the scene.
/// </summary>
[Serializable]
public class PlayerState
{
	/// <summary>
	/// A timed percent change to the damage of one gem colour.
	/// </summary>
	public class DamageBoostInfo
	{
		public GemType color;
		public float damageBoostPercent;
		public int turnsLeft;
	}

	/// <summary>
	/// Damage taken at each turn start for a number of turns.
	/// </summary>
	public class BleedInfo
	{
		public int damage;
		public int turnsLeft;
		public int increase;
	}

	/// <summary>
	/// A move's effect that runs its callback at each of the owner's turn starts. Type is the
	/// effect's script name, shown by the status display.
	/// </summary>
	public class RecurringEffectInfo
	{
		public AbilityState ability;
		public int turnsLeft;
		public Func<object, bool> callback;
		public object param;
		public string Type;
		public bool endsTurn;
		public bool ownTurn;
	}

	public PlayerType Type;
	public int allPlayersIndex;
	public WrestlerItem Wrestler;
	public int HP;
	public int MaxHP;

	private List<float> m_StatsFactors;
	// True for an opponent of a quest whose table row sets DumbAI.
	private bool m_DumbAI;
	public float MatchStartHP;
	public int TurnCount;
	public int totalDamageDealt;
	public List<AbilityState> AbilitySet = new List<AbilityState>();
	public AbilityState PassiveAbility;
	public List<BadgeItem> BadgeSet = new List<BadgeItem>();

	public bool pinned;
	public int pinCount;
	public int pinnedGemCount;
	public GemType pinnedGemType;
	public int pinnedCounter;
	public int origPinnedCounter;
	public bool cantBePinned;
	public bool cantBreakPin;
	public bool cantLose;

	public bool inSubmission;
	public float submissionDamage;
	public int submissionTurnCount;
	public GemType submissionReplacedGemType;
	public GemSelectionType submissionSelectionType;
	public GemModifier submissionReplaceGemModifier;
	public object submissionReplaceGemModifierParam1;
	public object submissionReplaceGemModifierParam2;

	public List<DamageBoostInfo> damageBoostList = new List<DamageBoostInfo>();
	public List<BleedInfo> bleedList = new List<BleedInfo>();
	public List<RecurringEffectInfo> recurringEffectList = new List<RecurringEffectInfo>();

	private float m_DamageBonusWhilePinned;

	private PlayerState()
	{
	}

	/// <summary>
	/// A user-side state outside any match slot for a character's wrestler (CharacterData's
	/// CreatePlayerState).
	/// </summary>
	public PlayerState(CharacterData character)
	{
		Type = PlayerType.User;
		allPlayersIndex = -1;
		if (character != null && character.wrestlerData != null)
		{
			Init(PlayerType.User, new WrestlerItem(character.wrestlerData));
		}
	}

	/// <summary>
	/// An empty state for a side; allPlayersIndex is its slot in WPGame.AllPlayers (-1 outside a
	/// match). Init gives it a wrestler.
	/// </summary>
	public static PlayerState Create(PlayerType type, int allPlayersIndex)
	{
		PlayerState state = new PlayerState();
		state.Type = type;
		state.allPlayersIndex = allPlayersIndex;
		return state;
	}

	/// <summary>
	/// Puts wrestler on this side: full boosted health, its moves, passive and badges.
	/// </summary>
	public void Init(PlayerType type, WrestlerItem wrestler)
	{
		Type = type;
		Wrestler = wrestler;
		AbilitySet.Clear();
		BadgeSet.Clear();
		PassiveAbility = null;
		if (wrestler != null)
		{
			if (wrestler.AbilitySet != null)
			{
				foreach (AbilityItem item in wrestler.AbilitySet)
				{
					AbilityState state = item != null ? AbilityState.Create(type, item, false, this) : null;
					if (state != null && item.Form != null && item.Form.WTCall != WhenToCall.None && PassiveAbility == null)
					{
						PassiveAbility = state;
					}
					AbilitySet.Add(state);
				}
			}
			if (wrestler.BadgeSet != null)
			{
				foreach (BadgeItem badge in wrestler.BadgeSet)
				{
					if (badge != null)
					{
						BadgeSet.Add(badge);
					}
				}
			}
		}
		m_StatsFactors = FindQuestStatsFactors(type, wrestler);
		QuestData quest = OpponentQuest(type);
		m_DumbAI = quest != null && quest.ContainsDumbAI();
		Reset();
		UpdateStats();
		HP = MaxHP;
		MatchStartHP = HP;
	}

	/// <summary>
	/// The active quest's AI stats factors for an opponent of a PVE match (the loadout of the
	/// wrestler, or that holds its group; the last when several do), as the prep screen and the superstar info
	/// show them: index 0 scales health, 1, 4, 5, 6, 7 and 8 the colours' stats. Null for the
	/// player's side, PVP and faction feud opponents.
	/// </summary>
	private static List<float> FindQuestStatsFactors(PlayerType type, WrestlerItem wrestler)
	{
		QuestData quest = OpponentQuest(type);
		if (wrestler == null || wrestler.Form == null || quest == null)
		{
			return null;
		}
		List<float> found = null;
		foreach (QuestLoadoutData loadout in quest.SetLoadouts)
		{
			if ((loadout.WrestlerID == wrestler.Form.ID || loadout.WrestlerID.Contains(wrestler.Form.GroupID)) && loadout.AIStatsFactors.Count > 8)
			{
				found = loadout.AIStatsFactors;
			}
		}
		return found;
	}

	/// <summary>
	/// The active quest, when this side plays its opponents in a PVE match; null for the player's
	/// side, PVP and faction feud opponents.
	/// </summary>
	private static QuestData OpponentQuest(PlayerType type)
	{
		GameStateData state = Singleton<PlayerInfoScript>.Instance.StateData;
		return type == PlayerType.User || state.IsPVP || state.IsFactionFeud ? null : state.CurrentActiveQuest;
	}

	private static int StatsFactorIndex(GemType type)
	{
		switch (type)
		{
			case GemType.Black: return 1;
			case GemType.Red: return 4;
			case GemType.Blue: return 5;
			case GemType.Green: return 6;
			case GemType.Yellow: return 7;
			case GemType.Purple: return 8;
		}
		return -1;
	}

	/// <summary>
	/// Clears the pin, submission and timed effects and the turn count, keeping health.
	/// </summary>
	public void Reset()
	{
		pinned = false;
		pinnedGemCount = 0;
		pinnedCounter = 0;
		origPinnedCounter = 0;
		inSubmission = false;
		submissionDamage = 0f;
		submissionTurnCount = 0;
		TurnCount = 0;
		damageBoostList.Clear();
		bleedList.Clear();
		recurringEffectList.Clear();
		m_DamageBonusWhilePinned = 0f;
	}

	/// <summary>
	/// Recomputes MaxHP with the side's boosts; a side at full health stays full (a health boost
	/// gives it the health it adds, as the boosted health shown before the match), else HP stays
	/// within it.
	/// </summary>
	public void UpdateStats()
	{
		if (Wrestler == null)
		{
			return;
		}
		bool full = HP == MaxHP;
		int hp = m_StatsFactors != null ? Mathf.CeilToInt(Wrestler.HP * m_StatsFactors[0]) : Wrestler.HP;
		MaxHP = Singleton<BoostController>.Instance.ApplyBoostHealth(Type, hp);
		if (full || HP > MaxHP)
		{
			HP = MaxHP;
		}
	}

	/// <summary>
	/// The wrestler stat that scales a gem colour's damage: Black ATK, Red PWR, Blue AGI, Green
	/// TEC, Yellow RES, Purple CHT (as BattleSuperstarInfoPopupController pairs them).
	/// </summary>
	public static WrestlerStat GetWrestlerStatForGemType(GemType type)
	{
		switch (type)
		{
			case GemType.Red: return WrestlerStat.PWR;
			case GemType.Blue: return WrestlerStat.AGI;
			case GemType.Green: return WrestlerStat.TEC;
			case GemType.Yellow: return WrestlerStat.RES;
			case GemType.Purple: return WrestlerStat.CHT;
		}
		return WrestlerStat.ATK;
	}

	/// <summary>
	/// The wrestler's own stat for a gem colour, before badges (scaled by the quest's factor for an
	/// opponent); 0 for other colours.
	/// </summary>
	public float GetBaseStatForGemType(GemType type)
	{
		if (Wrestler == null)
		{
			return 0f;
		}
		float stat = Wrestler.GetStatForGemType(type);
		int factor = StatsFactorIndex(type);
		return m_StatsFactors != null && factor >= 0 ? Mathf.Ceil(stat * m_StatsFactors[factor]) : stat;
	}

	/// <summary>
	/// The base stat plus what the badges' stat effect scripts add for it, never below 0.
	/// </summary>
	public float GetStatForGemType(GemType type)
	{
		float stat = GetBaseStatForGemType(type);
		Dictionary<string, object> extra = new Dictionary<string, object>();
		extra["WrestlerStat"] = GetWrestlerStatForGemType(type);
		extra["CurrentPlayer"] = this;
		foreach (BadgeItem badge in BadgeSet)
		{
			if (badge == null || badge.Form == null || badge.Form.Effects == null)
			{
				continue;
			}
			for (int i = 0; i < badge.Form.Effects.Length; i++)
			{
				if (badge.Form.Effects[i].ScriptType != BadgeItem.ScriptType.WrestlerStat)
				{
					continue;
				}
				object result = badge.CallScriptFunction(i, extra);
				if (result is float)
				{
					stat += (float)result;
				}
			}
		}
		return Mathf.Max(0f, stat);
	}

	#region Moves
	/// <summary>
	/// Whether the move may be used in the side's position: while pinned or in a submission only
	/// a defensive move.
	/// </summary>
	public bool IsAbilityEligible(AbilityState ability)
	{
		if (ability == null)
		{
			return false;
		}
		if (pinned || inSubmission)
		{
			return ability.IsDefensive();
		}
		return !ability.IsDefensive();
	}

	/// <summary>
	/// Whether the side may use this move of its own now: charged and eligible in its position.
	/// </summary>
	public bool CanUseAbility(AbilityState ability)
	{
		return ability != null && AbilitySet.Contains(ability) && ability.CanBeUsed() && IsAbilityEligible(ability);
	}

	/// <summary>
	/// The first slot whose move is charged and eligible, or -1. finisherOnly limits it to
	/// finishers.
	/// </summary>
	public int GetUseableAbilitySlot(bool finisherOnly)
	{
		for (int i = 0; i < AbilitySet.Count; i++)
		{
			AbilityState ability = AbilitySet[i];
			if (ability != null && ability.CanBeUsed() && IsAbilityEligible(ability) && (!finisherOnly || ability.IsFinisher()))
			{
				return i;
			}
		}
		return -1;
	}

	public int GetFinisherAbilityIndex()
	{
		return AbilitySet.FindIndex(a => a != null && a.IsFinisher());
	}

	public int GetReadyFinisherAbilityIndex()
	{
		return GetUseableAbilitySlot(true);
	}

	public bool IsFinisherReady()
	{
		return GetReadyFinisherAbilityIndex() >= 0;
	}

	public bool HasDefensiveAbility()
	{
		return AbilitySet.Exists(a => a != null && a.IsDefensive());
	}
	#endregion

	#region Pin and submission
	/// <summary>
	/// Pins the side: gemCount gems of gemType break the pin, counter is the pin count.
	/// </summary>
	public void BeginPin(int gemCount, GemType gemType, int counter)
	{
		pinned = true;
		pinCount++;
		pinnedGemCount = gemCount;
		pinnedGemType = gemType;
		pinnedCounter = counter;
		origPinnedCounter = counter;
	}

	public void BeginSubmission(int damage, int gemCount, GemType gemType, GemType replacedGemType, GemSelectionType selectionType, GemModifier replaceModifier, object replaceModifierParam1, object replaceModifierParam2)
	{
		inSubmission = true;
		submissionDamage = damage;
		submissionTurnCount = 0;
		pinnedGemCount = gemCount;
		pinnedGemType = gemType;
		submissionReplacedGemType = replacedGemType;
		submissionSelectionType = selectionType;
		submissionReplaceGemModifier = replaceModifier;
		submissionReplaceGemModifierParam1 = replaceModifierParam1;
		submissionReplaceGemModifierParam2 = replaceModifierParam2;
	}

	/// <summary>
	/// The percent more damage this side deals while its opponent is pinned.
	/// </summary>
	public float GetDamageBonusWhilePinned()
	{
		return m_DamageBonusWhilePinned;
	}

	/// <summary>
	/// Raises the percent more damage this side deals while its opponent is pinned.
	/// </summary>
	public void IncreaseDamageWhilePinned(float percent)
	{
		m_DamageBonusWhilePinned += percent;
	}

	public void ClearIncreasedDamageWhilePinned()
	{
		m_DamageBonusWhilePinned = 0f;
	}
	#endregion

	#region Timed effects
	public void AddDamageBoost(GemType color, float percent, int turns)
	{
		DamageBoostInfo info = new DamageBoostInfo();
		info.color = color;
		info.damageBoostPercent = percent;
		info.turnsLeft = turns;
		damageBoostList.Add(info);
	}

	/// <summary>
	/// The summed percent of the live boosts for a colour (a Rainbow boost counts for all).
	/// </summary>
	public int CalculateDamageBoostPercent(GemType color)
	{
		float total = 0f;
		foreach (DamageBoostInfo info in damageBoostList)
		{
			if (info.color == color || info.color == GemType.Rainbow)
			{
				total += info.damageBoostPercent;
			}
		}
		return (int)total;
	}

	/// <summary>
	/// Counts down the boosts at the side's turn start and drops the spent ones.
	/// </summary>
	public void ProcessDamageBoost()
	{
		for (int i = damageBoostList.Count - 1; i >= 0; i--)
		{
			damageBoostList[i].turnsLeft--;
			if (damageBoostList[i].turnsLeft <= 0)
			{
				damageBoostList.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// A bleed of damage per turn for turns turns, the damage growing by increase each turn.
	/// </summary>
	public void AddBleed(int damage, int turns, int increase)
	{
		BleedInfo info = new BleedInfo();
		info.damage = damage;
		info.turnsLeft = turns;
		info.increase = increase;
		bleedList.Add(info);
	}

	/// <summary>
	/// This turn's bleed damage; counts the bleeds down and drops the spent ones.
	/// </summary>
	public int CalculateBleedDamage()
	{
		int total = 0;
		for (int i = bleedList.Count - 1; i >= 0; i--)
		{
			BleedInfo info = bleedList[i];
			total += info.damage;
			info.damage += info.increase;
			info.turnsLeft--;
			if (info.turnsLeft <= 0)
			{
				bleedList.RemoveAt(i);
			}
		}
		return total;
	}

	/// <summary>
	/// Adds an effect of ability: callback(param) runs at turn starts for turns turns. endsTurn
	/// marks an effect that skips the side's turn (it runs on the opponent's turn start); ownTurn
	/// one that runs on the side's own turn start.
	/// </summary>
	public void AddRecurringEffect(AbilityState ability, int turns, Func<object, bool> callback, object param, string type, bool endsTurn, bool ownTurn)
	{
		RecurringEffectInfo info = new RecurringEffectInfo();
		info.ability = ability;
		info.turnsLeft = turns;
		info.callback = callback;
		info.param = param;
		info.Type = type;
		info.endsTurn = endsTurn;
		info.ownTurn = ownTurn;
		recurringEffectList.Add(info);
	}

	public RecurringEffectInfo FindRecurringEffect(Func<object, bool> callback)
	{
		return recurringEffectList.Find(e => e.callback == callback);
	}

	/// <summary>
	/// At this side's turn start: runs its own-turn effects and the opponent's turn-skipping
	/// effects, with the effect's move as the current ability, and counts each down when its
	/// callback reports it applied.
	/// </summary>
	public void ProcessRecurringEffects(PlayerState opponent)
	{
		RunEffects(recurringEffectList, true);
		if (opponent != null)
		{
			opponent.RunEffects(opponent.recurringEffectList, false);
		}
	}

	private void RunEffects(List<RecurringEffectInfo> effects, bool ownTurn)
	{
		AbilityState previous = WPGame.Instance.currentAbilityState;
		for (int i = effects.Count - 1; i >= 0; i--)
		{
			RecurringEffectInfo info = effects[i];
			if (info.ownTurn != ownTurn)
			{
				continue;
			}
			WPGame.Instance.currentAbilityState = info.ability;
			bool applied = info.callback == null || info.callback(info.param);
			if (applied)
			{
				info.turnsLeft--;
			}
			if (info.turnsLeft <= 0)
			{
				effects.Remove(info);
			}
		}
		WPGame.Instance.currentAbilityState = previous;
	}
	#endregion

	#region AI
	/// <summary>
	/// The AI skill of this side's wrestler (WrestlerItem.AILevel); -1, the weakest (the
	/// lowest-rated move, no ability, tag or partner save), for an opponent of a dumb-AI quest.
	/// </summary>
	public int GetAILevel()
	{
		if (m_DumbAI)
		{
			return -1;
		}
		return Wrestler != null ? Wrestler.AILevel : 0;
	}

	/// <summary>
	/// How many moves ahead the AI looks for matches: 0 for the lowest levels, up to 2.
	/// </summary>
	public int GetAILookaheadLevel()
	{
		return Mathf.Clamp(GetAILevel() / 3, 0, 2);
	}

	/// <summary>
	/// The chance (0..1) the AI picks the most damaging match rather than a random one.
	/// </summary>
	public float GetAIHighestDamageChancePercent()
	{
		return Mathf.Clamp01(0.25f + GetAILevel() * 0.075f);
	}

	/// <summary>
	/// The AI tags out when its HP is below this fraction of MaxHP...
	/// </summary>
	public float GetAITagHPThresholdPercent_Self()
	{
		return 0.3f;
	}

	/// <summary>
	/// ... and the partner's HP is at least this fraction of its MaxHP.
	/// </summary>
	public float GetAITagHPThresholdPercent_Partner()
	{
		return 0.5f;
	}

	/// <summary>
	/// The damage this side dealt per turn so far.
	/// </summary>
	public float CalcAverageDamagePerTurn()
	{
		return TurnCount > 0 ? (float)totalDamageDealt / TurnCount : 0f;
	}
	#endregion
}
