using System.IO;

/// <summary>
/// The skin table (Blueprints/db_Skin.json), keyed by skin ID: the alternate looks of each
/// superstar group.
/// </summary>
public class SkinDataManager : DataManager<SkinData>
{
	private static SkinDataManager _instance;

	public SkinDataManager(string path)
	{
		FilePath = path;
	}

	public static SkinDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new SkinDataManager(Path.Combine("Blueprints", "db_Skin.json"));
			}
			return _instance;
		}
	}

	/// <summary>
	/// The skin boost group of a superstar group (its SkinBoostGroupID), or null when the group is
	/// unknown or has none.
	/// </summary>
	public string GetSkinBoostGroupID(string ssGroupID)
	{
		SSGroupData group = SSGroupDataManager.Instance.GetData(ssGroupID, true);
		if (group == null || string.IsNullOrEmpty(group.SkinBoostGroupID))
		{
			return null;
		}
		return group.SkinBoostGroupID;
	}

	/// <summary>
	/// Orders a group's looks: its own look (no skin) first, then the skins by DisplayOrder; looks
	/// of equal order keep no particular order.
	/// </summary>
	public static int SortByDisplayOrder(SkinVisualData a, SkinVisualData b)
	{
		return GetDisplayOrder(a).CompareTo(GetDisplayOrder(b));
	}

	private static int GetDisplayOrder(SkinVisualData visual)
	{
		string skinID = visual != null ? visual.GetSkinDataID() : string.Empty;
		if (string.IsNullOrEmpty(skinID))
		{
			return int.MinValue;
		}
		SkinData skin = Instance.GetData(skinID, true);
		return skin != null ? skin.DisplayOrder : int.MaxValue;
	}
}
