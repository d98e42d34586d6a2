using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// One cash contract row (db_CashContract.json): bought with its contract currency, it hands out
/// the bags of its reward schedule one by one, one bag per drop interval.
/// </summary>
/// <remarks>
/// Row cells: "ID"; "Currency", the currency ID of the contract token; "DropIntervalInHours";
/// "RewardsSchedule", the grab bag IDs in order, comma separated; "SideBarAttractIcon", the
/// texture of the side bar button while a bag is ready.
/// </remarks>
public class CashContractData : ILoadableData
{
	/// <summary>
	/// One bag of the schedule. The grab bag row is looked up on first use, since the bag rows
	/// load separately from this table.
	/// </summary>
	public class ScheduledBag
	{
		private GrabBagData mBaseBagData;

		public ScheduledBag(string bagID)
		{
			BagID = bagID;
		}

		public string BagID { get; private set; }

		public GrabBagData BaseBagData
		{
			get
			{
				if (mBaseBagData == null && !string.IsNullOrEmpty(BagID))
				{
					mBaseBagData = GrabBagDataManager.Instance.GetData(BagID, false);
				}
				return mBaseBagData;
			}
		}
	}

	private string _ID;
	private string _CurrencyID;
	private CurrencyData _Currency;
	private float _DropIntervalInHours;
	private List<ScheduledBag> _RewardsSchedule = new List<ScheduledBag>();
	private string _SideBarAttractIcon;

	public string ID
	{
		get { return _ID; }
	}

	/// <summary>
	/// The contract's token currency, or null when the currency table has no such row.
	/// </summary>
	public CurrencyData Currency
	{
		get
		{
			if (_Currency == null && !string.IsNullOrEmpty(_CurrencyID))
			{
				_Currency = CurrencyDataManager.Instance.GetData(_CurrencyID, true);
			}
			return _Currency;
		}
	}

	public float DropIntervalInHours
	{
		get { return _DropIntervalInHours; }
	}

	public List<ScheduledBag> RewardsSchedule
	{
		get { return _RewardsSchedule; }
	}

	public string SideBarAttractIcon
	{
		get { return _SideBarAttractIcon; }
	}

	public void Populate(Dictionary<string, object> dict)
	{
		_ID = TFUtils.TryLoadString(dict, "ID");
		_CurrencyID = TFUtils.TryLoadString(dict, "Currency");
		_SideBarAttractIcon = TFUtils.TryLoadString(dict, "SideBarAttractIcon");

		_DropIntervalInHours = 0f;
		string interval = TFUtils.TryLoadString(dict, "DropIntervalInHours");
		if (!string.IsNullOrEmpty(interval) && !float.TryParse(interval, NumberStyles.Float, CultureInfo.InvariantCulture, out _DropIntervalInHours))
		{
			Debug.LogWarning("CashContractData: bad DropIntervalInHours '" + interval + "' in " + _ID);
		}

		_RewardsSchedule.Clear();
		string schedule = TFUtils.TryLoadString(dict, "RewardsSchedule");
		if (!string.IsNullOrEmpty(schedule))
		{
			foreach (string bagID in schedule.Split(','))
			{
				string trimmed = bagID.Trim();
				if (trimmed.Length > 0)
				{
					_RewardsSchedule.Add(new ScheduledBag(trimmed));
				}
			}
		}
	}
}
