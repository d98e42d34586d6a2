using System.Collections.Generic;
using System.IO;

/// <summary>
/// The skin boost table (Blueprints/db_SkinBoosts.json): for each skin boost group, the boosts its
/// wrestlers earn by owning more skins, listed from the fewest skins up.
/// </summary>
public class SkinBoostsDataManager : DataManager<SkinBoostsData>
{
	private static SkinBoostsDataManager _instance;

	public SkinBoostsDataManager(string path)
	{
		FilePath = path;
	}

	public static SkinBoostsDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new SkinBoostsDataManager(Path.Combine("Blueprints", "db_SkinBoosts.json"));
			}
			return _instance;
		}
	}

	/// <summary>
	/// The rows of the boost group in table order; an empty list for a group with none.
	/// </summary>
	public List<SkinBoostsData> GetBoostsOfGivenBoostGroupID(string boostGroupID)
	{
		List<SkinBoostsData> boosts = new List<SkinBoostsData>();
		foreach (SkinBoostsData data in DatabaseArray)
		{
			if (data.BoostGroupID == boostGroupID)
			{
				boosts.Add(data);
			}
		}
		return boosts;
	}
}
