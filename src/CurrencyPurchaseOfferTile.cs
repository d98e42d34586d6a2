/// <summary>
/// Offer wall tile: Setup starts loading the offer wall and sets the initial enabled state, and a
/// click opens the offer wall. While enabled, the tile listens to the ads manager's load-state
/// changes so that it is enabled only when an offer is loaded.
/// </summary>
public class CurrencyPurchaseOfferTile : CurrencyPurchaseAdTile
{
	protected override void Setup ()
	{
		base.Setup ();
		LORNETIASingleton<WPAdsManager>.Instance.LoadOfferWall ();
		UpdateOfferButton ();
	}

	public override void TileClicked ()
	{
		LORNETIASingleton<WPAdsManager>.Instance.ShowOfferWall ();
	}

	public override void OnEnable ()
	{
		WPAdsManager instance = LORNETIASingleton<WPAdsManager>.Instance;
		if ((UnityEngine.Object)instance != (UnityEngine.Object)null)
		{
			// Unity calls OnEnable before Start, so this handler can fire before Setup has found
			// the button; EnableButton's null checks cover that.
			instance.OnLoadStateChange += UpdateOfferButton;
		}
	}

	public override void OnDisable ()
	{
		WPAdsManager instance = LORNETIASingleton<WPAdsManager>.GetInstance ();
		if ((UnityEngine.Object)instance != (UnityEngine.Object)null)
		{
			// Unsubscribes the handler added in OnEnable, so a disabled tile stops reacting to
			// load-state changes.
			instance.OnLoadStateChange -= UpdateOfferButton;
		}
	}

	private void UpdateOfferButton ()
	{
		EnableButton (LORNETIASingleton<WPAdsManager>.Instance.isOfferLoaded ());
	}
}
