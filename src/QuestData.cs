using System;
using System.Collections.Generic;

/// <summary>
/// One quest: a node on a league's map to be fought, with its kind of match and its place on the
/// map. LevelNo gives the place as "branch-node", e.g. "1-4" is the fourth node of the main
/// branch.
/// </summary>
public class QuestData : ILoadableData
{
	private string m_LeagueID;

	public string ID { get; private set; }

	/// <summary>
	/// Localization key of the quest's name.
	/// </summary>
	public string LevelName { get; private set; }

	public string LevelNo { get; private set; }

	/// <summary>
	/// The league the quest belongs to, or null when the league table has no such row.
	/// </summary>
	public LeagueData League
	{
		get { return LeagueDataManager.Instance.GetData(m_LeagueID, true); }
	}

	public SpecialMatchType MatchType { get; private set; }

	/// <summary>
	/// The opponents the quest sets, in fighting order; empty when the opponents come from
	/// elsewhere.
	/// </summary>
	public List<QuestLoadoutData> SetLoadouts { get; private set; } = new List<QuestLoadoutData>();

	/// <summary>
	/// The extra rules of the match; null when it has none.
	/// </summary>
	public List<SpecialSubMatchType> ListSubMatchType { get; private set; }

	/// <summary>
	/// True for the last quest of its league.
	/// </summary>
	public bool IsBoss { get; private set; }

	/// <summary>
	/// The stable (group of wrestlers) the player's wrestlers must belong to; empty for any.
	/// </summary>
	public string StableGroupRequirement { get; private set; }

	/// <summary>
	/// Reads ID, LeagueID, LevelName, LevelNo, MatchType (a SpecialMatchType name, Single when
	/// empty), SetLoadouts (a list of loadout objects), SubMatchTypes (a comma-separated list of
	/// SpecialSubMatchType names), IsBoss and StableGroupRequirement. An unknown type name throws,
	/// stopping the table's load.
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		m_LeagueID = TFUtils.LoadString(dict, "LeagueID", string.Empty);
		LevelName = TFUtils.LoadString(dict, "LevelName", string.Empty);
		LevelNo = TFUtils.LoadString(dict, "LevelNo", string.Empty);
		IsBoss = TFUtils.LoadBool(dict, "IsBoss", false);
		StableGroupRequirement = TFUtils.LoadString(dict, "StableGroupRequirement", string.Empty);

		MatchType = SpecialMatchType.Single;
		string matchType = TFUtils.LoadString(dict, "MatchType", string.Empty);
		if (!string.IsNullOrEmpty(matchType))
		{
			MatchType = (SpecialMatchType)Enum.Parse(typeof(SpecialMatchType), matchType);
		}

		SetLoadouts = new List<QuestLoadoutData>();
		List<object> loadouts = TFUtils.LoadList<object>(dict, "SetLoadouts");
		if (loadouts != null)
		{
			foreach (object loadout in loadouts)
			{
				Dictionary<string, object> loadoutDict = loadout as Dictionary<string, object>;
				if (loadoutDict != null)
				{
					SetLoadouts.Add(new QuestLoadoutData(loadoutDict));
				}
			}
		}

		ListSubMatchType = null;
		string subMatchTypes = TFUtils.LoadString(dict, "SubMatchTypes", string.Empty);
		if (!string.IsNullOrEmpty(subMatchTypes))
		{
			ListSubMatchType = new List<SpecialSubMatchType>();
			foreach (string name in subMatchTypes.Split(','))
			{
				if (name.Trim().Length > 0)
				{
					ListSubMatchType.Add((SpecialSubMatchType)Enum.Parse(typeof(SpecialSubMatchType), name.Trim()));
				}
			}
		}
	}
}
