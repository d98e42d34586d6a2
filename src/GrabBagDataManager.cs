using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lookups over the grab bag rows held in GrabBagData.allData. The rows are loaded there; this
/// manager only finds them, so it serves nothing until they are.
/// </summary>
public class GrabBagDataManager
{
	private static GrabBagDataManager _instance;

	public static GrabBagDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GrabBagDataManager();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Every bag row in table order; a new list, empty while the rows are not loaded.
	/// </summary>
	public List<GrabBagData> GetDatabase()
	{
		if (GrabBagData.allData == null)
		{
			return new List<GrabBagData>();
		}
		return new List<GrabBagData>(GrabBagData.allData);
	}

	/// <summary>
	/// The first bag row with this ID, or null; a miss is logged unless silent.
	/// </summary>
	public GrabBagData GetData(string id, bool silent = false)
	{
		if (GrabBagData.allData != null && id != null)
		{
			foreach (GrabBagData data in GrabBagData.allData)
			{
				if (data != null && data.ID == id)
				{
					return data;
				}
			}
		}
		if (!silent)
		{
			Debug.LogWarning("GrabBagDataManager: no bag '" + id + "'");
		}
		return null;
	}
}
