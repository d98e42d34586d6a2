/*
 * Holds one daily-reward day: its ID and the DailyRewardEntry rows that DailyRewardDataManager
 * appends in file order. Populate is empty, so entries arrive only through AddDailyRewardEntry.
 */
using System.Collections.Generic;

using UnityEngine;

public class DailyRewardData: ILoadableData
{
	private string _ID;

	private List<DailyRewardEntry> _Entries = new List<DailyRewardEntry>();

	public DailyRewardData(string dayID)
	{
		_ID = dayID;
	}

	#region public methods / fields
	public string ID{ get { return _ID; } }

	public List<DailyRewardEntry> DailyRewardEntries{ get { return _Entries; } }

	public void Populate(Dictionary<string, object> dict)
	{
	}

	public void AddDailyRewardEntry(DailyRewardEntry entry)
	{
		_Entries.Add(entry);
	}
	#endregion
}
