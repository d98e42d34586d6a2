/*
 * Loads daily-reward days from Blueprints/db_DailyReward.json through a lazily created singleton
 * and looks them up by day number.
 */
using System.IO;

using System.Collections.Generic;

using UnityEngine;

public class DailyRewardDataManager: DataManager<DailyRewardData>
{
	static DailyRewardDataManager _instance;

	public DailyRewardDataManager(string path)
	{
		FilePath = path;
	}

	#region public methods / fields
	public static DailyRewardDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				string filePath = Path.Combine("Blueprints", "db_DailyReward.json");
				_instance = new DailyRewardDataManager(filePath);
			}

			return _instance;
		}
	}

	#endregion

	#region private methods
	protected override void ParseRows(List<object> jlist)
	{
		DailyRewardData tempData = null;

		foreach(object fromList in jlist)
		{
			Dictionary<string, object> dict = (Dictionary<string, object>)fromList;
			
			string dayID = TFUtils.LoadString(dict, "ID", string.Empty);

			// The first row, or any row whose ID is not "^", starts a new day, while a "^" row
			// adds to the previous day. For example, IDs "1", "^", "2" give day 1 two entries and
			// day 2 one.
			if (tempData == null || dayID != "^")
			{
				tempData = new DailyRewardData(dayID);

				// cache this day by id and add it to list of all days
				if (!Database.ContainsKey(dayID))
				{
					Database.Add(dayID, tempData);
				}
				DatabaseArray.Add(tempData);
			}

			DailyRewardEntry entry = new DailyRewardEntry(dict);
			tempData.AddDailyRewardEntry(entry);	
		}
	}
	#endregion

	#region public methods / fields
	public DailyRewardData GetRewardData(int _day_count)
	{
		if (!IsLoaded)
		{
			return null;
		}
		
		DailyRewardData data;
		try
		{
			// The day number becomes the string key, so 3 looks up "3". A missing day leaves data
			// null.
			Database.TryGetValue(_day_count.ToString(), out data);
		}
		catch  
		{
			return null;
		}		
		return data;
	}
	#endregion
}
