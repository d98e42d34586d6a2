using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One wrestler as the player (or an opponent) has it: a WrestlerData row (its Form) together with
/// the owner's progress on it, such as XP, current HP and training points. Level and stats follow
/// from the XP through the row's XP table.
/// </summary>
public class WrestlerItem
{
	private string mFormID;
	private WrestlerData mForm;
	private int mXp;
	private float mCurrentHP = -1f;
	private int mStartedRarity = -1;

	/// <summary>
	/// A wrestler of the row with this ID, at level 1 with full health.
	/// </summary>
	public WrestlerItem(string formID)
	{
		mFormID = formID;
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
	/// absent), "SS_TP_Pool" and "StartStar" (the rarity it was first obtained at).
	/// </summary>
	public WrestlerItem(Dictionary<string, object> dict, bool isPlayerOwned)
	{
		IsPlayerOwned = isPlayerOwned;
		Load(dict);
	}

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
		set { mXp = Math.Max(0, value); }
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
	/// Health as last set; full health until it has been set.
	/// </summary>
	public float CurrentHP
	{
		get { return mCurrentHP < 0f ? HP : mCurrentHP; }
		set { mCurrentHP = Math.Max(0f, value); }
	}

	public void SetCurrentHP(int hp)
	{
		mCurrentHP = Mathf.Clamp(hp, 0, HP);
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
		switch (Form.GetWrestlerClass())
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
	/// The equipped abilities, one slot per ability the row allows; empty slots are null.
	/// </summary>
	public AbilityItem[] AbilitySet { get; private set; } = new AbilityItem[WrestlerData.ABILITIES_PER_WRESTLER];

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
	/// Returns whether anything changed.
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
		dict["SS_TP_Pool"] = SS_TP_Pool;
		if (mStartedRarity >= 0)
		{
			dict["StartStar"] = mStartedRarity;
		}
		return dict;
	}
}
