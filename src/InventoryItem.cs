using System;

/// <summary>
/// One kind of item a reward or inventory entry holds, pointing at its data row: a poster, a
/// token, a badge or a currency. ItemType tells which of the rows is set.
/// </summary>
public class InventoryItem
{
	public InventoryItemType ItemType { get; private set; }

	public PosterData Poster { get; private set; }

	public TokenData Token { get; private set; }

	public CurrencyData Currency { get; private set; }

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
		}
		return string.Empty;
	}
}
