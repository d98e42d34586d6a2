using System;
using System.Collections.Generic;

/// <summary>
/// One achievement of the game achievement table: what counts towards it (its condition), how
/// much is needed, whether its count starts over each day, and, for a faction milestone, the quest
/// or fight card league it is for and the medal art the faction chat shows.
/// </summary>
public class GameAchievementData : ILoadableData
{
	public string ID { get; private set; }

	/// <summary>
	/// GameAchievement for a counted achievement; FactionMileStone for a milestone shared in the
	/// faction chat.
	/// </summary>
	public AchievementCategoryType Category { get; private set; }

	/// <summary>
	/// The event that counts towards a counted achievement.
	/// </summary>
	public AchievementConditionType ConditionType { get; private set; }

	public AchievementResetType ResetType { get; private set; }

	/// <summary>
	/// The count that completes a counted achievement; for a fight card milestone, the event points
	/// that reach it. At least 1.
	/// </summary>
	public int TargetValue { get; private set; }

	/// <summary>
	/// A milestone's boss quest ID (a story milestone) or fight card league ID; empty otherwise.
	/// </summary>
	public string StringValue { get; private set; }

	/// <summary>
	/// The medal art of a milestone, shown with its faction chat message.
	/// </summary>
	public string TextureName { get; private set; }

	/// <summary>
	/// Reads ID, Category, ConditionType and ResetType (enum names; GameAchievement, None and Never
	/// when empty), TargetValue, StringValue and TextureName. An unknown enum name throws.
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		Category = ParseEnum(TFUtils.LoadString(dict, "Category", string.Empty), AchievementCategoryType.GameAchievement);
		ConditionType = ParseEnum(TFUtils.LoadString(dict, "ConditionType", string.Empty), AchievementConditionType.None);
		ResetType = ParseEnum(TFUtils.LoadString(dict, "ResetType", string.Empty), AchievementResetType.Never);
		TargetValue = Math.Max(1, TFUtils.LoadInt(dict, "TargetValue", 1));
		StringValue = TFUtils.LoadString(dict, "StringValue", string.Empty);
		TextureName = TFUtils.LoadString(dict, "TextureName", string.Empty);
	}

	private static T ParseEnum<T>(string name, T defaultValue) where T : struct
	{
		if (string.IsNullOrEmpty(name))
		{
			return defaultValue;
		}
		return (T)Enum.Parse(typeof(T), name);
	}
}
