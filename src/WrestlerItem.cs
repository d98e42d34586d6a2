using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One wrestler as the player (or an opponent) has it: a WrestlerData row (its Form) together with
/// the owner's progress on it, such as XP, current HP and training points, the levels of its moves,
/// the cards and badges it has equipped. Level and stats follow from the XP through the row's XP
/// table; health recovers over server time; awakening (tier) and evolution (rarity) lead to the
/// group's next row.
/// </summary>
public class WrestlerItem
{
	private static int sLastUniqueId;

	private string mFormID;
	private WrestlerData mForm;
	private int mXp;
	private float mCurrentHP = -1f;
	private uint mHPUpdatedAt;
	private int mStartedRarity = -1;
	private int mStartedTier = -1;
	private bool mHasRPSAdvantage;

	/// <summary>
	/// The moves this wrestler has levelled, by ability ID; they stay when the wrestler evolves
	/// into another row of its group that holds the same moves.
	/// </summary>
	private readonly Dictionary<string, AbilityItem> mAbilities = new Dictionary<string, AbilityItem>();
	private AbilityItem[] mInnateCards;
	private string mInnateCardsFormID;
	private bool mAbilitySetGiven;
	private int[] mPendingBadgeIds;

	/// <summary>
	/// A wrestler of the row with this ID, at level 1 with full health.
	/// </summary>
	public WrestlerItem(string formID)
	{
		mFormID = formID;
		UniqueId = ++sLastUniqueId;
	}

	/// <summary>
	/// The second number is the AI level used when this wrestler fights for the computer.
	/// </summary>
	public WrestlerItem(string formID, int aiLevel)
		: this(formID)
	{
		AILevel = aiLevel;
	}

	public WrestlerItem(WrestlerData form)
	{
		mForm = form;
		mFormID = form != null ? form.ID : null;
		UniqueId = ++sLastUniqueId;
	}

	public WrestlerItem(WrestlerData form, int aiLevel)
		: this(form)
	{
		AILevel = aiLevel;
	}

	/// <summary>
	/// A quest opponent, built from the loadout's wrestler row.
	/// </summary>
	public WrestlerItem(QuestLoadoutData loadout)
		: this(loadout != null ? loadout.WrestlerID : null)
	{
	}

	/// <summary>
	/// A wrestler from a server or save entry: "ID" (row ID), "xp", "hp" (current HP, full when
	/// absent) with "hp_time" (the server time it was set), "SS_TP_Pool", "StartStar" and
	/// "StartTier" (the rarity and tier it was first obtained at), "Moves" (ability ID to its
	/// "Level", "XP" and "TotalXP"), "ActiveMoves" (the equipped cards' ability IDs by slot) and
	/// "Badges" (the worn badges' unique IDs by slot, 0 for none).
	/// </summary>
	public WrestlerItem(Dictionary<string, object> dict, bool isPlayerOwned)
	{
		UniqueId = ++sLastUniqueId;
		IsPlayerOwned = isPlayerOwned;
		Load(dict);
	}

	/// <summary>
	/// A PVP opponent's wrestler, at the level, with the cards, badges, trainers and skin its
	/// loadout gives.
	/// </summary>
	public WrestlerItem(WPOpponentWrestlerData data)
		: this(data, 0, false)
	{
	}

	public WrestlerItem(WPOpponentWrestlerData data, int aiLevel)
		: this(data, aiLevel, false)
	{
	}

	public WrestlerItem(WPOpponentWrestlerData data, int aiLevel, bool isPlayerOwned)
		: this(data != null ? data.ID : null)
	{
		AILevel = aiLevel;
		IsPlayerOwned = isPlayerOwned;
		if (data == null)
		{
			return;
		}
		SetLevel(data.level);
		if (data.StartedRarity >= 0)
		{
			mStartedRarity = data.StartedRarity;
		}
		if (data.cards != null)
		{
			for (int i = 0; i < data.cards.Length && i < AbilitySet.Length; i++)
			{
				WPOpponentItemInfo card = data.cards[i];
				AbilitySet[i] = card != null ? GetOrMakeAbility(card.ID, card.level) : null;
			}
			mAbilitySetGiven = true;
		}
		if (data.badges != null)
		{
			for (int i = 0; i < data.badges.Length && i < BadgeSet.Length; i++)
			{
				WPOpponentItemInfo info = data.badges[i];
				BadgeData badgeData = info != null ? BadgeDataManager.Instance.GetData(info.ID, true) : null;
				if (badgeData != null)
				{
					BadgeItem badge = new BadgeItem(badgeData);
					badge.BadgeLevel = Math.Max(1, Math.Min(info.level, Math.Max(1, badgeData.MaxLevel)));
					BadgeSet[i] = badge;
				}
			}
		}
		Trainers = data.trainers;
		if (!string.IsNullOrEmpty(data.skinVisualID))
		{
			EquipSkin(data.skinVisualID);
		}
	}

	/// <summary>
	/// A wrestler of the computer-against-computer test settings, at its level and AI level. The
	/// abilities and trainers given replace the setting's own (the caller passes null to keep
	/// them); abilities become the equipped cards, trainers computer-side trainers.
	/// </summary>
	public WrestlerItem(AIvsAISettings.WrestlerSetting setting, AIvsAISettings.AbilitySetting[] abilities, AIvsAISettings.TrainerSetting[] trainers)
		: this(setting != null ? setting.wrestlerID : null)
	{
		if (setting == null)
		{
			return;
		}
		AILevel = setting.aiLevel;
		SetLevel(setting.wrestlerLevel);

		AIvsAISettings.AbilitySetting[] abilitySettings = abilities ?? setting.abilities;
		if (abilitySettings != null)
		{
			for (int i = 0; i < abilitySettings.Length && i < AbilitySet.Length; i++)
			{
				AIvsAISettings.AbilitySetting entry = abilitySettings[i];
				AbilityItem ability = entry != null ? GetOrMakeAbility(entry.abilityID, entry.abilityLevel) : null;
				if (ability != null)
				{
					ability.AbilityPriority = entry.abilityPriority;
				}
				AbilitySet[i] = ability;
			}
			mAbilitySetGiven = true;
		}

		AIvsAISettings.TrainerSetting[] trainerSettings = trainers ?? setting.trainers;
		if (trainerSettings != null)
		{
			Trainers = new Trainer[trainerSettings.Length];
			for (int i = 0; i < trainerSettings.Length; i++)
			{
				AIvsAISettings.TrainerSetting entry = trainerSettings[i];
				Trainers[i] = entry != null ? new Trainer(entry.wrestlerID, entry.talent, false, true) : null;
			}
		}
	}

	/// <summary>
	/// One move of the wrestler's row, with where it unlocks: the star rarity the wrestler needs
	/// for it, and whether it has that already.
	/// </summary>
	public class AbilityResult
	{
		public WrestlerItem wrestler;
		public AbilityItem ability;
		public bool unlocked;
		public int unlock_rarity;
	}

	/// <summary>
	/// Set apart for each item made in this run, so two items of the same row can be told apart.
	/// </summary>
	public int UniqueId { get; private set; }

	/// <summary>
	/// The data row. It is looked up by ID on first use, so an item can be made before the tables
	/// are loaded.
	/// </summary>
	public WrestlerData Form
	{
		get
		{
			if (mForm == null && !string.IsNullOrEmpty(mFormID))
			{
				mForm = WrestlerDataManager.Instance.GetData(mFormID, true);
			}
			return mForm;
		}
	}

	/// <summary>
	/// The row ID, kept even while the row itself cannot be found.
	/// </summary>
	internal string FormID
	{
		get { return mFormID; }
	}

	public bool IsPlayerOwned { get; set; }

	public int AILevel { get; private set; }

	public int Xp
	{
		get { return mXp; }
		set { mXp = value; }
	}

	/// <summary>
	/// The level reached with the current XP on the row's XP table, from 1 to MaxLevel.
	/// </summary>
	public int Level
	{
		get
		{
			WrestlerData form = Form;
			if (form == null || form.XpTable == null)
			{
				return 1;
			}
			return Mathf.Clamp(form.XpTable.GetCurrentLevel(mXp), 1, Math.Max(1, form.MaxLevel));
		}
	}

	public int MaxLevel
	{
		get { return Form != null ? Form.MaxLevel : 1; }
	}

	/// <summary>
	/// Where the current XP stands on the row's XP table; level 1 with nothing to gain when the
	/// row or its table is missing.
	/// </summary>
	public XPLevelData GetLevelData()
	{
		WrestlerData form = Form;
		if (form == null || form.XpTable == null)
		{
			return new XPLevelData(1, 0, 0);
		}
		return form.XpTable.GetLevelData(mXp);
	}

	/// <summary>
	/// Training points gathered for this wrestler.
	/// </summary>
	public int SS_TP_Pool { get; set; }

	/// <summary>
	/// The rarity the wrestler had when obtained; the row's rarity when none was recorded.
	/// </summary>
	public int StartedRarity
	{
		get
		{
			if (mStartedRarity >= 0)
			{
				return mStartedRarity;
			}
			return Form != null ? Form.Rarity : 1;
		}
		set { mStartedRarity = value; }
	}

	/// <summary>
	/// Maximum health at the current level.
	/// </summary>
	public int HP
	{
		get { return Form != null ? StatAtLevel(Form.MinHP, Form.MaxHP) : 0; }
	}

	/// <summary>
	/// Health as last set; full health until it has been set. Setting it also records the server
	/// time, from which GetCurrentHP counts the recovery since.
	/// </summary>
	public float CurrentHP
	{
		get { return mCurrentHP < 0f ? HP : mCurrentHP; }
		set
		{
			mCurrentHP = Math.Max(0f, value);
			mHPUpdatedAt = Now();
		}
	}

	public void SetCurrentHP(int hp)
	{
		mCurrentHP = Mathf.Clamp(hp, 0, HP);
		mHPUpdatedAt = Now();
	}

	/// <summary>
	/// Health now: the health last set plus what the wrestler has recovered since, up to HP. A
	/// wrestler set to 0 is injured and recovers nothing until the injury time of its rarity
	/// (MiscParams.GetInjuryMinute) has passed; then it recovers from 0.
	/// </summary>
	public int GetCurrentHP()
	{
		int max = HP;
		if (mCurrentHP < 0f)
		{
			return max;
		}
		long now = Now();
		long from = mHPUpdatedAt;
		if (mCurrentHP <= 0f)
		{
			from = GetTimeOfRecovery();
			if (now < from)
			{
				return 0;
			}
		}
		double recovered = Math.Max(0L, now - from) * GetRecoveryPerSecond();
		return (int)Math.Min(max, Math.Floor(mCurrentHP + recovered));
	}

	/// <summary>
	/// At 0 health, until the injury time has passed (and while a wrestler that does not recover
	/// stays at 0).
	/// </summary>
	public bool IsInjured()
	{
		return GetCurrentHP() <= 0;
	}

	/// <summary>
	/// The server time (Unix seconds) at which the injury of a wrestler set to 0 health ends; the
	/// time its health was set when it is not injured.
	/// </summary>
	public long GetTimeOfRecovery()
	{
		if (mCurrentHP < 0f || mCurrentHP > 0f)
		{
			return mHPUpdatedAt;
		}
		int rarity = Form != null ? Form.Rarity : 1;
		long minutes = MiscParams.Instance.GetInjuryMinute(rarity);
		return mHPUpdatedAt + minutes * 60L;
	}

	/// <summary>
	/// Seconds until the injury ends; 0 when the wrestler is not injured.
	/// </summary>
	public int GetTimeUntilRecoveryFromInjury()
	{
		if (mCurrentHP != 0f)
		{
			return 0;
		}
		return (int)Math.Max(0L, Math.Min(int.MaxValue, GetTimeOfRecovery() - Now()));
	}

	/// <summary>
	/// Seconds until the wrestler is back at full health (the injury time included); 0 at full
	/// health, int.MaxValue for a hurt wrestler that does not recover.
	/// </summary>
	public int GetTimeUntilFullHealth()
	{
		int current = GetCurrentHP();
		int max = HP;
		if (current >= max)
		{
			return 0;
		}
		double perSecond = GetRecoveryPerSecond();
		if (perSecond <= 0.0)
		{
			return int.MaxValue;
		}
		double seconds = Math.Ceiling((max - current) / perSecond) + GetTimeUntilRecoveryFromInjury();
		return (int)Math.Min(int.MaxValue, seconds);
	}

	/// <summary>
	/// Health regained per second: the row's HpRecoveryRate is health per minute, or, with
	/// MiscParams.HPRecoveryScalingWithHP, a percentage of HP per minute.
	/// </summary>
	private double GetRecoveryPerSecond()
	{
		if (Form == null)
		{
			return 0.0;
		}
		double perMinute = MiscParams.HPRecoveryScalingWithHP ? HP * Form.HpRecoveryRate / 100.0 : Form.HpRecoveryRate;
		return Math.Max(0.0, perMinute / 60.0);
	}

	private static uint Now()
	{
		return TFUtils.ServerTimeUtc.UnixTimestamp();
	}

	public int ATK
	{
		get { return Form != null ? StatAtLevel(Form.MinATK, Form.MaxATK) : 0; }
	}

	public int PWR
	{
		get { return Form != null ? StatAtLevel(Form.MinPWR, Form.MaxPWR) : 0; }
	}

	public int AGI
	{
		get { return Form != null ? StatAtLevel(Form.MinAGI, Form.MaxAGI) : 0; }
	}

	public int TEC
	{
		get { return Form != null ? StatAtLevel(Form.MinTEC, Form.MaxTEC) : 0; }
	}

	public int RES
	{
		get { return Form != null ? StatAtLevel(Form.MinRES, Form.MaxRES) : 0; }
	}

	public int CHT
	{
		get { return Form != null ? StatAtLevel(Form.MinCHT, Form.MaxCHT) : 0; }
	}

	public string PortraitTexture
	{
		get { return Form.PortraitTexture; }
	}

	public string PortraitTextureBig
	{
		get { return Form.PortraitTextureBig; }
	}

	public string Prefab
	{
		get { return Form.Prefab; }
	}

	public string EntrancePrefab
	{
		get { return Form.EntrancePrefab; }
	}

	public string IntroWrestlerAnimator
	{
		get { return Form.IntroWrestlerAnimator; }
	}

	public string IntroProp
	{
		get { return Form.IntroProp; }
	}

	public string IntroFX
	{
		get { return Form.IntroFX; }
	}

	public string IntroLights
	{
		get { return Form.IntroLights; }
	}

	/// <summary>
	/// The class named after the colour of the wrestler's first innate move: Black Striker, Red
	/// Powerhouse, Blue Acrobat, Green Technician, Yellow Trickster, Purple Showboat. Empty when the
	/// colour is none of these.
	/// </summary>
	public string GetClassName()
	{
		return ClassNameOf(Form.GetWrestlerClass());
	}

	/// <summary>
	/// The equipped abilities, one slot per ability the row allows; empty slots are null. Until a
	/// set is given (the save's ActiveMoves, a loadout), it is the innate cards.
	/// </summary>
	public AbilityItem[] AbilitySet
	{
		get
		{
			if (!mAbilitySetGiven)
			{
				// Building the innate cards fills the default set.
				AbilityItem[] innate = InnateCards;
			}
			return mAbilitySet;
		}
		private set { mAbilitySet = value; }
	}

	private AbilityItem[] mAbilitySet = new AbilityItem[WrestlerData.ABILITIES_PER_WRESTLER];

	/// <summary>
	/// The worn badges, one slot per badge slot; empty slots are null.
	/// </summary>
	public BadgeItem[] BadgeSet { get; private set; } = new BadgeItem[WrestlerData.BADGES_PER_WRESTLER];

	/// <summary>
	/// The skin visual the wrestler wears; null until one is equipped.
	/// </summary>
	public SkinVisualData EquipedSkinVisual { get; set; }

	/// <summary>
	/// The IDs of the skins the player owns for this wrestler, not counting the group's own look.
	/// </summary>
	public string[] acquiredSkinIDs { get; set; } = new string[0];

	/// <summary>
	/// Equips a skin by its ID; an empty ID equips the group's own (default) look. Skins other
	/// than the default are looked up in the skin table, which is not loaded here yet, so the
	/// equipped visual is kept as it is for them.
	/// </summary>
	public void EquipSkin(string skinID)
	{
		if (!string.IsNullOrEmpty(skinID))
		{
			Debug.LogWarning("WrestlerItem.EquipSkin: skin '" + skinID + "' cannot be looked up yet; visual kept");
			return;
		}
		SSGroupData group = Form != null ? Form.SSGroup : null;
		EquipedSkinVisual = new SkinVisualData(group, string.Empty, string.Empty,
			group != null ? group.Name : string.Empty, group != null ? group.PortraitTexture : string.Empty);
	}

	/// <summary>
	/// Whether the wrestler wears the group's own look (none equipped counts as the default).
	/// </summary>
	public bool IsEquipedSkinVisualDefault()
	{
		return EquipedSkinVisual == null || string.IsNullOrEmpty(EquipedSkinVisual.ID);
	}

	/// <summary>
	/// The trainers assigned to this wrestler, one per trainer slot; empty slots are null. Null
	/// when none were given.
	/// </summary>
	public Trainer[] Trainers { get; set; }

	/// <summary>
	/// The number of filled trainer slots.
	/// </summary>
	public int GetTrainerCount()
	{
		int count = 0;
		if (Trainers != null)
		{
			foreach (Trainer trainer in Trainers)
			{
				if (trainer != null)
				{
					count++;
				}
			}
		}
		return count;
	}

	/// <summary>
	/// The wrestler's stat for a gem colour (Black ATK, Red PWR, Blue AGI, Green TEC, Yellow RES,
	/// Purple CHT); 0 for other colours.
	/// </summary>
	public int GetStatForGemType(GemType type)
	{
		switch (type)
		{
			case GemType.Black:		return ATK;
			case GemType.Red:		return PWR;
			case GemType.Blue:		return AGI;
			case GemType.Green:		return TEC;
			case GemType.Yellow:	return RES;
			case GemType.Purple:	return CHT;
		}
		return 0;
	}

	/// <summary>
	/// The wrestler's class colour (that of its first innate move); None when the row is missing.
	/// </summary>
	public GemType GetMainGemType()
	{
		return Form != null ? Form.GetWrestlerClass() : GemType.None;
	}

	/// <summary>
	/// The talent score: the row's stats score, grown evenly from MinTalentScoreStats at level 1 to
	/// MaxTalentScoreStats at max level, plus the talent score of every worn badge.
	/// </summary>
	public int Talent
	{
		get
		{
			if (Form == null)
			{
				return 0;
			}
			int maxLevel = MaxLevel;
			float share = maxLevel > 1 ? (float)(Level - 1) / (maxLevel - 1) : 1f;
			int talent = Form.MinTalentScoreStats + (int)((Form.MaxTalentScoreStats - Form.MinTalentScoreStats) * share);
			foreach (BadgeItem badge in BadgeSet)
			{
				if (badge != null && badge.Form != null)
				{
					talent += badge.TalentScoreBadge;
				}
			}
			return talent;
		}
	}

	/// <summary>
	/// The stat of this kind; 0 for a number past the stats WrestlerStat names.
	/// </summary>
	public int GetStat(WrestlerStat stat)
	{
		switch (stat)
		{
			case WrestlerStat.ATK:	return ATK;
			case WrestlerStat.PWR:	return PWR;
			case WrestlerStat.AGI:	return AGI;
			case WrestlerStat.TEC:	return TEC;
			case WrestlerStat.RES:	return RES;
			case WrestlerStat.CHT:	return CHT;
		}
		return 0;
	}

	/// <summary>
	/// The colours the wrestler's moves focus on, as era numbers (0 Black, 1 Red, 2 Blue, 3 Green,
	/// 4 Yellow, 5 Purple): the class colour first, then the other colours of its unlocked innate
	/// moves in move order, each once. Never empty: a wrestler without moves gives its class
	/// colour (Black when unknown).
	/// </summary>
	public int[] GetGemFocusList()
	{
		List<int> focus = new List<int>();
		int main = GemToEra(ClassGem());
		if (main >= 0)
		{
			focus.Add(main);
		}
		foreach (AbilityItem card in InnateCards)
		{
			int era = card != null && card.Form != null ? GemToEra(card.Form.CType) : -1;
			if (era >= 0 && !focus.Contains(era))
			{
				focus.Add(era);
			}
		}
		if (focus.Count == 0)
		{
			focus.Add(0);
		}
		return focus.ToArray();
	}

	/// <summary>
	/// The class named after the second colour of the gem focus list (see GetClassName); empty for
	/// a wrestler whose moves have one colour.
	/// </summary>
	public string GetSubclassName()
	{
		int[] focus = GetGemFocusList();
		return focus.Length > 1 ? ClassNameOf(EraToGem(focus[1])) : string.Empty;
	}

	/// <summary>
	/// The era row of the wrestler's class colour ("Color_Red" and so on), whose name and logo
	/// show the class; null when the table has none.
	/// </summary>
	public EraAndStableData GetClassData()
	{
		return EraAndStableDataManager.Instance.GetData("Color_" + ClassGem(), true);
	}

	/// <summary>
	/// The icon of the wrestler's class colour in the style of its group.
	/// </summary>
	public Sprite GetClassGemSprite()
	{
		string style = Form != null && Form.SSGroup != null ? Form.SSGroup.SuperstarStyle : null;
		return Singleton<SharedSpritesHolder>.Instance.GetClassGemSprite(GetGemFocusList()[0], string.IsNullOrEmpty(style) ? null : style);
	}

	/// <summary>
	/// Whether the last UpdateRPSAdvantage found an opponent this wrestler is strong against.
	/// </summary>
	public bool HasRPSAdvantage
	{
		get { return mHasRPSAdvantage; }
	}

	/// <summary>
	/// Checks the wrestler against the other side's wrestlers (null entries skipped): it has the
	/// advantage when it is strong against any of them.
	/// </summary>
	public void UpdateRPSAdvantage(IList<WrestlerItem> opponents)
	{
		mHasRPSAdvantage = false;
		if (opponents == null)
		{
			return;
		}
		foreach (WrestlerItem opponent in opponents)
		{
			if (opponent != null && RPS.IsStrongAgainst(this, opponent))
			{
				mHasRPSAdvantage = true;
				return;
			}
		}
	}

	/// <summary>
	/// The advantage as a boost row: the class icon and the advantage's text.
	/// </summary>
	public Boost RPSBoostBonus
	{
		get { return new Boost(GetClassGemSprite(), LORNETIALocalization.Get("!!RPS_ADVANTAGE")); }
	}

	/// <summary>
	/// In the team of a fight card the player is in (has joined and not left).
	/// </summary>
	public bool InFightCard
	{
		get
		{
			if (!Singleton<FightCardManager>.HasInstance || Form == null)
			{
				return false;
			}
			foreach (FightCard card in Singleton<FightCardManager>.Instance.FightCards)
			{
				if (card == null || !card.Joined || card.Wrestlers == null)
				{
					continue;
				}
				foreach (WrestlerItem member in card.Wrestlers)
				{
					if (member != null && (ReferenceEquals(member, this) || (IsPlayerOwned && member.FormID == mFormID)))
					{
						return true;
					}
				}
			}
			return false;
		}
	}

	/// <summary>
	/// On a team of the running faction feud: the player's own feud roster, or (for a wrestler not
	/// the player's) a roster of the current matchups. False when no feud runs.
	/// </summary>
	public bool InFactionFeud
	{
		get
		{
			if (!Singleton<FactionFeudManager>.HasInstance)
			{
				return false;
			}
			FactionFeudManager feud = Singleton<FactionFeudManager>.Instance;
			FactionFeudManager.State state = feud.curState;
			if (state != FactionFeudManager.State.Active && state != FactionFeudManager.State.Brawling)
			{
				return false;
			}
			if (feud.curPlayerRoster != null && HoldsMe(feud.curPlayerRoster.wrestlers))
			{
				return true;
			}
			return HoldsMe(feud.curAllianceMatchup) || HoldsMe(feud.curOpponentMatchup);
		}
	}

	private bool HoldsMe(FactionFeudMatchup matchup)
	{
		if (matchup == null || matchup.members == null)
		{
			return false;
		}
		foreach (FactionFeudMember member in matchup.members)
		{
			if (member != null && HoldsMe(member.wrestlers))
			{
				return true;
			}
		}
		return false;
	}

	private bool HoldsMe(WrestlerItem[] wrestlers)
	{
		if (wrestlers == null)
		{
			return false;
		}
		foreach (WrestlerItem wrestler in wrestlers)
		{
			if (wrestler != null && (ReferenceEquals(wrestler, this) || (IsPlayerOwned && wrestler.IsPlayerOwned && wrestler.FormID == mFormID)))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Whether the wrestler meets a quest slot's requirement: none (null or empty), or one of its
	/// stables or eras, its row ID or its group ID.
	/// </summary>
	public bool CanHeFightThisMatch(string requirement)
	{
		if (string.IsNullOrEmpty(requirement))
		{
			return true;
		}
		WrestlerData form = Form;
		if (form == null)
		{
			return false;
		}
		if (form.ID == requirement || form.GroupID == requirement)
		{
			return true;
		}
		foreach (EraAndStableData stable in form.Stables)
		{
			if (stable != null && stable.ID == requirement)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Whether the player can raise this move a level now: it is below the cap, and the wrestler's
	/// training points with those of the move's colour pool pay the next step of the TP table of
	/// the wrestler's rarity.
	/// </summary>
	public bool IsMoveUpgradeAvailable(AbilityItem ability)
	{
		if (ability == null || ability.Form == null || Form == null || ability.IsAtMaxLevel(this))
		{
			return false;
		}
		TPTableData table = TPTableDataManager.Instance.GetData(Form.Rarity.ToString(), true);
		if (table == null)
		{
			return false;
		}
		int needed = table.GetCost(ability.AbilityLevel - 1) - ability.XP;
		int available = SS_TP_Pool;
		if (IsPlayerOwned && Singleton<PlayerInfoScript>.HasInstance)
		{
			available += Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetColorTP(ability.Form.CType);
		}
		return available >= needed;
	}

	/// <summary>
	/// The tier the wrestler had when obtained; the row's tier when none was recorded.
	/// </summary>
	public WrestlerTier StartedTier
	{
		get
		{
			if (mStartedTier >= 0)
			{
				return (WrestlerTier)mStartedTier;
			}
			return Form != null ? Form.Tier : WrestlerTier.Bronze;
		}
	}

	public bool IsMaxLevel()
	{
		return Level >= MaxLevel;
	}

	/// <summary>
	/// Sets the XP to the start of this level, kept between minLevel and MaxLevel.
	/// </summary>
	public void SetWrestlerLevel(int level, int minLevel)
	{
		SetLevel(Math.Max(level, minLevel));
	}

	/// <summary>
	/// Raises the wrestler to its max level and returns the talent it has there.
	/// </summary>
	public int MaxOutWrestler()
	{
		SetLevel(MaxLevel);
		return Talent;
	}

	/// <summary>
	/// The highest star rarity the wrestler's group evolves to.
	/// </summary>
	public int GetEvoMaxRarity()
	{
		return Form != null ? Form.EvoMaxRarity : 1;
	}

	/// <summary>
	/// Within a rarity the tiers go Bronze, Silver, Gold (awakening); from Gold, evolution leads to
	/// Bronze of the next rarity.
	/// </summary>
	public void GetNextTierAndRarity(out WrestlerTier tier, out int rarity)
	{
		WrestlerTier current = Form != null ? Form.Tier : WrestlerTier.Bronze;
		rarity = Form != null ? Form.Rarity : 1;
		if (current == WrestlerTier.Gold)
		{
			tier = WrestlerTier.Bronze;
			rarity++;
		}
		else
		{
			tier = (WrestlerTier)((int)current + 1);
		}
	}

	/// <summary>
	/// A Gold wrestler below its group's top rarity whose next row exists.
	/// </summary>
	public bool CanEvolve()
	{
		return Form != null && Form.Tier == WrestlerTier.Gold && Form.Rarity < GetEvoMaxRarity() && GetNextForm() != null;
	}

	/// <summary>
	/// A wrestler below Gold whose next tier's row exists.
	/// </summary>
	public bool CanAwakening()
	{
		return Form != null && Form.Tier != WrestlerTier.Gold && GetNextForm() != null;
	}

	/// <summary>
	/// The wrestler the next awakening or evolution makes (see GetNextTierAndRarity), or null at
	/// the top. With keepProgress it keeps this one's level (as far as the new max level allows),
	/// moves, training points, health and start rarity; otherwise it is a fresh level-1 wrestler.
	/// </summary>
	public WrestlerItem CreateNextSS(bool keepProgress = false)
	{
		WrestlerData next = GetNextForm();
		if (next == null)
		{
			return null;
		}
		if (!keepProgress)
		{
			return new WrestlerItem(next);
		}
		Dictionary<string, object> dict = ToDict();
		dict["ID"] = next.ID;
		WrestlerItem item = new WrestlerItem(dict, IsPlayerOwned);
		item.SetLevel(Math.Min(Level, item.MaxLevel));
		return item;
	}

	/// <summary>
	/// The ID of the row of this wrestler's group at this rarity and tier; null when there is none.
	/// </summary>
	public string GetWrestlerIDWithSSGroupTierRarity(int rarity, WrestlerTier tier)
	{
		WrestlerData form = FindGroupForm(rarity, tier);
		return form != null ? form.ID : null;
	}

	/// <summary>
	/// A poster of this wrestler's group whose wrestler is of a higher rarity and tier than this
	/// one fuses into it (the wrestler becomes the poster's). With no poster given, whether the
	/// player holds such a poster.
	/// </summary>
	public bool CanFuse(PosterData poster = null)
	{
		if (poster == null)
		{
			return GetFusePoster() != null;
		}
		WrestlerData target = poster.WrestlerToRecruit;
		return Form != null && target != null && target.SSGroup == Form.SSGroup && target.TierRarityToInt() > Form.TierRarityToInt();
	}

	/// <summary>
	/// Of the player's posters that fuse into this wrestler, the one of the highest rarity and
	/// tier; null when there is none.
	/// </summary>
	public PosterData GetFusePoster()
	{
		if (!Singleton<PlayerInfoScript>.HasInstance)
		{
			return null;
		}
		PosterData best = null;
		foreach (KeyValuePair<PosterData, int> pair in Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Posters)
		{
			if (pair.Value > 0 && pair.Key != null && CanFuse(pair.Key)
				&& (best == null || pair.Key.WrestlerToRecruit.TierRarityToInt() > best.WrestlerToRecruit.TierRarityToInt()))
			{
				best = pair.Key;
			}
		}
		return best;
	}

	/// <summary>
	/// The innate moves of the row, one slot per innate card; a slot is null when the row has no
	/// card there or the card unlocks at a higher star rarity than the wrestler's. The items keep
	/// the level the player gave each move.
	/// </summary>
	public AbilityItem[] InnateCards
	{
		get
		{
			WrestlerData form = Form;
			string formID = form != null ? form.ID : null;
			if (mInnateCards == null || mInnateCardsFormID != formID)
			{
				mInnateCards = new AbilityItem[WrestlerData.INNATE_PER_WRESTLER];
				mInnateCardsFormID = formID;
				if (form != null)
				{
					for (int i = 0; i < mInnateCards.Length && i < form.InnateCards.Count; i++)
					{
						AbilityData card = form.InnateCards[i];
						if (card != null && form.InnateCardUnlockLevels[i] <= form.Rarity)
						{
							mInnateCards[i] = GetOrMakeAbility(card.ID, 0);
						}
					}
					FillDefaultAbilitySet();
				}
			}
			return mInnateCards;
		}
	}

	/// <summary>
	/// Every innate move of the row whose unlock rarity is at most maxRarity, unlocked or not.
	/// </summary>
	public AbilityResult[] GetAllAbilities(int maxRarity)
	{
		List<AbilityResult> results = new List<AbilityResult>();
		WrestlerData form = Form;
		if (form != null)
		{
			AbilityItem[] unlocked = InnateCards;
			for (int i = 0; i < form.InnateCards.Count; i++)
			{
				AbilityData card = form.InnateCards[i];
				int unlockRarity = form.InnateCardUnlockLevels[i];
				if (card == null || unlockRarity > maxRarity)
				{
					continue;
				}
				AbilityResult result = new AbilityResult();
				result.wrestler = this;
				result.ability = unlocked[i] ?? GetOrMakeAbility(card.ID, 0);
				result.unlocked = unlocked[i] != null;
				result.unlock_rarity = unlockRarity;
				results.Add(result);
			}
		}
		return results.ToArray();
	}

	public int GetUnlockedAbilityCount()
	{
		int count = 0;
		foreach (AbilityItem card in InnateCards)
		{
			if (card != null)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// Every unlocked innate move is at the level cap of the wrestler's tier.
	/// </summary>
	public bool IsAllMovesAtMaxLevel()
	{
		WrestlerTier tier = Form != null ? Form.Tier : WrestlerTier.Bronze;
		foreach (AbilityItem card in InnateCards)
		{
			if (card != null && !card.IsAtMaxLevel(tier))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The wrestler's move of this ability ID (innate or equipped), or null.
	/// </summary>
	public AbilityItem GetAbility(string abilityID)
	{
		if (string.IsNullOrEmpty(abilityID))
		{
			return null;
		}
		AbilityItem[] cards = InnateCards;
		AbilityItem ability;
		if (mAbilities.TryGetValue(abilityID, out ability))
		{
			return ability;
		}
		return Array.Find(cards, c => c != null && c.Form != null && c.Form.ID == abilityID);
	}

	/// <summary>
	/// The move's level; 1 for a move the wrestler does not have.
	/// </summary>
	public int GetAbilityLevel(string abilityID)
	{
		AbilityItem ability = GetAbility(abilityID);
		return ability != null ? ability.AbilityLevel : 1;
	}

	public int GetAbilityXP(string abilityID)
	{
		AbilityItem ability = GetAbility(abilityID);
		return ability != null ? ability.XP : 0;
	}

	public void SetAbilityLevel(string abilityID, int level)
	{
		AbilityItem ability = GetAbility(abilityID);
		if (ability != null)
		{
			ability.AbilityLevel = Math.Max(1, level);
		}
	}

	public void SetAbilityXP(string abilityID, int xp)
	{
		AbilityItem ability = GetAbility(abilityID);
		if (ability != null)
		{
			ability.XP = Math.Max(0, xp);
		}
	}

	/// <summary>
	/// Puts the badges of a save back in their slots: the slot's badge is the one of the player's
	/// badges with the unique ID Load read (0 for an empty slot).
	/// </summary>
	internal void ResolveBadges(List<BadgeItem> ownedBadges)
	{
		if (mPendingBadgeIds == null)
		{
			return;
		}
		for (int i = 0; i < mPendingBadgeIds.Length && i < BadgeSet.Length; i++)
		{
			int id = mPendingBadgeIds[i];
			BadgeSet[i] = id != 0 ? ownedBadges.Find(b => b != null && b.UniqueId == id) : null;
		}
		mPendingBadgeIds = null;
	}

	/// <summary>
	/// Sets the XP to the start of this level, kept between 1 and MaxLevel.
	/// </summary>
	private void SetLevel(int level)
	{
		WrestlerData form = Form;
		if (form == null || form.XpTable == null)
		{
			return;
		}
		Xp = form.XpTable.GetXpToReachLevel(Mathf.Clamp(level, 1, Math.Max(1, form.MaxLevel)));
	}

	/// <summary>
	/// The move of this ID, made on first use (at level, when above 0) and kept for the wrestler;
	/// null for an unknown ID. Its holder is this wrestler's rarity and tier.
	/// </summary>
	private AbilityItem GetOrMakeAbility(string abilityID, int level)
	{
		if (string.IsNullOrEmpty(abilityID))
		{
			return null;
		}
		AbilityItem ability;
		if (!mAbilities.TryGetValue(abilityID, out ability))
		{
			AbilityData data = AbilityDataManager.Instance.GetData(abilityID, true);
			if (data == null)
			{
				return null;
			}
			ability = new AbilityItem(data, true);
			mAbilities[abilityID] = ability;
		}
		if (level > 0)
		{
			ability.AbilityLevel = level;
		}
		if (Form != null)
		{
			ability.SetHolder(Form.Rarity, Form.Tier);
		}
		return ability;
	}

	/// <summary>
	/// A wrestler that was never given its equipped cards fights with its first unlocked innate
	/// moves, one per card slot.
	/// </summary>
	private void FillDefaultAbilitySet()
	{
		if (mAbilitySetGiven)
		{
			return;
		}
		int slot = 0;
		for (int i = 0; i < mInnateCards.Length && slot < mAbilitySet.Length; i++)
		{
			if (mInnateCards[i] != null)
			{
				mAbilitySet[slot++] = mInnateCards[i];
			}
		}
	}

	/// <summary>
	/// The group's row at the next tier and rarity, or null.
	/// </summary>
	private WrestlerData GetNextForm()
	{
		WrestlerTier tier;
		int rarity;
		GetNextTierAndRarity(out tier, out rarity);
		return FindGroupForm(rarity, tier);
	}

	private WrestlerData FindGroupForm(int rarity, WrestlerTier tier)
	{
		WrestlerData form = Form;
		if (form == null)
		{
			return null;
		}
		foreach (WrestlerData data in WrestlerDataManager.Instance.GetDatabase())
		{
			if (data != null && data.GroupID == form.GroupID && data.Rarity == rarity && data.Tier == tier)
			{
				return data;
			}
		}
		return null;
	}

	/// <summary>
	/// The colour of the row's first innate card; None when the row or the card is missing.
	/// </summary>
	private GemType ClassGem()
	{
		WrestlerData form = Form;
		if (form == null || form.InnateCards.Count == 0 || form.InnateCards[0] == null)
		{
			return GemType.None;
		}
		return form.InnateCards[0].CType;
	}

	private static string ClassNameOf(GemType type)
	{
		switch (type)
		{
			case GemType.Black:		return "Striker";
			case GemType.Red:		return "Powerhouse";
			case GemType.Blue:		return "Acrobat";
			case GemType.Green:		return "Technician";
			case GemType.Yellow:	return "Trickster";
			case GemType.Purple:	return "Showboat";
		}
		return string.Empty;
	}

	/// <summary>
	/// The era number of a colour (0 Black to 5 Purple), -1 for other gems.
	/// </summary>
	private static int GemToEra(GemType type)
	{
		switch (type)
		{
			case GemType.Black:		return 0;
			case GemType.Red:		return 1;
			case GemType.Blue:		return 2;
			case GemType.Green:		return 3;
			case GemType.Yellow:	return 4;
			case GemType.Purple:	return 5;
		}
		return -1;
	}

	private static GemType EraToGem(int era)
	{
		switch (era)
		{
			case 0:	return GemType.Black;
			case 1:	return GemType.Red;
			case 2:	return GemType.Blue;
			case 3:	return GemType.Green;
			case 4:	return GemType.Yellow;
			case 5:	return GemType.Purple;
		}
		return GemType.None;
	}

	/// <summary>
	/// A stat between its level-1 and top-level values. The share of the way is
	/// ((level - 1) / (MaxLevel - 1)) raised to the row's growth factor, so a factor of 1 grows
	/// evenly: min 100, max 200, level 6 of 11 gives 150.
	/// </summary>
	private int StatAtLevel(int min, int max)
	{
		int maxLevel = MaxLevel;
		if (maxLevel <= 1)
		{
			return min;
		}
		float share = (float)(Level - 1) / (maxLevel - 1);
		float growth = Form.GrowthFactor > 0f ? Form.GrowthFactor : 1f;
		share = Mathf.Pow(share, growth);
		return Mathf.RoundToInt(min + (max - min) * share);
	}

	/// <summary>
	/// Takes the values of a server or save entry; keys that are absent leave their value as it is.
	/// Returns whether the row, XP, health, training points or start rarity changed (the moves and
	/// equipment are taken without being compared).
	/// </summary>
	internal bool Load(Dictionary<string, object> dict)
	{
		bool changed = false;

		string formID = TFUtils.LoadString(dict, "ID", mFormID);
		if (formID != mFormID)
		{
			mFormID = formID;
			mForm = null;
			changed = true;
		}

		int xp = TFUtils.LoadInt(dict, "xp", mXp);
		if (xp != mXp)
		{
			Xp = xp;
			changed = true;
		}

		if (dict.ContainsKey("hp"))
		{
			float hp = TFUtils.LoadInt(dict, "hp", 0);
			if (hp != mCurrentHP)
			{
				mCurrentHP = Math.Max(0f, hp);
				changed = true;
			}
			uint hpTime = TFUtils.LoadUint(dict, "hp_time", 0);
			mHPUpdatedAt = hpTime != 0 ? hpTime : (mHPUpdatedAt != 0 ? mHPUpdatedAt : Now());
		}

		int tp = TFUtils.LoadInt(dict, "SS_TP_Pool", SS_TP_Pool);
		if (tp != SS_TP_Pool)
		{
			SS_TP_Pool = tp;
			changed = true;
		}

		int startStar = TFUtils.LoadInt(dict, "StartStar", mStartedRarity);
		if (startStar != mStartedRarity)
		{
			mStartedRarity = startStar;
			changed = true;
		}

		mStartedTier = TFUtils.LoadInt(dict, "StartTier", mStartedTier);

		Dictionary<string, object> moves = TFUtils.TryLoadDict(dict, "Moves");
		if (moves != null)
		{
			foreach (KeyValuePair<string, object> pair in moves)
			{
				Dictionary<string, object> move = pair.Value as Dictionary<string, object>;
				AbilityItem ability = move != null ? GetOrMakeAbility(pair.Key, 0) : null;
				if (ability != null)
				{
					ability.AbilityLevel = Math.Max(1, TFUtils.LoadInt(move, "Level", ability.AbilityLevel));
					ability.XP = TFUtils.LoadInt(move, "XP", ability.XP);
					ability.TotalXP = TFUtils.LoadInt(move, "TotalXP", ability.TotalXP);
				}
			}
		}

		List<object> activeMoves = TFUtils.LoadList<object>(dict, "ActiveMoves");
		if (activeMoves != null)
		{
			for (int i = 0; i < AbilitySet.Length; i++)
			{
				string abilityID = i < activeMoves.Count ? activeMoves[i] as string : null;
				AbilitySet[i] = GetOrMakeAbility(abilityID, 0);
			}
			mAbilitySetGiven = true;
		}

		List<object> badges = TFUtils.LoadList<object>(dict, "Badges");
		if (badges != null)
		{
			mPendingBadgeIds = new int[BadgeSet.Length];
			for (int i = 0; i < mPendingBadgeIds.Length && i < badges.Count; i++)
			{
				mPendingBadgeIds[i] = Convert.ToInt32(badges[i]);
			}
		}

		return changed;
	}

	/// <summary>
	/// The entry that Load reads back; "hp" is left out while the wrestler has full health.
	/// </summary>
	internal Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict["ID"] = mFormID;
		dict["xp"] = mXp;
		if (mCurrentHP >= 0f)
		{
			dict["hp"] = (int)mCurrentHP;
		}
		if (mCurrentHP >= 0f)
		{
			dict["hp_time"] = mHPUpdatedAt;
		}
		dict["SS_TP_Pool"] = SS_TP_Pool;
		if (mStartedRarity >= 0)
		{
			dict["StartStar"] = mStartedRarity;
		}
		if (mStartedTier >= 0)
		{
			dict["StartTier"] = mStartedTier;
		}

		Dictionary<string, object> moves = new Dictionary<string, object>();
		foreach (KeyValuePair<string, AbilityItem> pair in mAbilities)
		{
			Dictionary<string, object> move = new Dictionary<string, object>();
			move["Level"] = pair.Value.AbilityLevel;
			move["XP"] = pair.Value.XP;
			move["TotalXP"] = pair.Value.TotalXP;
			moves[pair.Key] = move;
		}
		dict["Moves"] = moves;

		if (mAbilitySetGiven)
		{
			List<object> activeMoves = new List<object>();
			foreach (AbilityItem ability in AbilitySet)
			{
				activeMoves.Add(ability != null && ability.Form != null ? ability.Form.ID : string.Empty);
			}
			dict["ActiveMoves"] = activeMoves;
		}

		List<object> badges = new List<object>();
		foreach (BadgeItem badge in BadgeSet)
		{
			badges.Add(badge != null ? badge.UniqueId : 0);
		}
		dict["Badges"] = badges;
		return dict;
	}

	/// <summary>
	/// Marks the equipped cards as chosen by the player, so they are saved and no longer follow
	/// the innate moves.
	/// </summary>
	internal void MarkAbilitySetGiven()
	{
		if (mAbilitySetGiven)
		{
			return;
		}
		// The innate moves are built first, so the default cards are in their slots before the
		// player's change is made to them.
		AbilityItem[] innate = InnateCards;
		mAbilitySetGiven = innate != null;
	}
}
