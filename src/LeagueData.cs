using System;
using System.Collections.Generic;

/// <summary>
/// One league (a chapter of quests on the map). Leagues are grouped into books by BookID, in
/// table order; QuestLine tells which quest line the league belongs to.
/// </summary>
public class LeagueData : ILoadableData
{
	public string ID { get; private set; }

	/// <summary>
	/// Localization key of the league's name.
	/// </summary>
	public string Name { get; private set; }

	/// <summary>
	/// The book the league is a chapter of; empty for a league outside any book.
	/// </summary>
	public string BookID { get; private set; }

	public QuestLineEnum QuestLine { get; private set; }

	/// <summary>
	/// True for an event league that is only open for a limited time.
	/// </summary>
	public bool LimitedTimeLeague { get; private set; }

	/// <summary>
	/// The map rewards of this league, added by MapRewardData as the map reward table loads.
	/// </summary>
	public List<MapRewardData> MapRewards { get; private set; } = new List<MapRewardData>();

	/// <summary>
	/// Reads ID, Name, BookID, QuestLine (a QuestLineEnum name, Main when empty) and
	/// LimitedTimeLeague. An unknown quest line throws, stopping the table's load.
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		Name = TFUtils.LoadString(dict, "Name", string.Empty);
		BookID = TFUtils.LoadString(dict, "BookID", string.Empty);
		LimitedTimeLeague = TFUtils.LoadBool(dict, "LimitedTimeLeague", false);

		QuestLine = QuestLineEnum.Main;
		string questLine = TFUtils.LoadString(dict, "QuestLine", string.Empty);
		if (!string.IsNullOrEmpty(questLine))
		{
			QuestLine = (QuestLineEnum)Enum.Parse(typeof(QuestLineEnum), questLine);
		}
	}
}
