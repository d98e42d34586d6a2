using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;

/// <summary>
/// The game's in-app purchase manager, on the platform's billing (Unity IAP). It fetches the
/// products of the store packages (StoreData rows with a ProductID) and keeps the list the store
/// last returned, so a product's local price can be looked up by ID. A purchase is only started
/// here: the store's payment goes to the server (KFFIAPManager.VerifyAndAwardPurchase), which
/// grants the package once it accepts the receipt; a declined, cancelled or failed payment grants
/// nothing.
/// </summary>
public class WPIAPManager : KFFIAPManager, IStoreListener
{
	private List<KFFIAPProduct> m_Products = new List<KFFIAPProduct>();

	private IStoreController m_StoreController;

	private bool m_FetchingProducts;

	/// <summary>
	/// GetProductInfoWithCallback calls waiting for the product list, by product ID.
	/// </summary>
	private Dictionary<string, List<Action<KFFIAPProduct>>> m_ProductInfoRequests = new Dictionary<string, List<Action<KFFIAPProduct>>>();

	/// <summary>
	/// A product list arrived (null with an error when the fetch failed).
	/// </summary>
	public event ProductListCallback onReceivedProductData;

	/// <summary>
	/// The server granted a purchase: true for the purchase the player just made, false for an
	/// earlier one that was finished later.
	/// </summary>
	public event Action<bool> onCurrencyRewarded;

	/// <summary>
	/// An earlier, unfinished purchase was sent to the server again: true when it was granted.
	/// </summary>
	public event Action<bool> onIncompletePurchasesCompleteCallback;

	/// <summary>
	/// The manager, made on its own object (kept across scenes) when there is none.
	/// </summary>
	public static new WPIAPManager Instance
	{
		get { return LORNETIASingleton<WPIAPManager>.Instance; }
	}

	/// <summary>
	/// Makes sure the manager is there and listening for purchase results.
	/// </summary>
	public static void Init()
	{
		LORNETIASingleton<WPIAPManager>.GetInstance();
	}

	public override void Awake()
	{
		base.Awake();
		SetProductDataCallback(OnProductDataReceived);
		SetPurchaseProductCallback(OnPurchaseProductResult);
		SetIncompletePurchaseFinishedCallback(OnIncompletePurchaseFinished);
	}

	/// <summary>
	/// The platform store is started with the store's products once the manager is there, so a
	/// purchase offered anywhere can start and unfinished ones are sent to the server again.
	/// </summary>
	protected override void Start()
	{
		base.Start();
		GetAllProductData();
	}

	/// <summary>
	/// The product with this ID from the last product list, or null when it is not known (the
	/// list was not fetched yet or the store does not sell it).
	/// </summary>
	public KFFIAPProduct getProduct(string productId)
	{
		return m_Products.Find(p => p != null && p.productId == productId);
	}

	/// <summary>
	/// Asks the store for the products of every store package. False when there is nothing to
	/// ask for, so no list will come.
	/// </summary>
	public bool GetAllProductData()
	{
		List<string> productIds = new List<string>();
		foreach (StoreData storeData in StoreDataManager.Instance.GetDatabase())
		{
			if (storeData != null && !string.IsNullOrEmpty(storeData.ProductID) && !productIds.Contains(storeData.ProductID))
			{
				productIds.Add(storeData.ProductID);
			}
		}
		return GetProductData(productIds);
	}

	/// <summary>
	/// Starts the store with these products; the list comes to the product data callback. A fetch
	/// already under way is not started again.
	/// </summary>
	public override bool GetProductData(List<string> productids)
	{
		if (m_FetchingProducts)
		{
			return true;
		}
		if (productids == null || productids.Count == 0)
		{
			return false;
		}

		ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		foreach (string productId in productids)
		{
			builder.AddProduct(productId, ProductType.Consumable);
		}
		m_FetchingProducts = true;
		UnityPurchasing.Initialize(this, builder);
		return true;
	}

	/// <summary>
	/// Gives the product with this ID to callback: at once when it is known, else when the product
	/// list arrives (null if the store does not sell it or the list cannot be fetched).
	/// </summary>
	public void GetProductInfoWithCallback(string productId, Action<KFFIAPProduct> callback)
	{
		if (callback == null)
		{
			return;
		}
		KFFIAPProduct product = getProduct(productId);
		if (product != null)
		{
			callback(product);
			return;
		}

		List<Action<KFFIAPProduct>> waiting;
		if (!m_ProductInfoRequests.TryGetValue(productId ?? string.Empty, out waiting))
		{
			waiting = new List<Action<KFFIAPProduct>>();
			m_ProductInfoRequests.Add(productId ?? string.Empty, waiting);
		}
		waiting.Add(callback);

		if (!GetAllProductData())
		{
			AnswerProductInfoRequests();
		}
	}

	/// <summary>
	/// A failed fetch (no list) keeps the products known before.
	/// </summary>
	private void OnProductDataReceived(List<KFFIAPProduct> products, string error)
	{
		if (products != null)
		{
			m_Products = new List<KFFIAPProduct>(products);
		}
		if (onReceivedProductData != null)
		{
			onReceivedProductData(products, error);
		}
		AnswerProductInfoRequests();
	}

	private void AnswerProductInfoRequests()
	{
		Dictionary<string, List<Action<KFFIAPProduct>>> requests = m_ProductInfoRequests;
		m_ProductInfoRequests = new Dictionary<string, List<Action<KFFIAPProduct>>>();
		foreach (KeyValuePair<string, List<Action<KFFIAPProduct>>> request in requests)
		{
			KFFIAPProduct product = getProduct(request.Key);
			foreach (Action<KFFIAPProduct> callback in request.Value)
			{
				callback(product);
			}
		}
	}

	/// <summary>
	/// The store's answer to a purchase, after the server checked the receipt. Only a purchase the
	/// server accepted refreshes the currencies and is reported as rewarded; the player is told of
	/// one that failed (declined, refused or not answered), not of one they cancelled.
	/// </summary>
	private void OnPurchaseProductResult(TransactionResultType resultType, string packageId, string offerId, string productId, string transactionId, string analyticsTransactionId, bool paymentAnalytics)
	{
		if (resultType != TransactionResultType.Succeeded)
		{
			TFUtils.DebugLog("WPIAPManager: purchase of " + productId + " (package " + packageId + ") ended: " + resultType);
			if (resultType != TransactionResultType.Canceled)
			{
				Singleton<SimplePopupController>.Instance.ShowMessage(LORNETIALocalization.Get("!!PURCHASE_FAILED_TITLE"), LORNETIALocalization.Get("!!PURCHASE_FAILED_BODY"));
			}
			return;
		}
		Singleton<CurrencyManager>.Instance.RefreshCurrency(delegate(bool success, Dictionary<string, object> dict)
		{
			if (onCurrencyRewarded != null)
			{
				onCurrencyRewarded(true);
			}
		});
	}

	private void OnIncompletePurchaseFinished(bool wasProcessed, string packageId, string offerId, string transactionId)
	{
		if (wasProcessed)
		{
			Singleton<CurrencyManager>.Instance.RefreshCurrency(delegate(bool success, Dictionary<string, object> dict)
			{
				if (onCurrencyRewarded != null)
				{
					onCurrencyRewarded(false);
				}
			});
		}
		if (onIncompletePurchasesCompleteCallback != null)
		{
			onIncompletePurchasesCompleteCallback(wasProcessed);
		}
	}

	#region Platform store

	/// <summary>
	/// False (nothing bought) while the store is not started or does not sell the product.
	/// </summary>
	protected override bool _PlatformPurchaseProduct(string sProductID, string sPackageID, string sOfferID)
	{
		if (m_StoreController == null)
		{
			return false;
		}
		Product product = m_StoreController.products.WithID(sProductID);
		if (product == null || !product.availableToPurchase)
		{
			return false;
		}
		m_StoreController.InitiatePurchase(product);
		return true;
	}

	/// <summary>
	/// Busy from the start of a purchase until the server has answered for it.
	/// </summary>
	protected override bool _PlatformIsBusy()
	{
		return PurchaseInProgress;
	}

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		m_StoreController = controller;
		m_FetchingProducts = false;

		List<KFFIAPProduct> products = new List<KFFIAPProduct>();
		foreach (Product product in controller.products.all)
		{
			products.Add(ToKFFProduct(product));
		}
		if (m_GetProductDataCallback != null)
		{
			m_GetProductDataCallback(products, null);
		}

		// Purchases paid for before but never granted are sent to the server again, once there is
		// a session to send them with.
		if (IncompletePurchaseCount > 0 && Singleton<SessionManager>.HasInstance)
		{
			ProcessIncompletePurchase();
		}
	}

	public void OnInitializationFailed(InitializationFailureReason error)
	{
		m_FetchingProducts = false;
		if (m_GetProductDataCallback != null)
		{
			m_GetProductDataCallback(null, error.ToString());
		}
	}

	/// <summary>
	/// The store took the player's payment: the receipt goes to the server, which grants the
	/// package. A payment that matches no purchase started here stays pending in the store.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		if (getCurrentPurchase() == null || e == null || e.purchasedProduct == null || !e.purchasedProduct.hasReceipt)
		{
			return PurchaseProcessingResult.Pending;
		}
		VerifyAndAwardPurchase(e.purchasedProduct.receipt, e.purchasedProduct.transactionID, string.Empty);
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
	{
		if (p == PurchaseFailureReason.UserCancelled)
		{
			OnPurchaseCancelled(p.ToString());
		}
		else
		{
			OnPurchaseFailed(p.ToString());
		}
	}

	/// <summary>
	/// The price in cents is the store's local price; the US price is the package's PriceInUSD.
	/// </summary>
	private static KFFIAPProduct ToKFFProduct(Product product)
	{
		KFFIAPProduct kffProduct = new KFFIAPProduct();
		kffProduct.productId = product.definition.id;
		kffProduct.currencyCode = product.metadata.isoCurrencyCode;
		kffProduct.priceInCents = (int)Math.Round(product.metadata.localizedPrice * 100m);
		kffProduct.priceFormatted = product.metadata.localizedPriceString;

		StoreData storeData = StoreDataManager.Instance.GetDatabase().Find(s => s != null && s.ProductID == kffProduct.productId);
		kffProduct.priceInCentsUsd = storeData != null ? storeData.PriceInUSD : 0;
		if (string.IsNullOrEmpty(kffProduct.priceFormatted) && storeData != null)
		{
			kffProduct.priceFormatted = "$" + (storeData.PriceInUSD / 100f).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
		}
		return kffProduct;
	}

	#endregion
}
