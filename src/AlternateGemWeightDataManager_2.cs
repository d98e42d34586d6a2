/*
 * Lazily builds one shared manager for the difficulty 2 gem weight table, handing difficulty type
 * 2 to the loading it inherits.
 */
using System.IO;

/// <summary>
/// The alternate gem weight table of difficulty 2 (Blueprints/db_AlternateGemWeight_2.json).
/// </summary>
public class AlternateGemWeightDataManager_2 : AlternateGemWeightDataManager
{
	private static AlternateGemWeightDataManager_2 _instance_2;

	public AlternateGemWeightDataManager_2(string path)
		: base(path, 2)
	{
	}

	/// <summary>
	/// Hides the base Instance, so AlternateGemWeightDataManager.Instance still gives the separate
	/// difficulty 0 table.
	/// </summary>
	public static new AlternateGemWeightDataManager_2 Instance
	{
		get
		{
			if (_instance_2 == null)
			{
				_instance_2 = new AlternateGemWeightDataManager_2(Path.Combine("Blueprints", "db_AlternateGemWeight_2.json"));
			}
			return _instance_2;
		}
	}
}
