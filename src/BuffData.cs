using System;

/// <summary>
/// One buff a wrestler gets in a match, here from a trainer: what it does (Effect), whether it
/// helps or hurts (Type), and its strength. Value is a flat amount or, for Percentage, a fraction
/// (0.15 is 15%); Value2 is the effect's second parameter where it has one.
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
	/// The buff of a trainer table row.
	/// </summary>
	public BuffData(TrainerData row)
	{
		BuffID = row.ID;
		Type = row.BuffType;
		Effect = row.Effect;
		ParamType = row.ParamType;
		Value = row.Value;
		Value2 = row.Value2;
	}

	/// <summary>
	/// The ID of the table row the buff comes from.
	/// </summary>
	public string BuffID { get; private set; }

	public BuffType Type { get; private set; }

	public BuffEffectType Effect { get; private set; }

	public BuffParamType ParamType { get; private set; }

	public float Value { get; private set; }

	public float Value2 { get; private set; }
}
