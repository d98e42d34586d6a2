using System;
using System.Collections.Generic;

/// <summary>
/// The player's progress through the story (PVE) quests, per game difficulty: the stars won on
/// each unlocked quest, the unlocked leagues, and the "new" and "clear first time" marks the maps
/// show. The server sends it at login (GET_PVE_PROGRESS) and the save keeps it too; both use the
/// form DeserializePVEProgress reads.
/// </summary>
public class WPPVEProgressionData : UserProgressionData
{
	private const string QUEST_GROUP = "Quest";

	// difficulty -> quest ID -> stars; 0 means unlocked but not yet cleared.
	private Dictionary<int, Dictionary<string, int>> mQuestStars = new Dictionary<int, Dictionary<string, int>>();

	// difficulty -> unlocked league IDs.
	private Dictionary<int, List<string>> mUnlockedLeagues = new Dictionary<int, List<string>>();

	// "difficulty/group/id/key" -> value, e.g. "0/Quest/Q_001/new" -> 1.
	private Dictionary<string, int> mNewList = new Dictionary<string, int>();

	/// <summary>
	/// Faction XP earned by the last PVP match, shown on its results.
	/// </summary>
	public int EarnedFactionXP;

	public void AddUnlockedLeague(int difficulty, string leagueID)
	{
		List<string> leagues = GetLeagues(difficulty);
		if (!leagues.Contains(leagueID))
		{
			leagues.Add(leagueID);
		}
	}

	/// <summary>
	/// Unlocks the quest without clearing it.
	/// </summary>
	public void AddQuestToCompList(int difficulty, string questID)
	{
		AddQuestToCompList(difficulty, questID, -1);
	}

	/// <summary>
	/// Records the quest with this many stars. Stars never go down, and a value below 0 only
	/// unlocks the quest (0 stars) if it is not there yet.
	/// </summary>
	public void AddQuestToCompList(int difficulty, string questID, int stars)
	{
		Dictionary<string, int> quests = GetQuests(difficulty);
		int current;
		if (quests.TryGetValue(questID, out current))
		{
			quests[questID] = Math.Max(current, stars);
		}
		else
		{
			quests[questID] = Math.Max(0, stars);
		}
	}

	public void AddQuestToCompList(int difficulty, QuestData quest, int stars)
	{
		AddQuestToCompList(difficulty, quest.ID, stars);
	}

	/// <summary>
	/// Marks the quest with a badge key, such as "new" or "clearfirsttime".
	/// </summary>
	public void AddQuestToNewList(int difficulty, QuestData quest, string key, int value)
	{
		mNewList[NewListKey(difficulty, QUEST_GROUP, quest.ID, key)] = value;
	}

	/// <summary>
	/// Gives the quest's stars: -1 when it is not unlocked, 0 when unlocked but not cleared. Returns
	/// whether it is unlocked.
	/// </summary>
	public bool GetQuestStarCount(int difficulty, QuestData quest, out int stars)
	{
		Dictionary<string, int> quests;
		if (quest != null && mQuestStars.TryGetValue(difficulty, out quests) && quests.TryGetValue(quest.ID, out stars))
		{
			return true;
		}
		stars = -1;
		return false;
	}

	/// <summary>
	/// Drops the progress on quests of limited-time leagues (the daily reset); their marks go with
	/// it.
	/// </summary>
	public void ClearLimitedTimeLeagueProgress()
	{
		List<string> limited = new List<string>();
		foreach (Dictionary<string, int> quests in mQuestStars.Values)
		{
			limited.Clear();
			foreach (string questID in quests.Keys)
			{
				QuestData quest = QuestDataManager.Instance.GetData(questID, true);
				if (quest != null && quest.League != null && quest.League.LimitedTimeLeague)
				{
					limited.Add(questID);
				}
			}
			foreach (string questID in limited)
			{
				quests.Remove(questID);
				RemoveMarks(QUEST_GROUP, questID);
			}
		}
	}

	/// <summary>
	/// Asks the server for the progress; the reply (GET_PVE_PROGRESS) comes back through
	/// DeserializePVEProgress, then the callback runs.
	/// </summary>
	public void RefreshPVEProgress(MessageCallback callback)
	{
		TFServerOp op = Multiplayer.Multiplayer.GetPVEProgress(Singleton<SessionManager>.Instance.theSession, callback);
		Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_PVE_PROGRESS, null, op);
		op.Execute();
	}

	/// <summary>
	/// Merges progress in: "Quests" {difficulty: {questID: stars}}, "Leagues" {difficulty:
	/// [leagueID]}, "NewList" {"difficulty/group/id/key": value}, "LastActiveQuest" and
	/// "EarnedFactionXP", all optional. Stars keep the higher value and lists are joined, so
	/// progress kept only in the save is not lost to an older server copy.
	/// </summary>
	public void DeserializePVEProgress(Dictionary<string, object> dict)
	{
		if (dict == null)
		{
			return;
		}

		Dictionary<string, object> quests = TFUtils.TryLoadDict(dict, "Quests");
		if (quests != null)
		{
			foreach (KeyValuePair<string, object> perDifficulty in quests)
			{
				int difficulty = Convert.ToInt32(perDifficulty.Key);
				Dictionary<string, object> stars = perDifficulty.Value as Dictionary<string, object>;
				if (stars == null)
				{
					continue;
				}
				foreach (KeyValuePair<string, object> quest in stars)
				{
					AddQuestToCompList(difficulty, quest.Key, Convert.ToInt32(quest.Value));
				}
			}
		}

		Dictionary<string, object> leagues = TFUtils.TryLoadDict(dict, "Leagues");
		if (leagues != null)
		{
			foreach (KeyValuePair<string, object> perDifficulty in leagues)
			{
				int difficulty = Convert.ToInt32(perDifficulty.Key);
				System.Collections.IEnumerable ids = perDifficulty.Value as System.Collections.IEnumerable;
				if (ids == null || perDifficulty.Value is string)
				{
					continue;
				}
				foreach (object id in ids)
				{
					AddUnlockedLeague(difficulty, Convert.ToString(id));
				}
			}
		}

		Dictionary<string, object> newList = TFUtils.TryLoadDict(dict, "NewList");
		if (newList != null)
		{
			foreach (KeyValuePair<string, object> mark in newList)
			{
				mNewList[mark.Key] = Convert.ToInt32(mark.Value);
			}
		}

		string lastActive = TFUtils.LoadString(dict, "LastActiveQuest", string.Empty);
		if (!string.IsNullOrEmpty(lastActive))
		{
			LastActiveQuest = lastActive;
		}

		if (dict.ContainsKey("EarnedFactionXP"))
		{
			EarnedFactionXP = TFUtils.LoadInt(dict, "EarnedFactionXP", 0);
		}
	}

	/// <summary>
	/// The progress in the form DeserializePVEProgress reads.
	/// </summary>
	internal Dictionary<string, object> ToSaveDict()
	{
		Dictionary<string, object> quests = new Dictionary<string, object>();
		foreach (KeyValuePair<int, Dictionary<string, int>> perDifficulty in mQuestStars)
		{
			Dictionary<string, object> stars = new Dictionary<string, object>();
			foreach (KeyValuePair<string, int> quest in perDifficulty.Value)
			{
				stars[quest.Key] = quest.Value;
			}
			quests[perDifficulty.Key.ToString()] = stars;
		}

		Dictionary<string, object> leagues = new Dictionary<string, object>();
		foreach (KeyValuePair<int, List<string>> perDifficulty in mUnlockedLeagues)
		{
			leagues[perDifficulty.Key.ToString()] = new List<object>(perDifficulty.Value.ToArray());
		}

		Dictionary<string, object> newList = new Dictionary<string, object>();
		foreach (KeyValuePair<string, int> mark in mNewList)
		{
			newList[mark.Key] = mark.Value;
		}

		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict["Quests"] = quests;
		dict["Leagues"] = leagues;
		dict["NewList"] = newList;
		dict["LastActiveQuest"] = LastActiveQuest ?? string.Empty;
		dict["EarnedFactionXP"] = EarnedFactionXP;
		return dict;
	}

	private Dictionary<string, int> GetQuests(int difficulty)
	{
		Dictionary<string, int> quests;
		if (!mQuestStars.TryGetValue(difficulty, out quests))
		{
			quests = new Dictionary<string, int>();
			mQuestStars[difficulty] = quests;
		}
		return quests;
	}

	private List<string> GetLeagues(int difficulty)
	{
		List<string> leagues;
		if (!mUnlockedLeagues.TryGetValue(difficulty, out leagues))
		{
			leagues = new List<string>();
			mUnlockedLeagues[difficulty] = leagues;
		}
		return leagues;
	}

	private static string NewListKey(int difficulty, string group, string id, string key)
	{
		return difficulty + "/" + group + "/" + id + "/" + key;
	}

	private void RemoveMarks(string group, string id)
	{
		string part = "/" + group + "/" + id + "/";
		List<string> keys = new List<string>(mNewList.Keys);
		foreach (string key in keys)
		{
			if (key.Contains(part))
			{
				mNewList.Remove(key);
			}
		}
	}
}
