using System.IO;

/// <summary>
/// The poster table, Blueprints/db_Poster.json.
/// </summary>
public class PosterDataManager : DataManager<PosterData>
{
	private static PosterDataManager _instance;

	public static PosterDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new PosterDataManager(Path.Combine("Blueprints", "db_Poster.json"));
			}
			return _instance;
		}
	}

	public PosterDataManager(string path)
	{
		FilePath = path;
	}
}
