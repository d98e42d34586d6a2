using System.IO;

/// <summary>
/// The tag-team entrance table (Blueprints/db_TagIntro.json), read by position: the exclusive
/// intros of particular pairs and the ones picked at random for any pair.
/// </summary>
public class TagIntroDataManager : DataManager<TagIntroData>
{
	private static TagIntroDataManager _instance;

	public TagIntroDataManager(string path)
	{
		FilePath = path;
	}

	public static TagIntroDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new TagIntroDataManager(Path.Combine("Blueprints", "db_TagIntro.json"));
			}
			return _instance;
		}
	}
}
