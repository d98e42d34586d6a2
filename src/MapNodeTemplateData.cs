using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A league's map on one difficulty: the layout it uses (a node list in a blueprint file, which
/// several leagues can share), the quest assigned to each quest node, and the skyline theme. A row
/// gives itself to its league as the table loads (LeagueData.MapTemplateData).
/// </summary>
public class MapNodeTemplateData : ILoadableData
{
	/// <summary>
	/// A path is followed over at most this many path points to its next quest node, so a layout
	/// that loops cannot hang the walk.
	/// </summary>
	private const int MAX_PATH_POINTS = 32;

	private string mLeagueID;
	private int mDifficulty;
	private Dictionary<string, object> mAssignments;
	private Dictionary<string, MapNodeClass> mNodes;

	/// <summary>
	/// The row's ID; the first-difficulty map of a league has the league's ID.
	/// </summary>
	public string ID { get; private set; }

	/// <summary>
	/// The skyline and colour theme (a MapThemeData ID); null when the row names none.
	/// </summary>
	public string BGTheme { get; private set; }

	/// <summary>
	/// The layout's file under the blueprints folder.
	/// </summary>
	public string MapNodeJson { get; private set; }

	/// <summary>
	/// The layout's nodes by node ID, with their assigned quests; read from the layout file on
	/// first use (empty when it cannot be read).
	/// </summary>
	public Dictionary<string, MapNodeClass> MapNodesAssignDict
	{
		get
		{
			if (mNodes == null)
			{
				mNodes = BuildNodes();
			}
			return mNodes;
		}
	}

	/// <summary>
	/// Reads ID, LeagueID (the ID when empty), Difficulty, BGTheme, MapNodeJson and Assign (node ID
	/// to quest ID), then gives the map to its league.
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		mLeagueID = TFUtils.LoadString(dict, "LeagueID", string.Empty);
		if (string.IsNullOrEmpty(mLeagueID))
		{
			mLeagueID = ID;
		}
		mDifficulty = TFUtils.LoadInt(dict, "Difficulty", 0);
		BGTheme = TFUtils.TryLoadString(dict, "BGTheme");
		if (BGTheme != null && BGTheme.Length == 0)
		{
			BGTheme = null;
		}
		MapNodeJson = TFUtils.LoadString(dict, "MapNodeJson", string.Empty);
		mAssignments = TFUtils.TryLoadDict(dict, "Assign") ?? new Dictionary<string, object>();
		mNodes = null;

		LeagueData league = LeagueDataManager.Instance.GetData(mLeagueID, true);
		if (league != null)
		{
			league.SetMapTemplate(mDifficulty, this);
		}
	}

	private Dictionary<string, MapNodeClass> BuildNodes()
	{
		Dictionary<string, MapNodeClass> nodes = new Dictionary<string, MapNodeClass>();
		List<object> layout = ReadLayout();
		if (layout == null)
		{
			return nodes;
		}

		foreach (object item in layout)
		{
			Dictionary<string, object> nodeDict = item as Dictionary<string, object>;
			if (nodeDict == null)
			{
				continue;
			}
			MapNodeClass node = new MapNodeClass(nodeDict, mDifficulty);
			if (node.NodeIndex.Length == 0 || nodes.ContainsKey(node.NodeIndex))
			{
				continue;
			}
			object questID;
			if (mAssignments.TryGetValue(node.NodeIndex, out questID) && questID != null)
			{
				node.qid = questID.ToString();
			}
			nodes.Add(node.NodeIndex, node);
		}

		foreach (MapNodeClass node in nodes.Values)
		{
			node.NextQuestNode1 = FindNextQuestNode(nodes, node.NextNode1);
			node.NextQuestNode2 = FindNextQuestNode(nodes, node.NextNode2);
		}
		return nodes;
	}

	/// <summary>
	/// Follows the path from the named node over path points (their first next node, else their
	/// second) to the first quest node; empty when none is reached.
	/// </summary>
	private static string FindNextQuestNode(Dictionary<string, MapNodeClass> nodes, string nodeID)
	{
		for (int step = 0; step <= MAX_PATH_POINTS && !string.IsNullOrEmpty(nodeID); step++)
		{
			MapNodeClass node;
			if (!nodes.TryGetValue(nodeID, out node))
			{
				break;
			}
			if (node.NodeType == MapNodeClass.MapNodeType.NODE)
			{
				return node.NodeIndex;
			}
			nodeID = node.NextNode1.Length > 0 ? node.NextNode1 : node.NextNode2;
		}
		return string.Empty;
	}

	private List<object> ReadLayout()
	{
		if (string.IsNullOrEmpty(MapNodeJson))
		{
			Debug.LogWarning("MapNodeTemplateData: map " + ID + " names no layout");
			return null;
		}
		return MapNodeTemplateDataManager.GetMapNodeTemplateFromBlueprintsZip(MapNodeJson);
	}
}
