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
	private LeagueData m_League;
	private int m_RecommendedTalent;

	public string ID { get; private set; }

	/// <summary>
	/// Localization key of the quest's name.
	/// </summary>
	public string LevelName { get; private set; }

	public string LevelNo { get; private set; }

	/// <summary>
	/// The difficulty (0 normal, 1 hard, 2 hell) this row of the quest is for.
	/// </summary>
	public int Difficulty { get; private set; }

	/// <summary>
	/// The league the quest belongs to: the one set last (a daily league takes the quests it
	/// draws), else the table's LeagueID row; null when the league table has no such row.
	/// </summary>
	public LeagueData League
	{
		get { return m_League ?? LeagueDataManager.Instance.GetData(m_LeagueID, true); }
		set { m_League = value; }
	}

	/// <summary>
	/// The league clearing this quest unlocks; empty for none.
	/// </summary>
	public string UnlockLeagueID { get; private set; }

	/// <summary>
	/// XP the quest gives for a win.
	/// </summary>
	public int XPReward { get; private set; }

	/// <summary>
	/// The reward the quest always gives on its first clear ("id" or "id:amount"); null for none.
	/// </summary>
	public string GuaranteedDrop { get; private set; }

	/// <summary>
	/// What each of the player's slots requires, in slot order: a stable, era or wrestler ID, or
	/// empty for no requirement; null when the quest requires nothing.
	/// </summary>
	public string[] QuestRequirements { get; private set; }

	/// <summary>
	/// True when pinning is made easier in this quest (the pin gems drawn favour the player).
	/// </summary>
	public bool EasyPin { get; private set; }

	public SpecialMatchType MatchType { get; private set; }

	/// <summary>
	/// The opponents the quest sets, in fighting order; empty when the opponents come from
	/// elsewhere.
	/// </summary>
	public List<QuestLoadoutData> SetLoadouts { get; private set; } = new List<QuestLoadoutData>();

	/// <summary>
	/// The first (main) opponent the quest sets, or null when it sets none.
	/// </summary>
	public QuestLoadoutData SetLoadout
	{
		get { return SetLoadouts.Count > 0 ? SetLoadouts[0] : null; }
	}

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

	// True when an opponent of the quest plays with the weakest AI.
	private bool m_DumbAI;

	/// <summary>
	/// Reads ID, LeagueID, Difficulty (0 when empty), LevelName, LevelNo, MatchType (a
	/// SpecialMatchType name, Single when empty), SetLoadouts (a list of loadout objects),
	/// SubMatchTypes (a comma-separated list of SpecialSubMatchType names), IsBoss,
	/// StableGroupRequirement, UnlockLeagueID, XPReward, GuaranteedDrop, QuestRequirements (a
	/// comma-separated list, one entry per slot), RecommendedTalent, EasyPin and DumbAI. An unknown
	/// type name throws, stopping the table's load.
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		m_LeagueID = TFUtils.LoadString(dict, "LeagueID", string.Empty);
		m_League = null;
		Difficulty = TFUtils.LoadInt(dict, "Difficulty", 0);
		LevelName = TFUtils.LoadString(dict, "LevelName", string.Empty);
		LevelNo = TFUtils.LoadString(dict, "LevelNo", string.Empty);
		IsBoss = TFUtils.LoadBool(dict, "IsBoss", false);
		StableGroupRequirement = TFUtils.LoadString(dict, "StableGroupRequirement", string.Empty);
		UnlockLeagueID = TFUtils.LoadString(dict, "UnlockLeagueID", string.Empty);
		XPReward = TFUtils.LoadInt(dict, "XPReward", 0);
		GuaranteedDrop = TFUtils.TryLoadString(dict, "GuaranteedDrop");
		if (GuaranteedDrop != null && GuaranteedDrop.Length == 0)
		{
			GuaranteedDrop = null;
		}
		m_RecommendedTalent = TFUtils.LoadInt(dict, "RecommendedTalent", 0);
		EasyPin = TFUtils.LoadBool(dict, "EasyPin", false);
		m_DumbAI = TFUtils.LoadBool(dict, "DumbAI", false);

		QuestRequirements = null;
		string requirements = TFUtils.LoadString(dict, "QuestRequirements", string.Empty);
		if (requirements.Trim().Length > 0)
		{
			QuestRequirements = requirements.Split(',');
			for (int i = 0; i < QuestRequirements.Length; i++)
			{
				QuestRequirements[i] = QuestRequirements[i].Trim();
			}
		}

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

	/// <summary>
	/// How many opponents the player meets: a gauntlet's set loadouts one after another (at least
	/// one), otherwise the match type's count.
	/// </summary>
	public int GetOpponentWrestlerCount()
	{
		if (MatchType == SpecialMatchType.Gauntlet)
		{
			return Math.Max(1, SetLoadouts.Count);
		}
		return MatchType.GetOpponentCount();
	}

	/// <summary>
	/// The team talent recommended for the quest: the table's value, or, when the table gives none
	/// or fromOpponents is set, the talent of the opponents it sets added up.
	/// </summary>
	public int GetRecommendedTalentScore(bool fromOpponents = false)
	{
		if (m_RecommendedTalent > 0 && !fromOpponents)
		{
			return m_RecommendedTalent;
		}
		int talent = 0;
		foreach (QuestLoadoutData loadout in SetLoadouts)
		{
			if (loadout != null)
			{
				talent += new WrestlerItem(loadout).Talent;
			}
		}
		return talent > 0 ? talent : m_RecommendedTalent;
	}

	/// <summary>
	/// True when an opponent of the quest plays with the weakest AI (the table's DumbAI).
	/// </summary>
	public bool ContainsDumbAI()
	{
		return m_DumbAI;
	}
}
