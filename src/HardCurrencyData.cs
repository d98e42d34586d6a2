/*
 * Holds one purchasable hard-currency package read from a dictionary row: identifiers, store
 * product IDs, price, currency amount and an optional availability window. Populate fills every
 * property and uses a default for any missing key. EndDate derives the window's end from StartDate
 * and Duration.
 */
using System;
using System.Collections.Generic;

public class HardCurrencyData : ILoadableData
{
	public HardCurrencyData()
	{
	}	
	
	public string ID
	{
		get; private set;
	}
	
	public string PackageImage
	{
		get; private set;
	}
	
	public string ProductID_iOS
	{
		get; private set;
	}
	
	public string ProductID_Google
	{
		get; private set;
	}
	
	public int PriceInUSD
	{
		get; private set;
	}
	
	public int CurrencyCount
	{
		get; private set;
	}

	public DateTime StartDate
	{
		get; private set;
	}

	public int Duration
	{
		get; private set;
	}

	public string ReplacePackageID
	{
		get; private set;
	}

	public bool HideReplacedPackage
	{
		get; private set;
	}

	public DateTime EndDate
	{
		get
		{
			DateTime dt = DateTime.MaxValue;
			// A negative Duration, the default -1, means open-ended and keeps MaxValue. A Duration
			// of 7 ends seven days after StartDate.
			if (Duration >= 0)
			{
				dt = StartDate.AddDays(Duration);
			}
			return dt;
		}
	}

	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "PackageID", String.Empty);
		
		PackageImage = TFUtils.LoadString(dict, "PackageImage", String.Empty);
	
		ProductID_iOS = TFUtils.LoadString(dict, "ProductID_iOS", String.Empty);
		
		ProductID_Google = TFUtils.LoadString(dict, "ProductID_Google", String.Empty);
	
		PriceInUSD = TFUtils.LoadInt(dict, "PriceInUSD", 99);
		
		CurrencyCount = TFUtils.LoadInt(dict, "CurrencyCount");

		// Stays at the manager's default start unless a nonempty StartDate string is present. The
		// manager treats that default start as always active.
		StartDate = HardCurrencyDataManager.DEFAULT_START_DATE;
		string dtStr = TFUtils.LoadString(dict, "StartDate", String.Empty);
		if (!string.IsNullOrEmpty(dtStr))
		{
			StartDate = DateTime.Parse(dtStr);
		}

		Duration = TFUtils.LoadInt(dict, "Duration", -1);
		ReplacePackageID = TFUtils.LoadString(dict, "ReplacePackageID", String.Empty);
		HideReplacedPackage = TFUtils.LoadBool(dict, "HideReplacedPackage", true);
	}	
}
