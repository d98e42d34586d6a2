using System.IO;

/// <summary>
/// The rules-based event point method table (Blueprints/db_RBEPointMethod.json): the score each way
/// of earning event points gives, looked up by the method's ID.
/// </summary>
public class RBEPointMethodDataManager : DataManager<RBEPointMethodData>
{
	private static RBEPointMethodDataManager _instance;

	public RBEPointMethodDataManager(string path)
	{
		FilePath = path;
	}

	public static RBEPointMethodDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new RBEPointMethodDataManager(Path.Combine("Blueprints", "db_RBEPointMethod.json"));
			}
			return _instance;
		}
	}
}
