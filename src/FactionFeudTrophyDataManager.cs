using System.IO;

/// <summary>
/// The faction feud trophy table (Blueprints/db_FactionFeudTrophy.json): the trophies the feud
/// leaderboard tiers award (their TrophyReward), with the art and the boosts each gives.
/// </summary>
public class FactionFeudTrophyDataManager : DataManager<FactionFeudTrophyData>
{
	private static FactionFeudTrophyDataManager _instance;

	public FactionFeudTrophyDataManager(string path)
	{
		FilePath = path;
	}

	public static FactionFeudTrophyDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new FactionFeudTrophyDataManager(Path.Combine("Blueprints", "db_FactionFeudTrophy.json"));
			}
			return _instance;
		}
	}
}
