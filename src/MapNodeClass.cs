using System;
using System.Collections.Generic;

/// <summary>
/// One node of a league's map layout: a quest node (with the quest assigned to it) or a path point
/// the lines between quests pass through, its cell on the map grid, the path it lies on and the
/// nodes it leads to. The map sets ProgressionStatus from the player's progress.
/// </summary>
public class MapNodeClass
{
	/// <summary>
	/// A node holds a quest (NODE; the cylinder map calls it Generator, since it makes the quest's
	/// portrait and star) or is a point the path lines pass through.
	/// </summary>
	public enum MapNodeType
	{
		NODE,
		Generator = NODE,
		PATH
	}

	/// <summary>
	/// The path a node lies on: the primary (adventure) path through the league first, then the
	/// side paths. A lower value is the more important path.
	/// </summary>
	public enum MapPathType
	{
		Primary,
		ADVENTURE = Primary,
		Secondary,
		Tertiary
	}

	private readonly int mDifficulty;

	/// <summary>
	/// The node's ID in the layout, e.g. "Q1".
	/// </summary>
	public string NodeIndex { get; private set; }

	/// <summary>
	/// The ID of the quest assigned to the node; empty for a path point.
	/// </summary>
	public string qid { get; internal set; }

	public MapNodeType NodeType { get; private set; }

	public MapPathType PathType { get; private set; }

	/// <summary>
	/// True for the league's last (boss) node.
	/// </summary>
	public bool IsBoss { get; private set; }

	/// <summary>
	/// The node's column and row on the map grid.
	/// </summary>
	public int Col { get; private set; }
	public int Row { get; private set; }

	/// <summary>
	/// The IDs of the (up to two) nodes this one leads to; empty when there is none.
	/// </summary>
	public string NextNode1 { get; private set; }
	public string NextNode2 { get; private set; }

	/// <summary>
	/// The IDs of the quest nodes reached through NextNode1 and NextNode2, passing over path
	/// points; empty when a path reaches none.
	/// </summary>
	public string NextQuestNode1 { get; internal set; }
	public string NextQuestNode2 { get; internal set; }

	/// <summary>
	/// Where the player stands on this node; set by the map from the player's progress.
	/// </summary>
	public MapProgression ProgressionStatus { get; set; }

	/// <summary>
	/// The quest assigned to the node, on the layout's difficulty; null for a path point or an
	/// unknown quest.
	/// </summary>
	public QuestData Quest
	{
		get
		{
			if (string.IsNullOrEmpty(qid))
			{
				return null;
			}
			return QuestDataManager.Instance.GetDataWithDifficulty(qid, mDifficulty);
		}
	}

	/// <summary>
	/// Reads a node object of a map layout: "nid", "t" (a MapNodeType name, NODE when missing),
	/// "p" (a MapPathType name, Primary when missing), "c" and "r" (grid column and row), "n1" and
	/// "n2" (the next nodes' IDs) and "b" (the boss node). The quest comes from the layout's
	/// assignments.
	/// </summary>
	public MapNodeClass(Dictionary<string, object> dict, int difficulty)
	{
		mDifficulty = difficulty;
		NodeIndex = TFUtils.LoadString(dict, "nid", string.Empty);
		Col = TFUtils.LoadInt(dict, "c", 0);
		Row = TFUtils.LoadInt(dict, "r", 0);
		NextNode1 = TFUtils.LoadString(dict, "n1", string.Empty) ?? string.Empty;
		NextNode2 = TFUtils.LoadString(dict, "n2", string.Empty) ?? string.Empty;
		IsBoss = TFUtils.LoadBool(dict, "b", false);
		qid = string.Empty;
		NextQuestNode1 = string.Empty;
		NextQuestNode2 = string.Empty;
		ProgressionStatus = MapProgression.Locked;

		NodeType = MapNodeType.NODE;
		string type = TFUtils.LoadString(dict, "t", string.Empty);
		if (!string.IsNullOrEmpty(type))
		{
			NodeType = (MapNodeType)Enum.Parse(typeof(MapNodeType), type, true);
		}

		PathType = MapPathType.Primary;
		string path = TFUtils.LoadString(dict, "p", string.Empty);
		if (!string.IsNullOrEmpty(path))
		{
			PathType = (MapPathType)Enum.Parse(typeof(MapPathType), path, true);
		}
	}
}
