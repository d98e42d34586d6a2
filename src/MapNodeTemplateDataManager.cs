using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The league map table (Blueprints/db_MapNodeTemplate.json): each league's map per difficulty,
/// keyed by the row ID (the league's ID for its first difficulty). The rows give themselves to
/// their leagues as they load, so the league table loads first.
/// </summary>
public class MapNodeTemplateDataManager : DataManager<MapNodeTemplateData>
{
	private static MapNodeTemplateDataManager _instance;

	public MapNodeTemplateDataManager(string path)
	{
		FilePath = path;
		AddDependency(LeagueDataManager.Instance);
	}

	public static MapNodeTemplateDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new MapNodeTemplateDataManager(Path.Combine("Blueprints", "db_MapNodeTemplate.json"));
			}
			return _instance;
		}
	}

	/// <summary>
	/// The nodes of a map layout (its file under Blueprints, ".json" added when the name has no
	/// extension), each a dictionary as the layout file gives it; null when there is no such file
	/// or it is not a JSON array.
	/// </summary>
	public static List<object> GetMapNodeTemplateFromBlueprintsZip(string mapNodeJson)
	{
		if (string.IsNullOrEmpty(mapNodeJson))
		{
			return null;
		}

		string name = Path.HasExtension(mapNodeJson) ? mapNodeJson : mapNodeJson + ".json";
		string path = TFUtils.GetStreamingAssetsFile(Path.Combine("Blueprints", name));
		if (!File.Exists(path))
		{
			Debug.LogWarning("MapNodeTemplateDataManager: layout not found: " + path);
			return null;
		}

		List<object> nodes = MiniJSON.Json.Deserialize(File.ReadAllText(path)) as List<object>;
		if (nodes == null)
		{
			Debug.LogWarning("MapNodeTemplateDataManager: layout " + path + " is not a JSON array of nodes");
		}
		return nodes;
	}
}
