using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One kind of item a reward or inventory entry holds, pointing at its data row: a poster, a
/// token, a badge, a currency or a skin. ItemType tells which of the rows is set.
/// </summary>
public class InventoryItem
{
	public InventoryItemType ItemType { get; private set; }

	public PosterData Poster { get; private set; }

	public TokenData Token { get; private set; }

	public CurrencyData Currency { get; private set; }

	public SkinData Skin { get; private set; }

	/// <summary>
	/// For a poster won from the gacha, how the gacha shows it (sticker and display tier); null
	/// otherwise.
	/// </summary>
	public GachaWrestlerPoster WrestlerPoster { get; set; }

	/// <summary>
	/// For a badge reward, the badge itself at the level it dropped at.
	/// </summary>
	public BadgeItem Badge { get; private set; }

	/// <summary>
	/// The container tier the reward shows in (a WrestlerTier: bronze, silver, gold), or -1 for a
	/// reward shown without a tier.
	/// </summary>
	public int Tier { get; set; } = -1;

	/// <summary>
	/// The star count of the row: the poster's, token's or badge's rarity; 0 for other items.
	/// </summary>
	public int Rarity
	{
		get
		{
			switch (ItemType)
			{
				case InventoryItemType.Poster:	return Poster != null ? Poster.Rarity : 0;
				case InventoryItemType.Token:	return Token != null ? Token.Rarity : 0;
				case InventoryItemType.Badge:	return Badge != null && Badge.Form != null ? Badge.Form.Rarity : 0;
			}
			return 0;
		}
	}

	/// <summary>
	/// For a poster reward, what it became: a new wrestler, a fusion or training points.
	/// </summary>
	public PosterUsageType PosterUsage { get; set; }

	/// <summary>
	/// The player's amount of this item after the reward, as the server reported it.
	/// </summary>
	public int Balance { get; set; }

	public InventoryItem(PosterData poster)
	{
		ItemType = InventoryItemType.Poster;
		Poster = poster;
	}

	/// <summary>
	/// A badge reward; a drop level of 1 or more sets the badge's level (capped at its max),
	/// otherwise it is level 1.
	/// </summary>
	public InventoryItem(BadgeData badge, int dropLevel)
	{
		ItemType = InventoryItemType.Badge;
		Badge = new BadgeItem(badge);
		if (dropLevel >= 1 && badge != null)
		{
			Badge.BadgeLevel = Math.Min(dropLevel, Math.Max(1, badge.MaxLevel));
		}
	}

	public InventoryItem(TokenData token)
	{
		ItemType = InventoryItemType.Token;
		Token = token;
	}

	public InventoryItem(CurrencyData currency)
	{
		ItemType = InventoryItemType.Currency;
		Currency = currency;
	}

	public InventoryItem(SkinData skin)
	{
		ItemType = InventoryItemType.Skin;
		Skin = skin;
	}

	/// <summary>
	/// A currency item of this category.
	/// </summary>
	public bool IsCurrencyCategory(CurrencyCategoryEnum category)
	{
		return ItemType == InventoryItemType.Currency && Currency != null && Currency.CurrencyCategory == category;
	}

	/// <summary>
	/// Shows the item's picture in the image: the poster, token, currency or skin icon texture, or
	/// the badge's texture, loaded by name. The callback gets (name, texture, param) when the
	/// texture is in, or (null, null, param) for an item without a picture.
	/// </summary>
	public void LoadItemTextureToImage(Image image, Action<string, Texture, object> loadTextureCallback = null, object loadTextureCallbackParam = null)
	{
		if (image == null)
		{
			return;
		}
		string textureName = null;
		switch (ItemType)
		{
			case InventoryItemType.Poster:		textureName = Poster != null ? Poster.PosterTexture : null; break;
			case InventoryItemType.Token:		textureName = Token != null ? Token.TokenTexture : null; break;
			case InventoryItemType.Currency:	textureName = Currency != null ? Currency.IconTexture : null; break;
			case InventoryItemType.Badge:		textureName = Badge != null && Badge.Form != null ? Badge.Form.BadgeTexture : null; break;
			case InventoryItemType.Skin:		textureName = Skin != null ? Skin.SkinIcon : null; break;
		}
		if (string.IsNullOrEmpty(textureName))
		{
			if (loadTextureCallback != null)
			{
				loadTextureCallback(null, null, loadTextureCallbackParam);
			}
			return;
		}
		LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(textureName, image, null, loadTextureCallback, false, true, loadTextureCallbackParam, false);
	}

	/// <summary>
	/// The ID of the row, or empty for an item with none.
	/// </summary>
	public string GetItemID()
	{
		switch (ItemType)
		{
			case InventoryItemType.Poster:		return Poster.ID;
			case InventoryItemType.Token:		return Token.ID;
			case InventoryItemType.Badge:		return Badge.Form != null ? Badge.Form.ID : string.Empty;
			case InventoryItemType.Currency:	return Currency.ID;
			case InventoryItemType.Skin:		return Skin.ID;
		}
		return string.Empty;
	}

	/// <summary>
	/// The row's name, or empty for an item with none.
	/// </summary>
	public string GetItemName()
	{
		switch (ItemType)
		{
			case InventoryItemType.Poster:		return Poster.Name;
			case InventoryItemType.Token:		return Token.Name;
			case InventoryItemType.Badge:		return Badge.Form != null ? Badge.Form.Name : string.Empty;
			case InventoryItemType.Currency:	return Currency.Name;
			case InventoryItemType.Skin:		return Skin.SkinName;
		}
		return string.Empty;
	}
}
