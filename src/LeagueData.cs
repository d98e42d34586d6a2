using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One league (a chapter of quests on the map). Leagues are grouped into books by BookID, in
/// table order; QuestLine tells which quest line the league belongs to. A limited-time league is
/// open between its start and end times (a daily league opens again each day at the same time),
/// and shows a preview from its preview time until it opens.
/// </summary>
public class LeagueData : ILoadableData
{
	private const int DEFAULT_DIFFICULTY_COUNT = 3;
	private const long SECONDS_PER_DAY = 24L * 60L * 60L;

	// Server times in seconds since 1970; 0 when not set.
	private long mPreviewTime;
	private long mStartTime;
	private long mEndTime;

	// difficulty -> the league's map layout for that difficulty.
	private Dictionary<int, MapNodeTemplateData> mMapTemplates = new Dictionary<int, MapNodeTemplateData>();

	public string ID { get; private set; }

	/// <summary>
	/// Localization key of the league's name.
	/// </summary>
	public string Name { get; private set; }

	/// <summary>
	/// The book the league is a chapter of; empty for a league outside any book.
	/// </summary>
	public string BookID { get; private set; }

	/// <summary>
	/// Localization key of the book's name, and the colour its title is shown in.
	/// </summary>
	public string BookName { get; private set; }
	public Color BookTitleColor { get; private set; }

	/// <summary>
	/// Reward IDs the book's tile features; null when it features none.
	/// </summary>
	public string[] BookFeatureItemIDs { get; private set; }

	public QuestLineEnum QuestLine { get; private set; }

	/// <summary>
	/// True for an event league that is only open for a limited time.
	/// </summary>
	public bool LimitedTimeLeague { get; private set; }

	/// <summary>
	/// True for a limited-time league that opens again every day, with quests drawn from
	/// DailyQuestIDs.
	/// </summary>
	public bool DailyLeague { get; private set; }

	/// <summary>
	/// The quests a daily league offers; empty for other leagues.
	/// </summary>
	public string[] DailyQuestIDs { get; private set; }

	/// <summary>
	/// True for a league played as a fight card.
	/// </summary>
	public bool IsFightCard { get; private set; }

	/// <summary>
	/// Resource paths of the league tile's left and right backgrounds, the league's map prefab and
	/// its logo; empty when not set.
	/// </summary>
	public string BackgroundTextureL { get; private set; }
	public string BackgroundTextureR { get; private set; }
	public string MapPrefab { get; private set; }
	public string LogoArt { get; private set; }

	/// <summary>
	/// The league's quests on the first difficulty, in table order (filled as the quest table
	/// loads; a daily league's are added when its tile is shown).
	/// </summary>
	public List<QuestData> Quests { get; private set; } = new List<QuestData>();

	/// <summary>
	/// The league's quests per difficulty (index = difficulty), in table order; an entry is empty
	/// for a difficulty the league has no quests on.
	/// </summary>
	public List<QuestData>[] QuestsWithDifficulty { get; private set; } = NewQuestLists(DEFAULT_DIFFICULTY_COUNT);

	/// <summary>
	/// The map rewards of this league, added by MapRewardData as the map reward table loads.
	/// </summary>
	public List<MapRewardData> MapRewards { get; private set; } = new List<MapRewardData>();

	/// <summary>
	/// The league's map layout on the first difficulty; null until the map template table has
	/// given one.
	/// </summary>
	public MapNodeTemplateData MapTemplateData
	{
		get { return GetMapTemplate(0); }
	}

	/// <summary>
	/// True while the league can be played: always for a league without a time limit, otherwise
	/// between its (daily) start and end.
	/// </summary>
	public bool Active
	{
		get
		{
			if (!LimitedTimeLeague)
			{
				return true;
			}
			long now = Now();
			long start = CurrentRunStart(now);
			return start > 0 && now >= start && now < start + RunLength();
		}
	}

	/// <summary>
	/// True while a limited-time league shows its preview: from its preview time until it opens.
	/// </summary>
	public bool PreviewActive
	{
		get
		{
			if (!LimitedTimeLeague || mPreviewTime <= 0 || Active)
			{
				return false;
			}
			long now = Now();
			long start = NextStart(now);
			return start > 0 && now < start && now >= start - (mStartTime - mPreviewTime);
		}
	}

	/// <summary>
	/// Reads ID, Name, BookID, BookName, BookTitleColor (an HTML colour), BookFeatureItemIDs and
	/// DailyQuestIDs (comma-separated), QuestLine (a QuestLineEnum name, Main when empty),
	/// LimitedTimeLeague, DailyLeague, IsFightCard, PreviewTime, StartTime and EndTime (server
	/// times in seconds since 1970), BackgroundTextureL, BackgroundTextureR, MapPrefab and LogoArt.
	/// An unknown quest line throws, stopping the table's load.
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		Name = TFUtils.LoadString(dict, "Name", string.Empty);
		BookID = TFUtils.LoadString(dict, "BookID", string.Empty);
		BookName = TFUtils.LoadString(dict, "BookName", string.Empty);
		BookTitleColor = UnityUtils.LoadHtmlColor(dict, "BookTitleColor", Color.white);
		LimitedTimeLeague = TFUtils.LoadBool(dict, "LimitedTimeLeague", false);
		DailyLeague = TFUtils.LoadBool(dict, "DailyLeague", false);
		IsFightCard = TFUtils.LoadBool(dict, "IsFightCard", false);
		mPreviewTime = TFUtils.LoadLong(dict, "PreviewTime", 0L);
		mStartTime = TFUtils.LoadLong(dict, "StartTime", 0L);
		mEndTime = TFUtils.LoadLong(dict, "EndTime", 0L);
		BackgroundTextureL = TFUtils.LoadString(dict, "BackgroundTextureL", string.Empty);
		BackgroundTextureR = TFUtils.LoadString(dict, "BackgroundTextureR", string.Empty);
		MapPrefab = TFUtils.LoadString(dict, "MapPrefab", string.Empty);
		LogoArt = TFUtils.LoadString(dict, "LogoArt", string.Empty);

		string[] featured = SplitList(TFUtils.LoadString(dict, "BookFeatureItemIDs", string.Empty));
		BookFeatureItemIDs = featured.Length > 0 ? featured : null;
		DailyQuestIDs = SplitList(TFUtils.LoadString(dict, "DailyQuestIDs", string.Empty));

		QuestLine = QuestLineEnum.Main;
		string questLine = TFUtils.LoadString(dict, "QuestLine", string.Empty);
		if (!string.IsNullOrEmpty(questLine))
		{
			QuestLine = (QuestLineEnum)Enum.Parse(typeof(QuestLineEnum), questLine);
		}
	}

	/// <summary>
	/// For a limited-time league: whole seconds until it ends while it is open, otherwise until it
	/// next opens; 0 when it will not open again or has no time limit.
	/// </summary>
	public uint CheckLeagueAvailability()
	{
		if (!LimitedTimeLeague)
		{
			return 0;
		}
		if (Active)
		{
			long now = Now();
			return ToSeconds(CurrentRunStart(now) + RunLength() - now);
		}
		return GetTimeUntilStart();
	}

	/// <summary>
	/// Whole seconds until the league next opens; 0 when it is open or will not open again.
	/// </summary>
	public uint GetTimeUntilStart()
	{
		if (!LimitedTimeLeague || Active)
		{
			return 0;
		}
		long now = Now();
		long start = NextStart(now);
		return start > now ? ToSeconds(start - now) : 0;
	}

	/// <summary>
	/// The server time (seconds since 1970) the current or last run of a daily league opened, the
	/// start time for other leagues; the daily progress is tied to it.
	/// </summary>
	internal long GetCurrentRunStart()
	{
		return CurrentRunStart(Now());
	}

	/// <summary>
	/// The league's map layout for the difficulty, or null when it has none.
	/// </summary>
	internal MapNodeTemplateData GetMapTemplate(int difficulty)
	{
		MapNodeTemplateData template;
		return mMapTemplates.TryGetValue(difficulty, out template) ? template : null;
	}

	/// <summary>
	/// Takes the map layout of a difficulty, as the map template table loads.
	/// </summary>
	internal void SetMapTemplate(int difficulty, MapNodeTemplateData template)
	{
		mMapTemplates[difficulty] = template;
	}

	/// <summary>
	/// Adds a quest of this league to its difficulty's list (and to Quests on the first
	/// difficulty), as the quest table loads.
	/// </summary>
	internal void AddQuest(int difficulty, QuestData quest)
	{
		if (difficulty < 0 || quest == null)
		{
			return;
		}
		if (difficulty >= QuestsWithDifficulty.Length)
		{
			List<QuestData>[] lists = NewQuestLists(difficulty + 1);
			Array.Copy(QuestsWithDifficulty, lists, QuestsWithDifficulty.Length);
			QuestsWithDifficulty = lists;
		}
		if (!QuestsWithDifficulty[difficulty].Contains(quest))
		{
			QuestsWithDifficulty[difficulty].Add(quest);
		}
		if (difficulty == 0 && !Quests.Contains(quest))
		{
			Quests.Add(quest);
		}
	}

	/// <summary>
	/// Drops the quests, as the quest table is unloaded.
	/// </summary>
	internal void ClearQuests()
	{
		Quests.Clear();
		QuestsWithDifficulty = NewQuestLists(DEFAULT_DIFFICULTY_COUNT);
	}

	private long RunLength()
	{
		if (mEndTime <= 0)
		{
			return long.MaxValue / 4;
		}
		return Math.Max(0L, mEndTime - mStartTime);
	}

	private long CurrentRunStart(long now)
	{
		if (mStartTime <= 0)
		{
			return mEndTime > 0 ? 1 : 0;
		}
		if (!DailyLeague || now < mStartTime)
		{
			return mStartTime;
		}
		return mStartTime + (now - mStartTime) / SECONDS_PER_DAY * SECONDS_PER_DAY;
	}

	private long NextStart(long now)
	{
		long start = CurrentRunStart(now);
		if (start > now)
		{
			return start;
		}
		if (DailyLeague && start > 0)
		{
			return start + SECONDS_PER_DAY;
		}
		return 0;
	}

	private static long Now()
	{
		return TFUtils.EpochTimeMillis() / 1000L;
	}

	private static uint ToSeconds(long seconds)
	{
		if (seconds <= 0)
		{
			return 0;
		}
		return seconds > uint.MaxValue ? uint.MaxValue : (uint)seconds;
	}

	private static List<QuestData>[] NewQuestLists(int count)
	{
		List<QuestData>[] lists = new List<QuestData>[count];
		for (int i = 0; i < count; i++)
		{
			lists[i] = new List<QuestData>();
		}
		return lists;
	}

	private static string[] SplitList(string text)
	{
		List<string> items = new List<string>();
		foreach (string item in text.Split(','))
		{
			if (item.Trim().Length > 0)
			{
				items.Add(item.Trim());
			}
		}
		return items.ToArray();
	}
}
