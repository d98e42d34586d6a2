using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A store tile that sells an offer (OffersData) or a grab bag (GrabBagInfo): its name, the time
/// left, and a click that goes to the screen that made it.
/// </summary>
public class StoreOfferTile : StoreTile
{
	public Text TitleLabel;

	public Text DescriptionLabel;

	public Text TimerLabel;

	public Image OfferImage;

	/// <summary>
	/// The offer the tile sells; null for a grab bag tile.
	/// </summary>
	public OffersData offersData;

	/// <summary>
	/// The grab bag the tile sells; null for an offer tile.
	/// </summary>
	public GrabBagInfo grabBagInfo;

	/// <summary>
	/// When the offer started and ends; null when it has no such date.
	/// </summary>
	public DateTime? startDate;

	public DateTime? endDate;

	/// <summary>
	/// Shows an offer.
	/// </summary>
	public void Setup(OnProcess process, int itemIndex, OffersData offer)
	{
		Setup(process, itemIndex);
		offersData = offer;
		grabBagInfo = null;
		startDate = offer != null ? offer.StartDate : null;
		endDate = offer != null ? offer.EndDate : null;

		if (TitleLabel != null)
		{
			TitleLabel.text = offer != null ? offer.StoreItemName : string.Empty;
		}
		if (DescriptionLabel != null)
		{
			DescriptionLabel.text = offer != null ? offer.StoreItemTagline : string.Empty;
		}
		if (OfferImage != null && offer != null)
		{
			StoreData storeData = StoreDataManager.Instance.GetData(offer.HardCurrencyPackageID, true);
			if (storeData != null && !string.IsNullOrEmpty(storeData.PackageImage))
			{
				LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(storeData.PackageImage, OfferImage);
			}
		}
		UpdateTimer();
	}

	/// <summary>
	/// Shows a grab bag.
	/// </summary>
	public void Setup(OnProcess process, int itemIndex, GrabBagInfo grabBag)
	{
		Setup(process, itemIndex);
		offersData = null;
		grabBagInfo = grabBag;
		startDate = null;
		endDate = null;
		UpdateTimer();
	}

	private void Update()
	{
		UpdateTimer();
	}

	/// <summary>
	/// The time left as hours:minutes:seconds (days fold into the hours); hidden without an end.
	/// </summary>
	private void UpdateTimer()
	{
		if (TimerLabel == null)
		{
			return;
		}
		TimerLabel.gameObject.SetActive(endDate != null);
		if (endDate != null)
		{
			int days, hours, minutes, seconds;
			StoreMain.GetTimeLeft(endDate.Value, out days, out hours, out minutes, out seconds);
			TimerLabel.text = string.Format("{0}:{1:D2}:{2:D2}", days * 24 + hours, minutes, seconds);
		}
	}
}
