using System.IO;

/// <summary>
/// The rules-based event table (Blueprints/db_RBEEvent.json): each event with its point methods and
/// its segments' milestones; used for an event the server's last event list does not name.
/// </summary>
/// <remarks>
/// The milestones build their rewards as the rows load, so the tables a reward can name load first.
/// </remarks>
public class RBEEventDataManager : DataManager<RBEEventData>
{
	private static RBEEventDataManager _instance;

	public RBEEventDataManager(string path)
	{
		FilePath = path;
		AddRewardTableDependencies();
	}

	public static RBEEventDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new RBEEventDataManager(Path.Combine("Blueprints", "db_RBEEvent.json"));
			}
			return _instance;
		}
	}
}
