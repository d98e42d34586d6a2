using System.IO;

/// <summary>
/// The player rank reward table (Blueprints/db_PlayerRankRewards.json), one row per rank that
/// gives a reward, keyed by the rank as text; a rank with a row shows the rank-up popup.
/// </summary>
public class PlayerRankRewardsDataManager : DataManager<PlayerRankRewardsData>
{
	private static PlayerRankRewardsDataManager _instance;

	public PlayerRankRewardsDataManager(string path)
	{
		FilePath = path;
	}

	public static PlayerRankRewardsDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new PlayerRankRewardsDataManager(Path.Combine("Blueprints", "db_PlayerRankRewards.json"));
			}
			return _instance;
		}
	}
}
