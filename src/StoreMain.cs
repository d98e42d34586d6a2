using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The store screen. Its tabs list the offers running now (Offers), the real-money currency packs
/// (Cash: store packages with a product ID that no offer sells) and the currency exchanges (Gold:
/// packages paid in another currency). A clicked tile opens its confirm modal (StoreConfirmModals);
/// a confirmed pack or offer is bought through WPIAPManager, whose purchase is granted by the
/// server only once the platform store has been paid, and a confirmed exchange is asked of the
/// server (CurrencyManager.ConvertCurrency); an exchange the player cannot pay offers a cash pack
/// instead (StorePackOfferPopup). The screen info's "tab" (a TabType) picks the first tab. The
/// store is reached through Singleton&lt;StoreMain&gt;, which may hand out a store that is not the
/// one pushed: every StoreMain answers IsShown and OnClickTab for the store on the stack.
/// </summary>
public class StoreMain : UIScreen
{
	/// <summary>
	/// The store's tabs. The values from 1 match the modals of StoreConfirmModals.
	/// </summary>
	public enum TabType
	{
		None,
		Offers,
		Cash,
		Gold
	}

	/// <summary>
	/// The tile that sells a grab bag (a StoreOfferTile), also used by other screens' sell panels.
	/// </summary>
	public GameObject GrabBagPrefab;

	public GameObject OfferTilePrefab;

	public GameObject CashTilePrefab;

	public GameObject GoldTilePrefab;

	/// <summary>
	/// The offer wall's tile (StoreCompleteOfferTile), made after the offers.
	/// </summary>
	public GameObject CompleteOfferTilePrefab;

	/// <summary>
	/// Where the current tab's tiles are made.
	/// </summary>
	public Transform TileGrid;

	/// <summary>
	/// The selected look of each tab's button, in TabType order from Offers.
	/// </summary>
	public GameObject[] TabSelectedObjects;

	private const string HARD_CURRENCY_ID = "HardCurrency";

	/// <summary>
	/// The store on the UI stack, from its push until its pop.
	/// </summary>
	private static StoreMain sShownStore;

	private TabType m_CurrentTab = TabType.None;

	private bool m_Shown;

	private bool m_WaitingForProducts;

	private readonly List<GameObject> m_Tiles = new List<GameObject>();

	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		m_Shown = true;
		sShownStore = this;
		WPIAPManager.Init();
		WPIAPManager.Instance.onReceivedProductData += OnReceivedProductData;

		TabType tab = TabType.Offers;
		if (info != null && info.KeyExists("tab"))
		{
			tab = info.TryGet<TabType>("tab");
		}
		ShowTab(tab);

		yield return base.PushRoutine(info);
	}

	public override IEnumerator PopRoutine()
	{
		m_Shown = false;
		if (sShownStore == this)
		{
			sShownStore = null;
		}
		if (LORNETIASingleton<WPIAPManager>.HasInstance)
		{
			WPIAPManager.Instance.onReceivedProductData -= OnReceivedProductData;
		}
		yield return base.PopRoutine();
	}

	/// <summary>
	/// True from the screen's push until its pop.
	/// </summary>
	public bool IsShown()
	{
		return ShownStore() != null;
	}

	/// <summary>
	/// True while the store is up and not hidden under another screen.
	/// </summary>
	public bool IsStoreMenuActive()
	{
		StoreMain store = ShownStore();
		return store != null && store.gameObject.activeInHierarchy;
	}

	/// <summary>
	/// Shows the tab of this name (a TabType name, any case); an unknown name does nothing.
	/// </summary>
	public void OnClickTab(string tabName)
	{
		TabType tab;
		StoreMain store = ShownStore() ?? this;
		if (string.IsNullOrEmpty(tabName) || !Enum.TryParse(tabName, true, out tab) || tab == TabType.None)
		{
			return;
		}
		store.ShowTab(tab);
	}

	private StoreMain ShownStore()
	{
		if (m_Shown)
		{
			return this;
		}
		return sShownStore != null && sShownStore.m_Shown ? sShownStore : null;
	}

	/// <summary>
	/// Opens the confirm modal of this offer; an offer that is not known or not on sale now is
	/// reported to the player instead.
	/// </summary>
	public void OpenOfferModal(string offerId)
	{
		OffersData offer = OffersDataManager.Instance.GetData(offerId, true);
		if (offer == null || !offer.IsFullyActive())
		{
			ShowNoProducts();
			return;
		}
		Singleton<StoreConfirmModals>.Instance.Show(TabType.Offers, OnConfirmOffer, offer, GetProduct(offer.HardCurrencyPackageID));
	}

	/// <summary>
	/// The time from now (server time) to end, split into days, hours, minutes and seconds; false,
	/// with all of them 0, once end has passed.
	/// </summary>
	public static bool GetTimeLeft(DateTime end, out int days, out int hours, out int minutes, out int seconds)
	{
		TimeSpan left = end - TFUtils.ServerTimeUtc;
		if (left.Ticks <= 0)
		{
			days = 0;
			hours = 0;
			minutes = 0;
			seconds = 0;
			return false;
		}
		days = left.Days;
		hours = left.Hours;
		minutes = left.Minutes;
		seconds = left.Seconds;
		return true;
	}

	/// <summary>
	/// Puts sprite in image (hidden when null), fitted inside the size the image had the first
	/// time it was given one (kept in originalSizes) with the sprite's proportions.
	/// </summary>
	public static void SetSprite(Image image, Sprite sprite, ref Dictionary<Image, Vector2> originalSizes)
	{
		if (image == null)
		{
			return;
		}
		RememberSize(image, originalSizes);
		image.sprite = sprite;
		image.enabled = sprite != null;
		FitToSprite(image, originalSizes);
	}

	/// <summary>
	/// Loads a picture into image with loadSpriteFunction (e.g. RewardEntry.LoadItemTextureToImage)
	/// and, once it is there, fits it like SetSprite.
	/// </summary>
	public static void LoadSpriteToImage(Image image, Action<Image, Action<string, Texture, object>, object> loadSpriteFunction, ref Dictionary<Image, Vector2> originalSizes)
	{
		if (image == null || loadSpriteFunction == null)
		{
			return;
		}
		Dictionary<Image, Vector2> sizes = originalSizes;
		RememberSize(image, sizes);
		loadSpriteFunction(image, delegate(string textureName, Texture texture, object param)
		{
			if (image != null)
			{
				image.enabled = image.sprite != null;
				FitToSprite(image, sizes);
			}
		}, null);
	}

	private static void RememberSize(Image image, Dictionary<Image, Vector2> originalSizes)
	{
		RectTransform rect = image.transform as RectTransform;
		if (originalSizes != null && rect != null && !originalSizes.ContainsKey(image))
		{
			originalSizes.Add(image, rect.sizeDelta);
		}
	}

	private static void FitToSprite(Image image, Dictionary<Image, Vector2> originalSizes)
	{
		RectTransform rect = image.transform as RectTransform;
		Vector2 size;
		if (rect == null || image.sprite == null || originalSizes == null || !originalSizes.TryGetValue(image, out size))
		{
			return;
		}
		Rect spriteRect = image.sprite.rect;
		if (spriteRect.width <= 0f || spriteRect.height <= 0f || size.x <= 0f || size.y <= 0f)
		{
			return;
		}
		float scale = Mathf.Min(size.x / spriteRect.width, size.y / spriteRect.height);
		rect.sizeDelta = new Vector2(spriteRect.width * scale, spriteRect.height * scale);
	}

	private void ShowTab(TabType tab)
	{
		if (tab == TabType.None)
		{
			tab = TabType.Offers;
		}
		m_CurrentTab = tab;

		if (TabSelectedObjects != null)
		{
			for (int i = 0; i < TabSelectedObjects.Length; i++)
			{
				if (TabSelectedObjects[i] != null)
				{
					TabSelectedObjects[i].SetActive(i == (int)tab - 1);
				}
			}
		}

		foreach (GameObject tile in m_Tiles)
		{
			if (tile != null)
			{
				Destroy(tile);
			}
		}
		m_Tiles.Clear();

		switch (tab)
		{
		case TabType.Offers:
			MakeOfferTiles();
			break;
		case TabType.Cash:
			MakeCashTiles();
			break;
		case TabType.Gold:
			MakeGoldTiles();
			break;
		}
	}

	private void MakeOfferTiles()
	{
		foreach (OffersData offer in OffersDataManager.Instance.GetDatabase())
		{
			if (offer == null || !offer.IsFullyActive())
			{
				continue;
			}
			StoreOfferTile tile = MakeTile<StoreOfferTile>(OfferTilePrefab, offer.ID);
			if (tile != null)
			{
				tile.Setup(OnProcessTile, m_Tiles.Count - 1, offer);
			}
		}
		StoreCompleteOfferTile offerWall = MakeTile<StoreCompleteOfferTile>(CompleteOfferTilePrefab, CompleteOfferTilePrefab != null ? CompleteOfferTilePrefab.name : null);
		if (offerWall != null)
		{
			offerWall.Setup(OnProcessTile, m_Tiles.Count - 1);
		}
	}

	/// <summary>
	/// The packs show the store's local price once the product list is known, the US price till
	/// then (the list is asked for, and the tab is made again when it comes).
	/// </summary>
	private void MakeCashTiles()
	{
		bool missingProduct = false;
		foreach (StoreData storeData in StoreDataManager.Instance.GetDatabase())
		{
			if (storeData == null || string.IsNullOrEmpty(storeData.ProductID) || IsOfferPackage(storeData.ID))
			{
				continue;
			}
			StoreCashTile tile = MakeTile<StoreCashTile>(CashTilePrefab, storeData.ID);
			if (tile == null)
			{
				continue;
			}
			KFFIAPProduct product = WPIAPManager.Instance.getProduct(storeData.ProductID);
			missingProduct |= product == null;
			string price = product != null ? product.priceFormatted : "$" + (storeData.PriceInUSD / 100f).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
			tile.Setup(OnProcessTile, m_Tiles.Count - 1, storeData.ID, storeData.PackageImage, storeData.ProductID, storeData.Name, price, price,
				storeData.CurrencyCountTo, false, false, false, 0, DateTime.MaxValue, product, storeData.PriceInUSD, storeData.PriceInUSD);
		}

		if (missingProduct && !m_WaitingForProducts)
		{
			m_WaitingForProducts = WPIAPManager.Instance.GetAllProductData();
		}
	}

	private void MakeGoldTiles()
	{
		foreach (StoreData storeData in StoreDataManager.Instance.GetDatabase())
		{
			if (storeData == null || !string.IsNullOrEmpty(storeData.ProductID) || string.IsNullOrEmpty(storeData.CurrencyConvertFrom) || IsOfferPackage(storeData.ID))
			{
				continue;
			}
			StoreGoldTile tile = MakeTile<StoreGoldTile>(GoldTilePrefab, storeData.ID);
			if (tile != null)
			{
				tile.SetupForConversionItem(OnProcessTile, m_Tiles.Count - 1, storeData.ID, storeData.PackageImage, storeData.CurrencyCountTo,
					storeData.CurrencyCountFrom, 0f, storeData.CurrencyConvertFrom, storeData.CurrencyConvertTo);
			}
		}
	}

	/// <summary>
	/// A copy of the tile prefab in the grid, named after what it sells.
	/// </summary>
	private T MakeTile<T>(GameObject prefab, string tileName) where T : StoreTile
	{
		if (prefab == null || TileGrid == null)
		{
			return null;
		}
		GameObject tileObject = TileGrid.InstantiateAsChild(prefab);
		T tile = tileObject != null ? tileObject.GetComponent<T>() : null;
		if (tile == null)
		{
			if (tileObject != null)
			{
				Destroy(tileObject);
			}
			return null;
		}
		tileObject.name = tileName;
		m_Tiles.Add(tileObject);
		return tile;
	}

	private static bool IsOfferPackage(string packageId)
	{
		return OffersDataManager.Instance.GetDatabase().Exists(o => o != null && o.HardCurrencyPackageID == packageId);
	}

	private void OnReceivedProductData(List<KFFIAPProduct> products, string error)
	{
		m_WaitingForProducts = false;
		if (this != null && m_Shown && m_CurrentTab == TabType.Cash && products != null)
		{
			ShowTab(TabType.Cash);
		}
	}

	private void OnProcessTile(StoreTile tile)
	{
		StoreConfirmModals modals = Singleton<StoreConfirmModals>.Instance;
		StoreCashTile cashTile = tile as StoreCashTile;
		if (cashTile != null)
		{
			modals.Show(TabType.Cash, OnConfirmCash, cashTile, cashTile.itemData);
			return;
		}
		StoreGoldTile goldTile = tile as StoreGoldTile;
		if (goldTile != null)
		{
			if (CanPay(goldTile))
			{
				modals.Show(TabType.Gold, OnConfirmGold, goldTile);
			}
			return;
		}
		StoreOfferTile offerTile = tile as StoreOfferTile;
		if (offerTile != null && offerTile.offersData != null)
		{
			modals.Show(TabType.Offers, OnConfirmOffer, offerTile, GetProduct(offerTile.offersData.HardCurrencyPackageID));
		}
		else if (offerTile != null && offerTile.grabBagInfo != null)
		{
			ScreenInfo info = new ScreenInfo();
			info.Add("grabbag", offerTile.grabBagInfo);
			Singleton<UIManager>.Instance.QueuePush("frontEnd_grabBag", info);
		}
	}

	private void OnConfirmCash(bool confirmed, object param)
	{
		StoreCashTile cashTile = param as StoreCashTile;
		if (confirmed && cashTile != null)
		{
			Purchase(StoreDataManager.Instance.GetData(cashTile.packageID, true), string.Empty);
		}
	}

	/// <summary>
	/// True when the player holds what the exchange costs. Otherwise the player is told: a
	/// shortfall of cash offers the cash pack that covers it (bought, the exchange is offered
	/// again), any other currency is named in a message.
	/// </summary>
	private bool CanPay(StoreGoldTile goldTile)
	{
		StoreData storeData = StoreDataManager.Instance.GetData(goldTile.packageID, true);
		if (storeData == null)
		{
			return false;
		}
		int held = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(storeData.CurrencyConvertFrom);
		if (held >= storeData.CurrencyCountFrom)
		{
			return true;
		}
		if (storeData.CurrencyConvertFrom == HARD_CURRENCY_ID)
		{
			StorePackOfferPopup.ShowCashPackOffer(storeData.CurrencyCountFrom - held, LORNETIALocalization.Get("!!CURRENCY_CASH_ACCESS_STORE"),
				delegate { OnProcessTile(goldTile); }, new WPAnalyticsManager.ProposalContext(WPAnalyticsManager.ProposalLocationType.store, "store"), null);
		}
		else
		{
			CurrencyData currency = CurrencyDataManager.Instance.GetData(storeData.CurrencyConvertFrom, true);
			Singleton<SimplePopupController>.Instance.ShowMessage(string.Empty, LORNETIALocalization.Get("!!NOT_ENOUGH_CURRENCY") + "\n" +
				storeData.CurrencyCountFrom + " " + (currency != null ? currency.CurrencyName : storeData.CurrencyConvertFrom));
		}
		return false;
	}

	private void OnConfirmGold(bool confirmed, object param)
	{
		StoreGoldTile goldTile = param as StoreGoldTile;
		if (confirmed && goldTile != null)
		{
			Singleton<CurrencyManager>.Instance.ConvertCurrency(goldTile.packageID);
		}
	}

	/// <summary>
	/// param is the offer's tile, or the offer itself when the modal was opened by OpenOfferModal.
	/// </summary>
	private void OnConfirmOffer(bool confirmed, object param)
	{
		if (!confirmed)
		{
			return;
		}
		StoreOfferTile offerTile = param as StoreOfferTile;
		OffersData offer = offerTile != null ? offerTile.offersData : param as OffersData;
		if (offer != null)
		{
			Purchase(StoreDataManager.Instance.GetData(offer.HardCurrencyPackageID, true), offer.ID);
		}
	}

	/// <summary>
	/// Starts the real-money purchase of a package (for an offer when offerId is set); the player is
	/// told when it cannot start. Nothing is granted here.
	/// </summary>
	private void Purchase(StoreData storeData, string offerId)
	{
		if (storeData == null || string.IsNullOrEmpty(storeData.ProductID))
		{
			ShowNoProducts();
			return;
		}
		WPIAPManager manager = WPIAPManager.Instance;
		if (!manager.PurchaseProduct(storeData.ProductID, storeData.ID, offerId, manager.getProduct(storeData.ProductID)))
		{
			ShowNoProducts();
		}
	}

	private static KFFIAPProduct GetProduct(string packageId)
	{
		StoreData storeData = StoreDataManager.Instance.GetData(packageId, true);
		if (storeData == null || string.IsNullOrEmpty(storeData.ProductID))
		{
			return null;
		}
		return WPIAPManager.Instance.getProduct(storeData.ProductID);
	}

	private static void ShowNoProducts()
	{
		Singleton<SimplePopupController>.Instance.ShowMessage(LORNETIALocalization.Get("!!PURCHASE_NO_PRODUCTS_TITLE"), LORNETIALocalization.Get("!!PURCHASE_NO_PRODUCTS_BODY"));
	}
}
