using System;
using System.Collections.Generic;

/// <summary>
/// One move card a wrestler holds: an AbilityData row (its Form) at the level the owner has
/// raised it to. Level 1 is a fresh card. The move's level cap comes from MiscParams'
/// AbilityLevelCapByTier for the star rarity and tier of the wrestler holding it; the TP each
/// level step costs from the TP table of that rarity.
/// </summary>
public class AbilityItem
{
	/// <summary>
	/// How a move changes in a preview (a level-up or an evolution).
	/// </summary>
	public enum AbilityPreviewState
	{
		NO_CHANGE,
		LEVEL_UP
	}

	private int mHolderRarity = 1;
	private WrestlerTier mHolderTier = WrestlerTier.Bronze;

	/// <summary>
	/// isActive tells whether the card can be used in the current match; isEquipCard whether it
	/// is an equippable card rather than one of the wrestler's innate moves.
	/// </summary>
	public AbilityItem(AbilityData form, bool isActive = false, bool isEquipCard = false)
	{
		Form = form;
		IsActive = isActive;
		IsEquipCard = isEquipCard;
		AbilityLevel = 1;
		AbilityPriority = -1;
	}

	public AbilityData Form { get; private set; }

	public int AbilityLevel { get; set; }

	public bool IsActive { get; private set; }

	public bool IsEquipCard { get; private set; }

	/// <summary>
	/// The TP gathered toward the next level.
	/// </summary>
	public int XP { get; set; }

	/// <summary>
	/// All the TP the move has ever taken; ConvertTotalTPToLevelAndTP turns it into AbilityLevel
	/// and XP.
	/// </summary>
	public int TotalXP { get; set; }

	/// <summary>
	/// The order in which the computer uses its ready moves (lower first); -1 for none.
	/// </summary>
	public int AbilityPriority { get; set; }

	/// <summary>
	/// The charge the move needs: the row's level-1 move point cost.
	/// </summary>
	public int Cost1
	{
		get { return Form != null ? Form.level1AbilityUserMovepointCost : 0; }
	}

	/// <summary>
	/// True when the move is the move of a consumable (one of ConsumableData's rows).
	/// </summary>
	public bool isConsumable
	{
		get
		{
			if (Form == null)
			{
				return false;
			}
			foreach (ConsumableData consumable in ConsumableDataManager.Instance.GetDatabase())
			{
				if (consumable != null && consumable.ConsumableAbility == Form)
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// How far the move has grown, from 0 at level 1 to 1 at its level cap: level 3 of a cap of
	/// 5 gives 0.5. A cap of 1 counts as fully grown.
	/// </summary>
	public float LevelGrowth
	{
		get
		{
			int cap = GetAbilityLevelCap(mHolderTier);
			if (cap <= 1)
			{
				return 1f;
			}
			return Math.Min(1f, Math.Max(0f, (float)(AbilityLevel - 1) / (cap - 1)));
		}
	}

	/// <summary>
	/// Records the star rarity and tier of the wrestler holding the move; they pick its level cap.
	/// </summary>
	internal void SetHolder(int rarity, WrestlerTier tier)
	{
		mHolderRarity = Math.Max(1, rarity);
		mHolderTier = tier;
	}

	/// <summary>
	/// The highest level the move reaches for a holder of this tier (at the holder's rarity).
	/// </summary>
	public int GetAbilityLevelCap(WrestlerTier tier)
	{
		return LevelCap(mHolderRarity, tier);
	}

	public int AbilityMaxLevel(WrestlerTier tier)
	{
		return GetAbilityLevelCap(tier);
	}

	/// <summary>
	/// The level cap for this wrestler's rarity and tier.
	/// </summary>
	public int AbilityMaxLevel(WrestlerItem wrestler)
	{
		return GetAbilityLevelCap(this, wrestler);
	}

	public bool IsAtMaxLevel(WrestlerTier tier)
	{
		return AbilityLevel >= GetAbilityLevelCap(tier);
	}

	/// <summary>
	/// At the level cap for this wrestler's rarity and tier.
	/// </summary>
	public bool IsAtMaxLevel(WrestlerItem wrestler)
	{
		return AbilityLevel >= GetAbilityLevelCap(this, wrestler);
	}

	/// <summary>
	/// The level cap of a move held by this wrestler; with no wrestler, the move's own holder.
	/// </summary>
	public static int GetAbilityLevelCap(AbilityItem ability, WrestlerItem wrestler)
	{
		if (wrestler != null && wrestler.Form != null)
		{
			return LevelCap(wrestler.Form.Rarity, wrestler.Form.Tier);
		}
		return ability != null ? ability.GetAbilityLevelCap(ability.mHolderTier) : LevelCap(1, WrestlerTier.Bronze);
	}

	/// <summary>
	/// The level cap of a move at this tier. The rarity is that of the player's wrestler of this
	/// tier whose innate moves hold the move; 1 when the player has none.
	/// </summary>
	public static int GetAbilityLevelCap(AbilityData ability, WrestlerTier tier)
	{
		int rarity = 1;
		PlayerInfoScript info = Singleton<PlayerInfoScript>.HasInstance ? Singleton<PlayerInfoScript>.Instance : null;
		if (ability != null && info != null)
		{
			foreach (WrestlerItem wrestler in info.SaveData.ResourcesData.Wrestlers)
			{
				if (wrestler != null && wrestler.Form != null && wrestler.Form.Tier == tier && wrestler.Form.InnateCards.Contains(ability))
				{
					rarity = wrestler.Form.Rarity;
					break;
				}
			}
		}
		return LevelCap(rarity, tier);
	}

	/// <summary>
	/// Spreads TotalXP over the level steps of the TP table of this rarity: each step paid raises
	/// the level, the rest is XP toward the next. The level stops at the cap, where the rest stays
	/// in XP. Without a table the level and XP are left as they are.
	/// </summary>
	public void ConvertTotalTPToLevelAndTP(int rarity)
	{
		mHolderRarity = Math.Max(1, rarity);
		TPTableData table = TPTableDataManager.Instance.GetData(rarity.ToString(), true);
		if (table == null)
		{
			return;
		}
		int cap = GetAbilityLevelCap(mHolderTier);
		int level = 1;
		int tp = Math.Max(0, TotalXP);
		while (level < cap)
		{
			int cost = table.GetCost(level - 1);
			if (cost <= 0 || tp < cost)
			{
				break;
			}
			tp -= cost;
			level++;
		}
		AbilityLevel = level;
		XP = tp;
	}

	/// <summary>
	/// The move's description at its level.
	/// </summary>
	public string GetParsedDescription()
	{
		return GetParsedDescription(AbilityLevel, null, false);
	}

	public string GetParsedDescription(int level)
	{
		return GetParsedDescription(level, null, false);
	}

	/// <summary>
	/// The localized description with its values filled in for the level: "&lt;level&gt;" the
	/// level, "&lt;cost&gt;" the move's cost. In a preview the level is shown in highlightColor.
	/// </summary>
	public string GetParsedDescription(int level, string highlightColor, bool isPreview)
	{
		if (Form == null)
		{
			return string.Empty;
		}
		string text = LORNETIALocalization.Get(Form.description ?? string.Empty);
		string levelText = level.ToString();
		if (isPreview && !string.IsNullOrEmpty(highlightColor))
		{
			levelText = "<color=" + highlightColor + ">" + levelText + "</color>";
		}
		return text.Replace("<level>", levelText).Replace("<cost>", Cost1.ToString());
	}

	/// <summary>
	/// The description shown in battle while buffs are active. The buffs change the move's effect,
	/// not its text, so this is the description at the move's level.
	/// </summary>
	public string GetParsedPreviewDescriptionR15(IEnumerable<BuffData> buffs)
	{
		return GetParsedDescription();
	}

	/// <summary>
	/// Two items of the same row are the same move (whichever wrestler form holds them).
	/// </summary>
	public override bool Equals(object obj)
	{
		AbilityItem other = obj as AbilityItem;
		if (other == null)
		{
			return false;
		}
		if (ReferenceEquals(this, other))
		{
			return true;
		}
		return Form != null && other.Form != null && Form.ID == other.Form.ID;
	}

	public override int GetHashCode()
	{
		return Form != null && Form.ID != null ? Form.ID.GetHashCode() : 0;
	}

	private static int LevelCap(int rarity, WrestlerTier tier)
	{
		int[] caps = MiscParams.AbilityLevelCapByTier;
		int index = WrestlerDataManager.TierRarityToInt(Math.Max(1, rarity), tier);
		if (caps == null || caps.Length == 0)
		{
			return 1;
		}
		return Math.Max(1, caps[Math.Min(Math.Max(0, index), caps.Length - 1)]);
	}
}
