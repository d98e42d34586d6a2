using System.IO;

/// <summary>
/// The buff description table (Blueprints/db_TrainerBuffDesc.json): the texts the buff list shows
/// for a buff, looked up by the buff's ID (e.g. "RPS_Dmg_Perc" for the stable advantage).
/// </summary>
public class TrainerBuffDescDataManager : DataManager<TrainerBuffDescData>
{
	private static TrainerBuffDescDataManager _instance;

	public TrainerBuffDescDataManager(string path)
	{
		FilePath = path;
	}

	public static TrainerBuffDescDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new TrainerBuffDescDataManager(Path.Combine("Blueprints", "db_TrainerBuffDesc.json"));
			}
			return _instance;
		}
	}
}
