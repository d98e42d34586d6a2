/*
 * Keeps its own difficulty-1 manager in a separate static field, built on the first Instance read
 * with 1 passed to the base constructor. This Instance hides the base property rather than
 * overriding it.
 */
using System.IO;

/// <summary>
/// The survival match table of difficulty 1 (Blueprints/db_SurvivalMatch_1.json).
/// </summary>
public class SurvivalMatchDataManager_1 : SurvivalMatchDataManager
{
	private static SurvivalMatchDataManager_1 _instance_1;

	public SurvivalMatchDataManager_1(string path)
		: base(path, 1)
	{
	}

	public static new SurvivalMatchDataManager_1 Instance
	{
		get
		{
			if (_instance_1 == null)
			{
				_instance_1 = new SurvivalMatchDataManager_1(Path.Combine("Blueprints", "db_SurvivalMatch_1.json"));
			}
			return _instance_1;
		}
	}
}
