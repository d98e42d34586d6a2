using System.IO;
using UnityEngine;

/// <summary>
/// The game achievement table (Blueprints/db_GameAchievementData.json) and the player's progress
/// on it. Counted achievements add up the events reported through SetAchievement until their
/// target is reached; daily ones start over with each day's login reward. Faction milestones
/// (beating a story boss, reaching fight card event points) are reached once each and announced
/// in the faction chat. Progress is kept in PlayerPrefs under "GameAchievement_" + the row ID.
/// </summary>
public class GameAchievementDataDataManager : DataManager<GameAchievementData>
{
	private const string PREF_PREFIX = "GameAchievement_";

	private static GameAchievementDataDataManager _instance;

	public GameAchievementDataDataManager(string path)
	{
		FilePath = path;
	}

	public static GameAchievementDataDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GameAchievementDataDataManager(Path.Combine("Blueprints", "db_GameAchievementData.json"));
			}
			return _instance;
		}
	}

	/// <summary>
	/// Adds amount to every counted achievement of this condition that is not complete yet.
	/// </summary>
	public void SetAchievement(AchievementConditionType conditionType, int amount)
	{
		foreach (GameAchievementData data in DatabaseArray)
		{
			if (data.Category == AchievementCategoryType.FactionMileStone || data.ConditionType != conditionType)
			{
				continue;
			}

			int progress = GetProgress(data);
			if (progress >= data.TargetValue)
			{
				continue;
			}

			progress += amount;
			PlayerPrefs.SetInt(PREF_PREFIX + data.ID, progress);
			if (progress >= data.TargetValue)
			{
				Debug.Log("GameAchievementDataDataManager: achievement " + data.ID + " complete");
			}
		}
	}

	/// <summary>
	/// Starts the count of every daily achievement over.
	/// </summary>
	public void ClearDailyAchievements()
	{
		foreach (GameAchievementData data in DatabaseArray)
		{
			if (data.ResetType == AchievementResetType.Daily)
			{
				PlayerPrefs.DeleteKey(PREF_PREFIX + data.ID);
			}
		}
	}

	/// <summary>
	/// After a story boss quest is beaten: reaches the milestones of that quest not reached yet and
	/// announces each in the faction chat.
	/// </summary>
	public void CheckPVE_FactionMS(QuestData quest)
	{
		if (quest == null)
		{
			return;
		}

		foreach (GameAchievementData data in DatabaseArray)
		{
			if (data.Category != AchievementCategoryType.FactionMileStone || data.StringValue != quest.ID || GetProgress(data) > 0)
			{
				continue;
			}

			PlayerPrefs.SetInt(PREF_PREFIX + data.ID, 1);
			MileStoneChatEntry entry = NewMileStoneEntry(ChatEntryInfo.EType.MileStone_PVE, data);
			entry.LevelName = quest.LevelName ?? string.Empty;
			entry.SSID = quest.SetLoadout != null ? quest.SetLoadout.WrestlerID : string.Empty;
			PostMileStone(entry);
		}
	}

	/// <summary>
	/// After a fight card event match: reaches the league's milestones whose points the match's
	/// event points meet and that were not reached yet, and announces the highest of them in the
	/// faction chat with the points and the boss beaten (a wrestler ID).
	/// </summary>
	public void CheckFC_FactionMS(LeagueData league, int eventPoints, string bossWrestlerID)
	{
		if (league == null)
		{
			return;
		}

		GameAchievementData highest = null;
		foreach (GameAchievementData data in DatabaseArray)
		{
			if (data.Category != AchievementCategoryType.FactionMileStone || data.StringValue != league.ID ||
				eventPoints < data.TargetValue || GetProgress(data) > 0)
			{
				continue;
			}

			PlayerPrefs.SetInt(PREF_PREFIX + data.ID, 1);
			if (highest == null || data.TargetValue > highest.TargetValue)
			{
				highest = data;
			}
		}

		if (highest != null)
		{
			MileStoneChatEntry entry = NewMileStoneEntry(ChatEntryInfo.EType.MileStone_FC, highest);
			entry.EventName = league.Name ?? string.Empty;
			entry.Score = eventPoints;
			entry.SSID = bossWrestlerID ?? string.Empty;
			PostMileStone(entry);
		}
	}

	private static int GetProgress(GameAchievementData data)
	{
		return PlayerPrefs.GetInt(PREF_PREFIX + data.ID, 0);
	}

	private static MileStoneChatEntry NewMileStoneEntry(ChatEntryInfo.EType type, GameAchievementData data)
	{
		MileStoneChatEntry entry = new MileStoneChatEntry();
		entry.Type = type;
		entry.UDID = Singleton<SessionManager>.Instance.PlayerID;
		entry.UserName = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.MultiplayerPlayerName;
		entry.TextureName = data.TextureName;
		entry.TimeOfSubmission = TFUtils.ServerTimeUtc;
		entry.TimestampSubmissionMS = TFUtils.UTCToEpochTimeMillis(entry.TimeOfSubmission);
		return entry;
	}

	/// <summary>
	/// Sends the milestone to the faction chat; a player with no faction has no one to tell.
	/// </summary>
	private static void PostMileStone(MileStoneChatEntry entry)
	{
		AllianceData alliance = Singleton<AllianceManager>.Instance.PlayerAlliance;
		if (alliance == null || !alliance.hasRealAllianceName())
		{
			return;
		}

		entry.TargetAlliance = alliance.Name;
		ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION).Publish(entry.Serialize());
	}
}
