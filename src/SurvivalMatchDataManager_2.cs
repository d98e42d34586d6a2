/*
 * Keeps its own difficulty-2 manager in a separate static field, built on the first Instance read
 * with 2 passed to the base constructor. This Instance hides the base property rather than
 * overriding it.
 */
using System.IO;

/// <summary>
/// The survival match table of difficulty 2 (Blueprints/db_SurvivalMatch_2.json).
/// </summary>
public class SurvivalMatchDataManager_2 : SurvivalMatchDataManager
{
	private static SurvivalMatchDataManager_2 _instance_2;

	public SurvivalMatchDataManager_2(string path)
		: base(path, 2)
	{
	}

	public static new SurvivalMatchDataManager_2 Instance
	{
		get
		{
			if (_instance_2 == null)
			{
				_instance_2 = new SurvivalMatchDataManager_2(Path.Combine("Blueprints", "db_SurvivalMatch_2.json"));
			}
			return _instance_2;
		}
	}
}
