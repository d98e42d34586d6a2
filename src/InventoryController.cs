using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The inventory grid (frontEnd_inventory_grid): one tile per item of a category (loot tokens,
/// posters, tokens or consumables), with a drop-down to switch category. It is pushed with
/// "inventoryType" (an InventoryType), "inventoryTitle" and, for posters, "inventoryData" (the
/// list of InventoryPosterData). Clicking a tile opens the item's modal.
/// </summary>
public class InventoryController : UIScreen
{
	public Transform TileGrid;
	public GameObject TilePrefab;

	/// <summary>
	/// Where the drop-down's entries (InventoryDropDownItem) are made, one per category.
	/// </summary>
	public Transform DropDownRoot;
	public GameObject DropDownItemPrefab;
	public UITweenController DropDownShowTween;
	public UITweenController DropDownHideTween;

	/// <summary>
	/// The category shown; set it and call Populate(true) to switch.
	/// </summary>
	public InventoryType currentInventoryType = InventoryType.Loot;

	private List<InventoryPosterData> mPosterData;
	private bool mDropDownBuilt;

	/// <summary>
	/// The title of the category shown, for the title bar.
	/// </summary>
	public string InventoryTitle { get; private set; }

	public override IEnumerator PushRoutine(ScreenInfo info)
	{
		if (info != null && info.KeyExists("inventoryType"))
		{
			currentInventoryType = info.TryGet<InventoryType>("inventoryType");
		}
		mPosterData = info != null ? info.TryGet<List<InventoryPosterData>>("inventoryData") : null;
		Populate(false);
		string title = info != null ? info.TryGet<string>("inventoryTitle") : null;
		if (!string.IsNullOrEmpty(title))
		{
			InventoryTitle = title;
		}
		BuildDropDown();
		return base.PushRoutine(info);
	}

	/// <summary>
	/// Back on top (after a modal): the counts may have changed, so the tiles are made again.
	/// </summary>
	public override void OnFocus()
	{
		base.OnFocus();
		Populate(true);
	}

	/// <summary>
	/// The category's name in the current language.
	/// </summary>
	public string GetInventoryTypeText(InventoryType type)
	{
		switch (type)
		{
			case InventoryType.Loot:		return LORNETIALocalization.Get("!!GEM_LOOT");
			case InventoryType.Posters:		return LORNETIALocalization.Get("!!POSTERS");
			case InventoryType.Tokens:		return LORNETIALocalization.Get("!!TOKENS");
			case InventoryType.Consumables:	return LORNETIALocalization.Get("!!CONSUMABLES");
		}
		return string.Empty;
	}

	/// <summary>
	/// Makes the tiles of the current category again. With refresh the poster list is read again
	/// from the player's inventory (it was given at push otherwise).
	/// </summary>
	public void Populate(bool refresh)
	{
		InventoryTitle = GetInventoryTypeText(currentInventoryType);
		if (refresh || mPosterData == null)
		{
			mPosterData = InventoryPosterData.GetAvailablePosters();
		}
		if (TileGrid == null)
		{
			return;
		}
		TileGrid.DestroyAllChildren();

		WPResourceData resources = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData;
		switch (currentInventoryType)
		{
			case InventoryType.Loot:
			case InventoryType.Consumables:
				foreach (KeyValuePair<string, CodeStage.AntiCheat.ObscuredTypes.ObscuredInt> pair in resources.CurrencyInventory)
				{
					int amount = pair.Value;
					CurrencyData currency = CurrencyDataManager.Instance.GetData(pair.Key, true);
					if (amount > 0 && currency != null && !currency.isHidden && IsInCategory(currency, currentInventoryType))
					{
						InventoryTileScript tile = MakeTile();
						if (tile != null)
						{
							tile.Populate(currency, amount, OnClickTile);
						}
					}
				}
				break;
			case InventoryType.Posters:
				foreach (InventoryPosterData poster in mPosterData)
				{
					InventoryTileScript tile = MakeTile();
					if (tile != null)
					{
						tile.Populate(poster, OnClickTile);
					}
				}
				break;
			case InventoryType.Tokens:
				foreach (KeyValuePair<TokenData, int> pair in resources.Tokens)
				{
					if (pair.Value > 0)
					{
						InventoryTileScript tile = MakeTile();
						if (tile != null)
						{
							tile.Populate(pair.Key, pair.Value, OnClickTile);
						}
					}
				}
				break;
		}
	}

	/// <summary>
	/// Opens the drop-down of categories.
	/// </summary>
	public void OnClickDropDown()
	{
		if (DropDownShowTween != null)
		{
			DropDownShowTween.Play();
		}
	}

	/// <summary>
	/// Loot shows the tokens that open things (gacha, grab bags, fight cards) and health packs;
	/// consumables the consumables' counts.
	/// </summary>
	private static bool IsInCategory(CurrencyData currency, InventoryType type)
	{
		if (type == InventoryType.Consumables)
		{
			return currency.CurrencyCategory == CurrencyCategoryEnum.Consumable;
		}
		switch (currency.CurrencyCategory)
		{
			case CurrencyCategoryEnum.GachaToken:
			case CurrencyCategoryEnum.HealthPack:
			case CurrencyCategoryEnum.BagToken:
			case CurrencyCategoryEnum.FightCardToken:
				return true;
		}
		return false;
	}

	private InventoryTileScript MakeTile()
	{
		GameObject tileObject = TilePrefab != null ? TileGrid.InstantiateAsChild(TilePrefab) : null;
		return tileObject != null ? tileObject.GetComponent<InventoryTileScript>() : null;
	}

	private void OnClickTile(InventoryTileScript tile)
	{
		InventoryPosterData poster = tile.data as InventoryPosterData;
		if (poster != null)
		{
			InventoryModalsScript.ShowPoster(poster);
			return;
		}
		TokenData token = tile.data as TokenData;
		if (token != null)
		{
			InventoryModalsScript.ShowToken(token, tile.quantity);
			return;
		}
		CurrencyData currency = tile.data as CurrencyData;
		// A bag token is an unopened grab bag: the bag that opens with it shows.
		GrabBagData bag = currency != null && currency.CurrencyCategory == CurrencyCategoryEnum.BagToken
			? GrabBagDataManager.Instance.GetDatabase().Find(data => data.Curency == currency) : null;
		if (bag != null)
		{
			GrabBag held = new GrabBag();
			held.Populate(bag.ID, bag, tile.quantity);
			InventoryModalsScript.ShowGrabBag(held, tile.quantity);
		}
		else if (currency != null)
		{
			InventoryModalsScript.ShowLoot(currency, tile.quantity);
		}
	}

	/// <summary>
	/// Makes the drop-down's entries once, one per category (consumables only while that feature
	/// is on).
	/// </summary>
	private void BuildDropDown()
	{
		if (mDropDownBuilt || DropDownRoot == null || DropDownItemPrefab == null)
		{
			return;
		}
		mDropDownBuilt = true;
		foreach (InventoryType type in Enum.GetValues(typeof(InventoryType)))
		{
			if (type == InventoryType.Consumables && !Singleton<UIManager>.Instance.Consumable_r11_Active)
			{
				continue;
			}
			GameObject itemObject = DropDownRoot.InstantiateAsChild(DropDownItemPrefab);
			InventoryDropDownItem item = itemObject != null ? itemObject.GetComponent<InventoryDropDownItem>() : null;
			if (item != null)
			{
				item.Populate(type);
			}
		}
	}
}
