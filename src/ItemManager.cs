using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Makes the tile that shows a reward under a parent object: a poster tile for posters and
/// badges, a token tile for tokens, a skin tile for skins and a currency tile for currencies.
/// The tile prefabs are set on the manager or, when left empty, loaded from UIPrefabs.
/// </summary>
public class ItemManager : Singleton<ItemManager>
{
	public GameObject PosterTilePrefab;
	public GameObject TokenTilePrefab;
	public GameObject CurrencyTilePrefab;
	public GameObject SkinTilePrefab;

	/// <summary>
	/// Makes the reward's tile under parent and returns it (null for a reward without an item or
	/// without a tile prefab). Posters and badges show in posterTileMode, with their training
	/// points when showTechPoint is set; currencies show in currencyTileMode. With
	/// showCategoryIcon a poster, badge or token tile also gets the small icon of its kind.
	/// </summary>
	public GameObject PopulateItemPanel(GameObject parent, RewardEntry entry, PosterTileMode posterTileMode, CurrencyTileScript.TileMode currencyTileMode, bool showTechPoint = true, bool showCategoryIcon = true)
	{
		if (parent == null || entry == null || entry.ItemRewarded == null)
		{
			return null;
		}
		InventoryItem item = entry.ItemRewarded;
		GameObject tile = null;
		Sprite categoryIcon = null;
		SharedSpritesHolder sprites = Singleton<SharedSpritesHolder>.Instance;
		switch (item.ItemType)
		{
			case InventoryItemType.Poster:
			case InventoryItemType.Badge:
			{
				tile = parent.InstantiateAsChild(Prefab(PosterTilePrefab, "frontEnd_poster_tile"));
				PosterTileScript poster = tile != null ? tile.GetComponent<PosterTileScript>() : null;
				if (poster != null)
				{
					poster.TileMode = posterTileMode;
					poster.Populate(entry);
					poster.SetTechPoint(showTechPoint && item.Poster != null ? item.Poster.TrainingPoint : 0);
				}
				categoryIcon = item.ItemType == InventoryItemType.Poster ? sprites.MapRewardPosterIcon : sprites.MapRewardBadgeIcon;
				break;
			}
			case InventoryItemType.Token:
			{
				tile = parent.InstantiateAsChild(Prefab(TokenTilePrefab, "frontEnd_token_tile"));
				TokenTileScript token = tile != null ? tile.GetComponent<TokenTileScript>() : null;
				if (token != null)
				{
					token.Populate(item.Token, entry.GetItemCount());
				}
				categoryIcon = sprites.MapRewardTokenIcon;
				break;
			}
			case InventoryItemType.Skin:
			{
				tile = parent.InstantiateAsChild(Prefab(SkinTilePrefab, "frontEnd_skin_tile"));
				SkinTileScript skin = tile != null ? tile.GetComponent<SkinTileScript>() : null;
				if (skin != null)
				{
					skin.Populate(entry);
				}
				break;
			}
			case InventoryItemType.Currency:
			{
				tile = parent.InstantiateAsChild(Prefab(CurrencyTilePrefab, "frontEnd_currency_tile"));
				CurrencyTileScript currency = tile != null ? tile.GetComponent<CurrencyTileScript>() : null;
				if (currency != null)
				{
					currency.Populate(entry, currencyTileMode);
				}
				break;
			}
		}

		if (tile != null && showCategoryIcon && categoryIcon != null)
		{
			GameObject iconObject = new GameObject("CategoryIcon");
			iconObject.transform.SetParent(tile.transform, false);
			Image icon = iconObject.AddComponent<Image>();
			icon.sprite = categoryIcon;
		}
		return tile;
	}

	private static GameObject Prefab(GameObject assigned, string shortName)
	{
		return assigned != null ? assigned : UIPrefabs.GetPrefab(shortName);
	}
}
