using System.Collections.Generic;
using System.IO;

/// <summary>
/// The feud scoring table, Blueprints/db_FactionWarsScoring.json: several rows per scoring ID, one
/// per rule. A row whose ScoringID is "^" belongs to the row before it, as in the feud leaderboard
/// table.
/// </summary>
public class FactionFeudScoringDataManager : DataManager<FactionFeudScoringData>
{
	private static FactionFeudScoringDataManager _instance;

	private Dictionary<string, List<FactionFeudScoringData>> m_Groups = new Dictionary<string, List<FactionFeudScoringData>>();

	public static FactionFeudScoringDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new FactionFeudScoringDataManager(Path.Combine("Blueprints", "db_FactionWarsScoring.json"));
			}
			return _instance;
		}
	}

	public FactionFeudScoringDataManager(string path)
	{
		FilePath = path;
	}

	/// <summary>
	/// The rules of this scoring ID in file order; empty for an unknown ID.
	/// </summary>
	public List<FactionFeudScoringData> getDataForScoringId(string scoringId)
	{
		List<FactionFeudScoringData> rows;
		if (scoringId != null && m_Groups.TryGetValue(scoringId, out rows))
		{
			return new List<FactionFeudScoringData>(rows);
		}
		return new List<FactionFeudScoringData>();
	}

	public override void Unload()
	{
		base.Unload();
		m_Groups.Clear();
	}

	protected override void ParseRows(List<object> jlist)
	{
		string lastId = null;
		foreach (object row in jlist)
		{
			Dictionary<string, object> dict = row as Dictionary<string, object>;
			if (dict == null)
			{
				continue;
			}
			FactionFeudScoringData data = new FactionFeudScoringData();
			data.Populate(dict);
			if (data.ID == "^")
			{
				if (lastId == null)
				{
					continue;
				}
				data.SetID(lastId);
			}
			if (string.IsNullOrEmpty(data.ID))
			{
				continue;
			}
			lastId = data.ID;

			List<FactionFeudScoringData> group;
			if (!m_Groups.TryGetValue(data.ID, out group))
			{
				group = new List<FactionFeudScoringData>();
				m_Groups.Add(data.ID, group);
				Database.Add(data.ID, data);
			}
			group.Add(data);
			DatabaseArray.Add(data);
		}
	}
}
