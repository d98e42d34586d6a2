/*
 * Lazily builds one shared manager for the difficulty 1 gem weight table, handing difficulty type
 * 1 to the loading it inherits.
 */
using System.IO;

/// <summary>
/// The alternate gem weight table of difficulty 1 (Blueprints/db_AlternateGemWeight_1.json).
/// </summary>
public class AlternateGemWeightDataManager_1 : AlternateGemWeightDataManager
{
	private static AlternateGemWeightDataManager_1 _instance_1;

	public AlternateGemWeightDataManager_1(string path)
		: base(path, 1)
	{
	}

	/// <summary>
	/// Hides the base Instance, so AlternateGemWeightDataManager.Instance still gives the separate
	/// difficulty 0 table.
	/// </summary>
	public static new AlternateGemWeightDataManager_1 Instance
	{
		get
		{
			if (_instance_1 == null)
			{
				_instance_1 = new AlternateGemWeightDataManager_1(Path.Combine("Blueprints", "db_AlternateGemWeight_1.json"));
			}
			return _instance_1;
		}
	}
}
