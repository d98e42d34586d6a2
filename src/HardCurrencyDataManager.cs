/*
 * Loads hard-currency packages from a blueprint JSON file through a lazily created singleton that
 * depends on the currency data manager. It answers lookups by store product ID and by time.
 * GetActiveData keeps packages whose start and duration window covers the given time. A package
 * that names another as replaced either takes that one's slot or sits beside it.
 */
using System;
using System.Collections.Generic;
using System.IO;

public class HardCurrencyDataManager : DataManager<HardCurrencyData>
{
    public static DateTime DEFAULT_START_DATE = DateTime.MinValue;

    private static HardCurrencyDataManager _instance = null;
    public static HardCurrencyDataManager Instance
    {
        get 
        {
			if (_instance == null)
			{
				string text_path = Path.Combine("Blueprints", "db_HardCurrency.json");
                _instance = new HardCurrencyDataManager(text_path);
            }
			return _instance;
        }
	}
	public HardCurrencyDataManager(string path)
	{
		FilePath = path;
        AddDependency(CurrencyDataManager.Instance);
    }

	public HardCurrencyData GetDataByiOSProductID(string id)
	{
		// The first match in key order wins; null comes back when none matches.
		foreach (string key in Database.Keys)
		{
			HardCurrencyData data = Database[key];
			if (data.ProductID_iOS == id)
			{
				return data;
			}
		}
		return (null);
	}
	
	public HardCurrencyData GetDataByGoogleProductID(string id)
	{
		foreach (string key in Database.Keys)
		{
			HardCurrencyData data = Database[key];
			if (data.ProductID_Google == id)
			{
				return data;
			}
		}
		return (null);
	}

    private bool IsDateTimeActive(DateTime dateTime, DateTime activeDateTime, int durationDays)
    {
        var givenActiveDateMax = activeDateTime.AddDays(durationDays);
        // Start is inclusive and end exclusive: with durationDays 3, a time exactly three days
        // after the start is already inactive. A negative duration never expires.
        return (dateTime.Ticks >= activeDateTime.Ticks && (durationDays < 0 || dateTime.Ticks < givenActiveDateMax.Ticks));
    }

    public List<HardCurrencyData> GetActiveData(DateTime currentTime)
    {
        List<HardCurrencyData> aList = new List<HardCurrencyData>();

        List<string> hiddenPackageIds = new List<string>();

        HardCurrencyDataManager manager = Instance;
        foreach (string key in Database.Keys)
        {
            HardCurrencyData data = Database[key];
            if (data.StartDate == DEFAULT_START_DATE || IsDateTimeActive(currentTime, data.StartDate, data.Duration))
            {
                if (!string.IsNullOrEmpty(data.ReplacePackageID) &&
                    manager.ContainsKey(data.ReplacePackageID))
                {
                    // When the replaced package must be hidden and is already in the list, this
                    // package takes its slot; otherwise it is appended.
                    var replacePackageIndex =
                        !data.HideReplacedPackage ? -1 : aList.FindIndex(x => x.ID == data.ReplacePackageID);
                    if (replacePackageIndex >= 0)
                    {
                        aList[replacePackageIndex] = data;
                    }
                    else
                    {
                        aList.Add(data);
                    }
                    if (data.HideReplacedPackage)
                    {
                        // Only packages visited after this one are filtered by this list, so a
                        // replaced package seen earlier is handled by the slot swap above.
                        hiddenPackageIds.Add(data.ReplacePackageID);
                    }
                }
                else if (!hiddenPackageIds.Contains(data.ID))
                {
                    aList.Add(data);
                }
            }
        }

        return aList;
    }
}
