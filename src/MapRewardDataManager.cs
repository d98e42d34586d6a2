/*
 * Lazily creates the single manager for the map reward blueprint JSON. It registers the league
 * data manager as a dependency, since each reward row looks up its league there.
 */
using System.IO;

public class MapRewardDataManager : DataManager<MapRewardData>
{
	private static MapRewardDataManager _instance = null;
    public static MapRewardDataManager Instance
    {
        get 
        {
			if (_instance == null)
			{
				string text_path = Path.Combine("Blueprints", "db_MapRewards.json");
                _instance = new MapRewardDataManager(text_path);
            }
			return _instance;
        }
	}

	public MapRewardDataManager(string path)
	{
		FilePath = path;
		AddDependency(LeagueDataManager.Instance);
	}
}
