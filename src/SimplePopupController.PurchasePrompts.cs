using System.Collections;
using UnityEngine;

/// <summary>
/// The shared popup's currency prompts and its messages held back during a tutorial. They read
/// the player's balance, open the store and ask the tutorial's state, so they sit apart from the
/// popup itself (SimplePopupController.cs) and build once PlayerInfoScript, StorePackOfferPopup,
/// TopMenuController and TutorialController do; their callers wait for those too.
/// </summary>
public partial class SimplePopupController
{
	/// <summary>
	/// Asks the player to spend cost hard currency. Buying runs purchaseCallback only when the
	/// player holds enough; otherwise notEnoughMessage is shown, with a way to the cash store when
	/// offerStore is set.
	/// </summary>
	public void ShowPurchasePrompt(string message, string notEnoughMessage, int cost, PopupButtonCallback purchaseCallback, bool offerStore = false)
	{
		ShowPrompt(string.Empty, message, delegate
		{
			if (HardCurrencyHeld() >= cost)
			{
				if (purchaseCallback != null)
				{
					purchaseCallback();
				}
			}
			else
			{
				ShowNotEnough(string.Empty, notEnoughMessage, "Cash", offerStore);
			}
		}, null, BuyText(), CancelText());
	}

	/// <summary>
	/// Asks the player to spend cost hard currency on what title and body describe. Buying runs
	/// purchaseCallback when the player holds enough. Otherwise, with offerStore set, the cash
	/// pack offer for the shortfall opens (described by accessText, tracked with context) and runs
	/// purchaseCallback once bought; without it, accessText is shown.
	/// </summary>
	public void ShowHardCurrencyPurchasePrompt(string body, string accessText, int cost, PopupButtonCallback purchaseCallback, bool offerStore, string title, WPAnalyticsManager.ProposalContext context)
	{
		ShowPrompt(title, body, delegate
		{
			long held = HardCurrencyHeld();
			if (held >= cost)
			{
				if (purchaseCallback != null)
				{
					purchaseCallback();
				}
			}
			else if (offerStore)
			{
				StorePackOfferPopup.ShowCashPackOffer((int)(cost - held), accessText, delegate
				{
					if (purchaseCallback != null)
					{
						purchaseCallback();
					}
				}, context, null);
			}
			else
			{
				ShowMessage(title, accessText);
			}
		}, null, BuyText(), CancelText());
	}

	/// <summary>
	/// Tells the player that cost soft currency is needed; with offerStore set, it offers the
	/// soft currency store.
	/// </summary>
	public void ShowNotEnoughSoftCurrency(string message, int cost, bool offerStore, string title)
	{
		string body = message + "\n" + cost + " " + Localize("!!CURRENCY_SOFT", "Coins");
		ShowNotEnough(title, body, "Gold", offerStore);
	}

	/// <summary>
	/// Shows the message once no tutorial is running (at once when none is).
	/// </summary>
	public void ShowMessageAfterTutorial(string title, string body, bool ignoreBackButton = false, PopupButtonCallback callback = null)
	{
		StartCoroutine(ShowAfterTutorial(title, body, ignoreBackButton, callback));
	}

	private IEnumerator ShowAfterTutorial(string title, string body, bool ignoreBackButton, PopupButtonCallback callback)
	{
		while (Singleton<TutorialController>.HasInstance && Singleton<TutorialController>.Instance.IsAnyTutorialActive())
		{
			yield return null;
		}
		ShowMessage(title, body, callback, null, PopupPriority.Normal, ignoreBackButton);
	}

	/// <summary>
	/// The message that the player is short; with offerStore its button opens the store on the
	/// given tab (StoreMain.TabType name).
	/// </summary>
	private void ShowNotEnough(string title, string message, string storeTab, bool offerStore)
	{
		if (offerStore)
		{
			ShowPrompt(title, message, delegate
			{
				Singleton<TopMenuController>.Instance.ShowStore(storeTab);
			}, null, Localize("!!BUTTON_STORE", "Store"), CancelText());
		}
		else
		{
			ShowMessage(title, message);
		}
	}

	private static long HardCurrencyHeld()
	{
		return Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HardCurrency;
	}

	private static string BuyText()
	{
		return Localize("!!BUTTON_BUY", "Buy");
	}

	private static string CancelText()
	{
		return Localize("!!BUTTON_CANCEL", "Cancel");
	}
}
