using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The quest table, Blueprints/db_Quest.json. A quest has one row per difficulty it is played on
/// (its Difficulty column), all under the same ID; GetData finds the first-difficulty row and
/// GetDataWithDifficulty the row of a given difficulty. As the table loads, each quest is added to
/// its league's quest lists.
/// </summary>
public class QuestDataManager : DataManager<QuestData>
{
	private static QuestDataManager _instance;

	// difficulty -> quest ID -> row.
	private Dictionary<int, Dictionary<string, QuestData>> m_ByDifficulty = new Dictionary<int, Dictionary<string, QuestData>>();

	public static QuestDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new QuestDataManager(Path.Combine("Blueprints", "db_Quest.json"));
			}
			return _instance;
		}
	}

	public QuestDataManager(string path)
	{
		FilePath = path;
		// The rows are added to their leagues as they load, so the league table comes first.
		AddDependency(LeagueDataManager.Instance);
	}

	/// <summary>
	/// The quest's row for the difficulty; a quest with no row of its own for that difficulty is
	/// played as on the first difficulty. Null when the quest is not in the table.
	/// </summary>
	public QuestData GetDataWithDifficulty(string id, int difficulty)
	{
		if (id == null)
		{
			return null;
		}
		Dictionary<string, QuestData> rows;
		QuestData quest;
		if (m_ByDifficulty.TryGetValue(difficulty, out rows) && rows.TryGetValue(id, out quest))
		{
			return quest;
		}
		return GetData(id, true);
	}

	public override void Unload()
	{
		foreach (LeagueData league in LeagueDataManager.Instance.GetDatabase())
		{
			league.ClearQuests();
		}
		m_ByDifficulty.Clear();
		base.Unload();
	}

	/// <summary>
	/// Keeps every row in file order and by difficulty; by plain ID it keeps the first-difficulty
	/// row (or the first row of a quest that has none on the first difficulty).
	/// </summary>
	protected override void ParseRows(List<object> jlist)
	{
		foreach (object row in jlist)
		{
			Dictionary<string, object> dict = row as Dictionary<string, object>;
			if (dict == null)
			{
				continue;
			}

			QuestData quest = new QuestData();
			quest.Populate(dict);
			DatabaseArray.Add(quest);
			if (string.IsNullOrEmpty(quest.ID))
			{
				continue;
			}

			Dictionary<string, QuestData> rows;
			if (!m_ByDifficulty.TryGetValue(quest.Difficulty, out rows))
			{
				rows = new Dictionary<string, QuestData>();
				m_ByDifficulty[quest.Difficulty] = rows;
			}
			if (rows.ContainsKey(quest.ID))
			{
				Debug.LogWarning("QuestDataManager: quest '" + quest.ID + "' appears twice on difficulty " + quest.Difficulty + "; the first is kept");
				continue;
			}
			rows.Add(quest.ID, quest);

			QuestData kept;
			if (!Database.TryGetValue(quest.ID, out kept) || (kept.Difficulty != 0 && quest.Difficulty == 0))
			{
				Database[quest.ID] = quest;
			}
		}
	}

	/// <summary>
	/// Adds each quest to its league's lists, in file order.
	/// </summary>
	protected override void PostLoad()
	{
		foreach (QuestData quest in DatabaseArray)
		{
			Dictionary<string, QuestData> rows;
			QuestData row;
			if (!string.IsNullOrEmpty(quest.ID) && m_ByDifficulty.TryGetValue(quest.Difficulty, out rows)
				&& rows.TryGetValue(quest.ID, out row) && row == quest && quest.League != null)
			{
				quest.League.AddQuest(quest.Difficulty, quest);
			}
		}
	}
}
