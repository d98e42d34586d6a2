using System.IO;

/// <summary>
/// The superstar preview table (Blueprints/db_SSPreview.json): the wrestlers the preview screen
/// rotates through, read by position in file order.
/// </summary>
public class SSPreviewDataManager : DataManager<SSPreviewData>
{
	private static SSPreviewDataManager _instance;

	public SSPreviewDataManager(string path)
	{
		FilePath = path;
	}

	public static SSPreviewDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new SSPreviewDataManager(Path.Combine("Blueprints", "db_SSPreview.json"));
			}
			return _instance;
		}
	}
}
