using System;
using System.Collections.Generic;

/// <summary>
/// One row of the trainer table: a buff a wrestler of group GroupID gives the wrestler they
/// train, once their talent reaches MinTalent. TrainerType tells whether the buff applies when the
/// player's wrestlers train (User) or the computer's (AI). Rows of one buff at several talent
/// levels share the ID.
/// </summary>
public class TrainerData : ILoadableData
{
	public enum TrainerType
	{
		User,
		AI,
	}

	public string ID { get; private set; }

	/// <summary>
	/// The wrestler group (SSGroup) whose wrestlers give this buff.
	/// </summary>
	public string GroupID { get; private set; }

	public TrainerType Trainer { get; private set; }

	public int MinTalent { get; private set; }

	public BuffData.BuffType BuffType { get; private set; }

	public BuffData.BuffEffectType Effect { get; private set; }

	public BuffData.BuffParamType ParamType { get; private set; }

	public float Value { get; private set; }

	public float Value2 { get; private set; }

	/// <summary>
	/// Reads ID, GroupID, TrainerType, MinTalent, BuffType, Effect, ParamType, Value and Value2;
	/// the enum columns hold member names (User, Boost, None and Absolute when empty). An unknown
	/// name throws, stopping the table's load.
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		GroupID = TFUtils.LoadString(dict, "GroupID", string.Empty);
		MinTalent = TFUtils.LoadInt(dict, "MinTalent", 0);
		Value = TFUtils.LoadFloat(dict, "Value", 0f);
		Value2 = TFUtils.LoadFloat(dict, "Value2", 0f);
		Trainer = LoadEnum(dict, "TrainerType", TrainerType.User);
		BuffType = LoadEnum(dict, "BuffType", BuffData.BuffType.Boost);
		Effect = LoadEnum(dict, "Effect", BuffData.BuffEffectType.None);
		ParamType = LoadEnum(dict, "ParamType", BuffData.BuffParamType.Absolute);
	}

	private static T LoadEnum<T>(Dictionary<string, object> dict, string key, T defaultValue)
	{
		string name = TFUtils.LoadString(dict, key, string.Empty);
		if (string.IsNullOrEmpty(name))
		{
			return defaultValue;
		}
		return (T)Enum.Parse(typeof(T), name);
	}
}
