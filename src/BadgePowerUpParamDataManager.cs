using System.IO;

/// <summary>
/// The badge power-up table (Blueprints/db_BadgePowerUpParam.json), one row per badge level in
/// level order, read by position: the row at index n is the power-up that takes a badge to level
/// n + 1 (its cost and chance), so the first row, level 1, is never a power-up.
/// </summary>
public class BadgePowerUpParamDataManager : DataManager<BadgePowerUpParamData>
{
	private static BadgePowerUpParamDataManager _instance;

	public BadgePowerUpParamDataManager(string path)
	{
		FilePath = path;
	}

	public static BadgePowerUpParamDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new BadgePowerUpParamDataManager(Path.Combine("Blueprints", "db_BadgePowerUpParam.json"));
			}
			return _instance;
		}
	}
}
