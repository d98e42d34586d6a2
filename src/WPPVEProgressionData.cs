using System;
using System.Collections.Generic;

/// <summary>
/// The player's progress through the story (PVE) quests, per game difficulty: the stars won on
/// each unlocked quest, the unlocked leagues, the "new" and "clear first time" marks the maps
/// show, and the run of the daily event being played. The server sends it at login
/// (GET_PVE_PROGRESS) and the save keeps it too; both use the form DeserializePVEProgress reads.
/// </summary>
public class WPPVEProgressionData : UserProgressionData
{
	private const string QUEST_GROUP = "Quest";
	private const string REWARD_GROUP = "Reward";
	private const string UNLOCK_LEAGUE = "unlock_league";
	private const string UNLOCK_BOOK = "unlock_book";

	// difficulty -> quest ID -> stars; 0 means unlocked but not yet cleared.
	private Dictionary<int, Dictionary<string, int>> mQuestStars = new Dictionary<int, Dictionary<string, int>>();

	// difficulty -> unlocked league IDs.
	private Dictionary<int, List<string>> mUnlockedLeagues = new Dictionary<int, List<string>>();

	// "difficulty/group/id/key" -> value, e.g. "0/Quest/Q_001/new" -> 1.
	private Dictionary<string, int> mNewList = new Dictionary<string, int>();

	// What the last recorded result (or the server's last update) unlocked: "unlock_league" and
	// "unlock_book" -> the ID unlocked.
	private Dictionary<string, string> mUnlockFeatures = new Dictionary<string, string>();

	// The daily event run the saved progress belongs to: its league and the server time (seconds
	// since 1970) the run opened.
	private string mDailyEventLeagueID = string.Empty;
	private long mDailyEventStart;

	/// <summary>
	/// Faction XP earned by the last PVP match, shown on its results.
	/// </summary>
	public int EarnedFactionXP;

	/// <summary>
	/// ID of the quest won in the player's last PVE battle (fight cards aside); empty before one.
	/// </summary>
	public string WonQuestInLastPVEBattle = string.Empty;

	/// <summary>
	/// The leagues unlocked on the first difficulty. This is the kept list itself, so adding to it
	/// unlocks a league.
	/// </summary>
	public List<string> UnlockedLeagueList
	{
		get { return GetLeagues(0); }
	}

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

	/// <summary>
	/// Records a match result on the quest. A win (stars above 0) on a quest that unlocks a league
	/// unlocks it on this difficulty; what it unlocks is what GetUnlockFeature then tells.
	/// </summary>
	public void AddQuestToCompList(int difficulty, QuestData quest, int stars)
	{
		AddQuestToCompList(difficulty, quest.ID, stars);
		if (stars <= 0)
		{
			return;
		}

		mUnlockFeatures.Clear();
		if (string.IsNullOrEmpty(quest.UnlockLeagueID) || GetLeagues(difficulty).Contains(quest.UnlockLeagueID))
		{
			return;
		}
		LeagueData league = LeagueDataManager.Instance.GetData(quest.UnlockLeagueID, true);
		if (league != null && !string.IsNullOrEmpty(league.BookID) && !IsBookStarted(difficulty, league.BookID))
		{
			mUnlockFeatures[UNLOCK_BOOK] = league.BookID;
		}
		AddUnlockedLeague(difficulty, quest.UnlockLeagueID);
		mUnlockFeatures[UNLOCK_LEAGUE] = quest.UnlockLeagueID;
	}

	/// <summary>
	/// What the last recorded win (or the server's last update) unlocked: the league ID for
	/// "unlock_league", the book ID for "unlock_book"; empty when it unlocked none.
	/// </summary>
	public string GetUnlockFeature(string key)
	{
		string id;
		return key != null && mUnlockFeatures.TryGetValue(key, out id) ? id : string.Empty;
	}

	/// <summary>
	/// True when the quest is unlocked on the difficulty: it has a result or was opened, or it is
	/// the first quest of a league unlocked on it (the quest's own league when league is null).
	/// </summary>
	public bool IsQuestUnlocked(int difficulty, QuestData quest, LeagueData league)
	{
		if (quest == null)
		{
			return false;
		}
		Dictionary<string, int> quests;
		if (mQuestStars.TryGetValue(difficulty, out quests) && quests.ContainsKey(quest.ID))
		{
			return true;
		}
		if (league == null)
		{
			league = quest.League;
		}
		if (league == null || !GetLeagues(difficulty).Contains(league.ID))
		{
			return false;
		}
		List<QuestData> leagueQuests = QuestsOf(league, difficulty);
		return leagueQuests.Count > 0 && leagueQuests[0].ID == quest.ID;
	}

	/// <summary>
	/// True when the league is unlocked on the difficulty: it is in that difficulty's list, or one
	/// of its quests there has been opened.
	/// </summary>
	public bool IsLeagueUnlocked(int difficulty, LeagueData league)
	{
		if (league == null)
		{
			return false;
		}
		if (GetLeagues(difficulty).Contains(league.ID))
		{
			return true;
		}
		Dictionary<string, int> quests;
		if (!mQuestStars.TryGetValue(difficulty, out quests))
		{
			return false;
		}
		foreach (QuestData quest in QuestsOf(league, difficulty))
		{
			if (quests.ContainsKey(quest.ID))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// How many of the league's quests on the difficulty are open but not yet won.
	/// </summary>
	public int CountNeverPlayedQuestInLeague(int difficulty, LeagueData league)
	{
		int count = 0;
		Dictionary<string, int> quests;
		if (league == null || !mQuestStars.TryGetValue(difficulty, out quests))
		{
			return 0;
		}
		foreach (QuestData quest in QuestsOf(league, difficulty))
		{
			int stars;
			if (quests.TryGetValue(quest.ID, out stars) && stars == 0)
			{
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// The furthest quest the player has opened on the difficulty, in quest table order; null
	/// before any.
	/// </summary>
	public QuestData FindLastQuest(int difficulty)
	{
		Dictionary<string, int> quests;
		if (!mQuestStars.TryGetValue(difficulty, out quests) || quests.Count == 0)
		{
			return null;
		}
		QuestData last = null;
		QuestDataManager table = QuestDataManager.Instance;
		for (int i = 0; i < table.GetDataCount(); i++)
		{
			QuestData quest = table.GetData(i);
			if (quest != null && quests.ContainsKey(quest.ID)
				&& table.GetDataWithDifficulty(quest.ID, difficulty) == quest)
			{
				last = quest;
			}
		}
		return last;
	}

	/// <summary>
	/// True when every quest of the league (on the first difficulty) has been won.
	/// </summary>
	public bool IsLeagueQuestsComplete(LeagueData league)
	{
		return league != null && league.Quests.Count > 0 && CountWon(league.Quests) == league.Quests.Count;
	}

	/// <summary>
	/// The share (0 to 1) of the league's quests (on the first difficulty) that have been won.
	/// </summary>
	public float LeagueQuestCompRate(LeagueData league)
	{
		if (league == null || league.Quests.Count == 0)
		{
			return 0f;
		}
		return (float)CountWon(league.Quests) / league.Quests.Count;
	}

	/// <summary>
	/// The share (0 to 1) of the league's map rewards collected; the server marks a collected
	/// reward with the key "collected" in the reward group of the marks.
	/// </summary>
	public float LeagueRewardCompRate(LeagueData league)
	{
		if (league == null || league.MapRewards.Count == 0)
		{
			return 0f;
		}
		int collected = 0;
		foreach (MapRewardData reward in league.MapRewards)
		{
			if (IsKeyExistInNewList(0, REWARD_GROUP, reward.ID, "collected"))
			{
				collected++;
			}
		}
		return (float)collected / league.MapRewards.Count;
	}

	/// <summary>
	/// Sets a mark on a league or book: group is its quest line's name, id the league's (or the
	/// book's) ID, key the mark, e.g. "new".
	/// </summary>
	public void AddLeagueToNewListWithKey(int difficulty, string group, string id, string key, int value)
	{
		mNewList[NewListKey(difficulty, group, id, key)] = value;
	}

	/// <summary>
	/// True when the mark is set (to a value above 0).
	/// </summary>
	public bool IsKeyExistInNewList(int difficulty, string group, string id, string key)
	{
		int value;
		return mNewList.TryGetValue(NewListKey(difficulty, group, id, key), out value) && value > 0;
	}

	/// <summary>
	/// True when the saved daily progress is not from the league's current run (or there is none),
	/// so a new run has to be started.
	/// </summary>
	public bool IsSavedDailyPvEEventProgressAged(LeagueData league)
	{
		if (league == null)
		{
			return false;
		}
		return mDailyEventLeagueID != league.ID || mDailyEventStart != league.GetCurrentRunStart();
	}

	/// <summary>
	/// Starts the league's current daily run: the progress and marks on its quests are dropped
	/// and its first quest is opened.
	/// </summary>
	public void StartNewDailyPvEEvent(string leagueID)
	{
		LeagueData league = LeagueDataManager.Instance.GetData(leagueID, true);
		mDailyEventLeagueID = leagueID ?? string.Empty;
		mDailyEventStart = league != null ? league.GetCurrentRunStart() : 0;
		if (league == null)
		{
			return;
		}

		List<string> questIDs = new List<string>(league.DailyQuestIDs);
		foreach (QuestData quest in league.Quests)
		{
			questIDs.Add(quest.ID);
		}
		foreach (Dictionary<string, int> quests in mQuestStars.Values)
		{
			foreach (string questID in questIDs)
			{
				quests.Remove(questID);
			}
		}
		foreach (string questID in questIDs)
		{
			RemoveMarks(QUEST_GROUP, questID);
		}
		if (questIDs.Count > 0)
		{
			AddQuestToCompList(0, questIDs[0]);
		}
	}

	/// <summary>
	/// True when the daily run being played is over: every quest of its league has been won.
	/// </summary>
	public bool IsDailyPvEEventComplete()
	{
		LeagueData league = LeagueDataManager.Instance.GetData(mDailyEventLeagueID, true);
		return IsLeagueQuestsComplete(league);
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
	/// [leagueID]}, "NewList" {"difficulty/group/id/key": value}, "LastActiveQuest",
	/// "WonQuestInLastPVEBattle", "DailyEvent" {"LeagueID", "Start"}, "EarnedFactionXP" and
	/// "UnlockFeatures" {"unlock_league"/"unlock_book": ID}, all optional. Stars keep the higher
	/// value and lists are joined, so progress kept only in the save is not lost to an older
	/// server copy; unlock features sent replace the ones kept.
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

		string wonQuest = TFUtils.LoadString(dict, "WonQuestInLastPVEBattle", string.Empty);
		if (!string.IsNullOrEmpty(wonQuest))
		{
			WonQuestInLastPVEBattle = wonQuest;
		}

		Dictionary<string, object> dailyEvent = TFUtils.TryLoadDict(dict, "DailyEvent");
		if (dailyEvent != null)
		{
			mDailyEventLeagueID = TFUtils.LoadString(dailyEvent, "LeagueID", string.Empty);
			mDailyEventStart = TFUtils.LoadLong(dailyEvent, "Start", 0L);
		}

		Dictionary<string, object> unlockFeatures = TFUtils.TryLoadDict(dict, "UnlockFeatures");
		if (unlockFeatures != null)
		{
			mUnlockFeatures.Clear();
			foreach (KeyValuePair<string, object> feature in unlockFeatures)
			{
				if (feature.Value != null)
				{
					mUnlockFeatures[feature.Key] = Convert.ToString(feature.Value);
				}
			}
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
		dict["WonQuestInLastPVEBattle"] = WonQuestInLastPVEBattle ?? string.Empty;

		Dictionary<string, object> dailyEvent = new Dictionary<string, object>();
		dailyEvent["LeagueID"] = mDailyEventLeagueID;
		dailyEvent["Start"] = mDailyEventStart;
		dict["DailyEvent"] = dailyEvent;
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

	/// <summary>
	/// The league's quests on the difficulty (its first-difficulty quests when it lists none).
	/// </summary>
	private static List<QuestData> QuestsOf(LeagueData league, int difficulty)
	{
		if (difficulty >= 0 && difficulty < league.QuestsWithDifficulty.Length && league.QuestsWithDifficulty[difficulty].Count > 0)
		{
			return league.QuestsWithDifficulty[difficulty];
		}
		return league.Quests;
	}

	/// <summary>
	/// How many of the quests have been won on the first difficulty.
	/// </summary>
	private int CountWon(List<QuestData> quests)
	{
		Dictionary<string, int> stars;
		if (!mQuestStars.TryGetValue(0, out stars))
		{
			return 0;
		}
		int won = 0;
		foreach (QuestData quest in quests)
		{
			int count;
			if (stars.TryGetValue(quest.ID, out count) && count > 0)
			{
				won++;
			}
		}
		return won;
	}

	/// <summary>
	/// True when some league of the book is unlocked on the difficulty.
	/// </summary>
	private bool IsBookStarted(int difficulty, string bookID)
	{
		foreach (string leagueID in GetLeagues(difficulty))
		{
			LeagueData league = LeagueDataManager.Instance.GetData(leagueID, true);
			if (league != null && league.BookID == bookID)
			{
				return true;
			}
		}
		return false;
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
