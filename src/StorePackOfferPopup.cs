using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Offers a cash pack when the player is short of cash (hard currency) for something. The
/// smallest real-money cash pack that covers the shortfall (the biggest one when none does; packs
/// sold by an offer are left out) is shown in a prompt under the text saying what the cash is for.
/// Buying starts the platform purchase; once the server has granted it the purchase callback runs
/// (the caller retries what the player wanted). Declining, or a purchase that cannot start or is
/// not granted, ends the offer with the close callback instead. One offer runs at a time.
/// </summary>
public class StorePackOfferPopup : Singleton<StorePackOfferPopup>
{
	private const string HARD_CURRENCY_ID = "HardCurrency";

	/// <summary>
	/// Seconds a finished payment is waited on for the server's grant; with none by then the offer
	/// ends as not bought.
	/// </summary>
	private const float GRANT_WAIT_SECONDS = 30f;

	private StoreData m_Pack;
	private Action m_PurchaseCallback;
	private Action m_CloseCallback;
	private WPAnalyticsManager.ProposalContext m_Context;
	private bool m_Active;
	private bool m_Granted;

	/// <summary>
	/// Offers a pack for amountNeeded more cash. accessText says what the cash is for; context is
	/// where the offer is tracked from. purchaseCallback runs once the pack is bought and granted,
	/// closeCallback when the offer ends without a purchase (either may be null). While another
	/// offer runs, this one ends at once with its close callback.
	/// </summary>
	public static void ShowCashPackOffer(int amountNeeded, string accessText, Action purchaseCallback, WPAnalyticsManager.ProposalContext context, Action closeCallback)
	{
		Instance.Offer(amountNeeded, accessText, purchaseCallback, context, closeCallback);
	}

	private void Offer(int amountNeeded, string accessText, Action purchaseCallback, WPAnalyticsManager.ProposalContext context, Action closeCallback)
	{
		if (m_Active)
		{
			if (closeCallback != null)
			{
				closeCallback();
			}
			return;
		}

		StoreData pack = FindPack(amountNeeded);
		m_Active = true;
		m_Granted = false;
		m_Pack = pack;
		m_PurchaseCallback = purchaseCallback;
		m_CloseCallback = closeCallback;
		m_Context = context;

		if (pack == null)
		{
			ShowNoProducts();
			return;
		}

		Track(WPAnalyticsManager.ProposalActionType.open);
		Singleton<SimplePopupController>.Instance.ShowPrompt(accessText, GetPackText(pack), OnBuyClicked, OnDeclined,
			pack.ConfirmButtonText, LORNETIALocalization.Get("!!BUTTON_CANCEL"), SimplePopupController.PopupPriority.Normal, true, OnDeclined);
	}

	/// <summary>
	/// The smallest cash pack giving at least amountNeeded, else the biggest; null when the store
	/// has none.
	/// </summary>
	private static StoreData FindPack(int amountNeeded)
	{
		StoreData best = null;
		foreach (StoreData storeData in StoreDataManager.Instance.GetDatabase())
		{
			if (storeData == null || string.IsNullOrEmpty(storeData.ProductID) || storeData.CurrencyConvertTo != HARD_CURRENCY_ID || IsOfferPackage(storeData.ID))
			{
				continue;
			}
			if (best == null)
			{
				best = storeData;
				continue;
			}
			bool covers = storeData.CurrencyCountTo >= amountNeeded;
			bool bestCovers = best.CurrencyCountTo >= amountNeeded;
			if (covers && (!bestCovers || storeData.CurrencyCountTo < best.CurrencyCountTo))
			{
				best = storeData;
			}
			else if (!covers && !bestCovers && storeData.CurrencyCountTo > best.CurrencyCountTo)
			{
				best = storeData;
			}
		}
		return best;
	}

	private static bool IsOfferPackage(string packageId)
	{
		return OffersDataManager.Instance.GetDatabase().Exists(o => o != null && o.HardCurrencyPackageID == packageId);
	}

	/// <summary>
	/// The pack's name, what it gives and its price (the store's local price once known, the US
	/// price till then).
	/// </summary>
	private static string GetPackText(StoreData pack)
	{
		KFFIAPProduct product = WPIAPManager.Instance.getProduct(pack.ProductID);
		string price = product != null ? product.priceFormatted : "$" + (pack.PriceInUSD / 100f).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
		return pack.Name + "\n" + LORNETIALocalization.GetFormattedNumber(pack.CurrencyCountTo) + " " + pack.GetBenefitCurrencyName() + "\n" + price;
	}

	private void OnBuyClicked()
	{
		if (!m_Active || m_Pack == null)
		{
			return;
		}
		Track(WPAnalyticsManager.ProposalActionType.accept);
		WPIAPManager manager = WPIAPManager.Instance;
		manager.onCurrencyRewarded += OnCurrencyRewarded;
		if (!manager.PurchaseProduct(m_Pack.ProductID, m_Pack.ID, string.Empty, manager.getProduct(m_Pack.ProductID)))
		{
			manager.onCurrencyRewarded -= OnCurrencyRewarded;
			ShowNoProducts();
			return;
		}
		StartCoroutine(WaitForPurchase());
	}

	private void OnDeclined()
	{
		if (!m_Active)
		{
			return;
		}
		Track(WPAnalyticsManager.ProposalActionType.decline);
		End(false);
	}

	/// <summary>
	/// Waits for the payment to finish, then (a while at most) for the server's grant of it.
	/// </summary>
	private IEnumerator WaitForPurchase()
	{
		WPIAPManager manager = WPIAPManager.Instance;
		while (!m_Granted && manager.PurchaseInProgress)
		{
			yield return null;
		}
		float deadline = Time.unscaledTime + GRANT_WAIT_SECONDS;
		while (!m_Granted && Time.unscaledTime < deadline)
		{
			yield return null;
		}
		manager.onCurrencyRewarded -= OnCurrencyRewarded;
		if (m_Granted)
		{
			Track(WPAnalyticsManager.ProposalActionType.complete);
		}
		End(m_Granted);
	}

	/// <summary>
	/// Only the purchase just made counts (not an earlier one finished late).
	/// </summary>
	private void OnCurrencyRewarded(bool isCurrentPurchase)
	{
		if (isCurrentPurchase)
		{
			m_Granted = true;
		}
	}

	private void ShowNoProducts()
	{
		Singleton<SimplePopupController>.Instance.ShowMessage(LORNETIALocalization.Get("!!PURCHASE_NO_PRODUCTS_TITLE"), LORNETIALocalization.Get("!!PURCHASE_NO_PRODUCTS_BODY"));
		End(false);
	}

	/// <summary>
	/// Ends the offer: the purchase callback when bought, else the close callback.
	/// </summary>
	private void End(bool bought)
	{
		Action callback = bought ? m_PurchaseCallback : m_CloseCallback;
		m_Active = false;
		m_Pack = null;
		m_PurchaseCallback = null;
		m_CloseCallback = null;
		m_Context = null;
		if (callback != null)
		{
			callback();
		}
	}

	private void Track(WPAnalyticsManager.ProposalActionType action)
	{
		if (m_Pack != null && m_Context != null)
		{
			Singleton<WPAnalyticsManager>.Instance.TrackProposal_Cash(m_Pack, m_Context, action, -1, m_Pack.UpsellText, m_Pack.Description);
		}
	}

	protected override void OnDestroy()
	{
		if (LORNETIASingleton<WPIAPManager>.HasInstance)
		{
			WPIAPManager.Instance.onCurrencyRewarded -= OnCurrencyRewarded;
		}
		base.OnDestroy();
	}
}
