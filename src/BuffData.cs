using UnityEngine;

/// <summary>
/// One buff a wrestler gets in a match: from a trainer, a link between team mates, a boost or the
/// type advantage (Source). It tells what it does (Effect), whether it helps or hurts (Type), and
/// its strength. Value is a flat amount or, for Percentage, a fraction (0.15 is 15%); Value2 is the
/// effect's second parameter where it has one (the chance in percent for ChanceToRegainHealth).
/// </summary>
public class BuffData
{
	public enum BuffType
	{
		Boost,
		Debuff,
	}

	/// <summary>
	/// Flat and Percent are other names of Absolute and Percentage.
	/// </summary>
	public enum BuffParamType
	{
		Absolute,
		Percentage,
		Flat = Absolute,
		Percent = Percentage,
	}

	public enum BuffEffectType
	{
		None,
		Health,
		GemDamage,
		GemDestroy,
		GemDestroyArea,
		GemDestroyLine,
		GemEffectImprove,
		Generate,
		GenerateArea,
		GenerateLine,
		Charge,
		StartCharge,
		Droprate,
		StartDroprate,
		ChanceToRegainHealth,
		MoveCostReduce,
		MoveEffectImprove,
		MoveHealImprove,
		MoveBleedImprove,
		MoveStealImprove,
		MoveStealGemImprove,
		MoveSubmissionDamage,
		MoveSubmissionTurn,
		PinBarModifier,
		TagCounterReduce,
	}

	/// <summary>
	/// Where a buff comes from.
	/// </summary>
	public enum BuffSource
	{
		Trainer,
		Link,
		Boost,
		RPS,
	}

	/// <summary>
	/// An empty buff (effect None) until SetRPSBuffData fills it.
	/// </summary>
	public BuffData()
	{
		BuffID = string.Empty;
		Desc = string.Empty;
		DescAI = string.Empty;
		IconName = string.Empty;
		TrainerTier = WrestlerTier.Gold;
	}

	/// <summary>
	/// The buff of a trainer table row.
	/// </summary>
	public BuffData(TrainerData row)
		: this(row, null)
	{
	}

	/// <summary>
	/// The buff of a trainer table row given by this trainer wrestler (null when not known); the
	/// trainer's rarity and tier are shown beside the buff, and the trainer group's portrait is its
	/// icon.
	/// </summary>
	public BuffData(TrainerData row, WrestlerData trainer)
		: this()
	{
		BuffID = row.ID;
		Source = BuffSource.Trainer;
		Type = row.BuffType;
		Effect = row.Effect;
		ParamType = row.ParamType;
		Value = row.Value;
		Value2 = row.Value2;
		MinTalent = row.MinTalent;
		Desc = DescribeEffect(Type, Effect, ParamType, Value);
		DescAI = Desc;
		if (trainer != null)
		{
			TrainerRarity = trainer.Rarity;
			TrainerTier = trainer.Tier;
			IconName = trainer.PortraitTexture;
		}
		else
		{
			SSGroupData group = SSGroupDataManager.Instance.GetData(row.GroupID, true);
			if (group != null)
			{
				IconName = group.PortraitTexture;
			}
		}
	}

	/// <summary>
	/// The buff of a boost. Its value1 is a whole percent, or an amount for the flat kinds, and a
	/// value2 gem colour limits ColorDamage and ExtraMP to that colour. Boost kinds with no buff
	/// effect give a buff of effect None, which the buff sums skip.
	/// </summary>
	public BuffData(BoostItem boost)
		: this()
	{
		Source = BuffSource.Boost;
		if (boost == null)
		{
			return;
		}
		BuffID = boost.ID;
		Desc = boost.description ?? string.Empty;
		DescAI = Desc;
		IconName = boost.logo ?? string.Empty;
		switch (boost.bonus_type)
		{
			case Boost_Bonus_Types.Damage:				SetFromBonus(BuffEffectType.GemDamage, true, boost.value1, null); break;
			case Boost_Bonus_Types.ColorDamage:			SetFromBonus(BuffEffectType.GemDamage, true, boost.value1, boost.value2); break;
			case Boost_Bonus_Types.Health:				SetFromBonus(BuffEffectType.Health, true, boost.value1, null); break;
			case Boost_Bonus_Types.ChanceToRegainHealth:	SetFromBonus(BuffEffectType.ChanceToRegainHealth, false, boost.value1, null); Value2 = ToInt(boost.value2); break;
			case Boost_Bonus_Types.ExtraMP:				SetFromBonus(BuffEffectType.StartCharge, false, boost.value1, boost.value2); break;
			case Boost_Bonus_Types.AbilityCostReduce:	SetFromBonus(BuffEffectType.MoveCostReduce, true, boost.value1, null); Value = -Value; break;
			case Boost_Bonus_Types.TagCounterReduce:	SetFromBonus(BuffEffectType.TagCounterReduce, false, boost.value1, null); break;
			case Boost_Bonus_Types.PinBarMovementModifier:	SetFromBonus(BuffEffectType.PinBarModifier, false, boost.value1, null); break;
		}
	}

	/// <summary>
	/// The buff of an active link, read as a boost of the same kind (see BuffData(BoostItem)).
	/// </summary>
	public BuffData(LinkBonusItem link)
		: this()
	{
		Source = BuffSource.Link;
		if (link == null)
		{
			return;
		}
		BuffID = link.link_ID;
		Desc = link.link_description ?? string.Empty;
		DescAI = Desc;
		IconName = link.link_logo ?? string.Empty;
		switch (link.link_type)
		{
			case Link_Bonus_Types.Damage:				SetFromBonus(BuffEffectType.GemDamage, true, link.link_value1, null); break;
			case Link_Bonus_Types.ColorDamage:			SetFromBonus(BuffEffectType.GemDamage, true, link.link_value1, link.link_value2); break;
			case Link_Bonus_Types.Health:				SetFromBonus(BuffEffectType.Health, true, link.link_value1, null); break;
			case Link_Bonus_Types.ChanceToRegainHealth:	SetFromBonus(BuffEffectType.ChanceToRegainHealth, false, link.link_value1, null); Value2 = ToInt(link.link_value2); break;
			case Link_Bonus_Types.ExtraMP:				SetFromBonus(BuffEffectType.StartCharge, false, link.link_value1, link.link_value2); break;
			case Link_Bonus_Types.AbilityCostReduce:	SetFromBonus(BuffEffectType.MoveCostReduce, true, link.link_value1, null); Value = -Value; break;
			case Link_Bonus_Types.TagCounterReduce:		SetFromBonus(BuffEffectType.TagCounterReduce, false, link.link_value1, null); break;
			case Link_Bonus_Types.PinBarMovementModifier:	SetFromBonus(BuffEffectType.PinBarModifier, false, link.link_value1, null); break;
		}
	}

	/// <summary>
	/// The ID of the row the buff comes from ("RPS" for the type advantage).
	/// </summary>
	public string BuffID { get; private set; }

	public BuffSource Source { get; private set; }

	public BuffType Type { get; private set; }

	public BuffEffectType Effect { get; private set; }

	public BuffParamType ParamType { get; private set; }

	public float Value { get; private set; }

	public float Value2 { get; private set; }

	/// <summary>
	/// The trainer talent a trainer buff needs; 0 for the others.
	/// </summary>
	public int MinTalent { get; private set; }

	/// <summary>
	/// The text shown for the buff, and the one shown when the computer's wrestler has it.
	/// </summary>
	public string Desc { get; private set; }

	public string DescAI { get; private set; }

	/// <summary>
	/// The icon when one was handed over (the type advantage's class gem); else null and IconName
	/// names the sprite to load.
	/// </summary>
	public Sprite spIcon { get; private set; }

	public string IconName { get; private set; }

	/// <summary>
	/// The rarity and tier of the trainer giving the buff; 0 and Gold when it has none.
	/// </summary>
	public int TrainerRarity { get; private set; }

	public WrestlerTier TrainerTier { get; private set; }

	/// <summary>
	/// The gem colours the buff is limited to; None for any.
	/// </summary>
	public GemType RequiredGem { get; private set; }

	/// <summary>
	/// Makes this the type advantage's damage buff: a Percentage GemDamage boost of this fraction.
	/// A "&lt;value&gt;" in the texts is replaced with the percent.
	/// </summary>
	public void SetRPSBuffData(float value, string desc, string descAI, Sprite sp)
	{
		BuffID = "RPS";
		Source = BuffSource.RPS;
		Type = BuffType.Boost;
		Effect = BuffEffectType.GemDamage;
		ParamType = BuffParamType.Percentage;
		Value = value;
		Value2 = 0f;
		RequiredGem = GemType.None;
		string percent = Mathf.RoundToInt(value * 100f).ToString();
		Desc = (desc ?? string.Empty).Replace("<value>", percent);
		DescAI = (descAI ?? string.Empty).Replace("<value>", percent);
		spIcon = sp;
	}

	/// <summary>
	/// Whether the buff counts for this gem or move: a colour-limited buff needs one of its colours
	/// in the gem colour or the move colour (when neither is given, as for health, it counts), and a
	/// ChanceToRegainHealth buff rolls its chance (Value2 percent, 0 never) on each call. The gem
	/// modifier, move type and whether the effect is a move's second part do not limit any buff.
	/// </summary>
	public bool IsActive(GemType gem_type, GemModifier gem_mod, GemType move_color, AbilityType move_type, bool secondly)
	{
		if (Effect == BuffEffectType.None)
		{
			return false;
		}
		if (RequiredGem != GemType.None && (gem_type != GemType.None || move_color != GemType.None))
		{
			if ((RequiredGem & (gem_type | move_color)) == GemType.None)
			{
				return false;
			}
		}
		if (Effect == BuffEffectType.ChanceToRegainHealth)
		{
			int chance = (int)Value2;
			if (chance <= 0)
			{
				return false;
			}
			return UnityEngine.Random.Range(0, 100 + 1) <= chance;
		}
		return true;
	}

	/// <summary>
	/// A boost or link bonus: value1 is the amount (a whole percent for percent kinds), value2 a gem
	/// colour limit when it is one.
	/// </summary>
	private void SetFromBonus(BuffEffectType effect, bool percent, object value1, object value2)
	{
		Type = BuffType.Boost;
		Effect = effect;
		ParamType = percent ? BuffParamType.Percentage : BuffParamType.Absolute;
		Value = percent ? ToInt(value1) * 0.01f : ToInt(value1);
		if (value2 is GemType)
		{
			RequiredGem = (GemType)value2;
		}
	}

	private static int ToInt(object value)
	{
		return value is int ? (int)value : 0;
	}

	/// <summary>
	/// A plain text for a trainer buff, such as "+15% Gem Damage" or "-2 Move Cost Reduce".
	/// </summary>
	private static string DescribeEffect(BuffType type, BuffEffectType effect, BuffParamType paramType, float value)
	{
		string amount = paramType == BuffParamType.Percentage ? Mathf.RoundToInt(value * 100f) + "%" : value.ToString();
		string sign = type == BuffType.Debuff ? "-" : "+";
		System.Text.StringBuilder name = new System.Text.StringBuilder();
		foreach (char c in effect.ToString())
		{
			if (char.IsUpper(c) && name.Length > 0)
			{
				name.Append(' ');
			}
			name.Append(c);
		}
		return sign + amount + " " + name;
	}
}
