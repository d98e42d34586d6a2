using System.IO;

/// <summary>
/// The animation event table (Blueprints/db_AnimationEvent.json), read by position: an animation
/// clip's indexed event names its row by the event's int parameter.
/// </summary>
public class AnimationEventDataManager : DataManager<AnimationEventData>
{
	private static AnimationEventDataManager _instance;

	public AnimationEventDataManager(string path)
	{
		FilePath = path;
	}

	public static AnimationEventDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new AnimationEventDataManager(Path.Combine("Blueprints", "db_AnimationEvent.json"));
			}
			return _instance;
		}
	}
}
