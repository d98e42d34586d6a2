/// <summary>
/// One kind of item a reward or inventory entry holds, pointing at its data row: a poster, a
/// token or a currency. ItemType tells which of the rows is set.
/// </summary>
public class InventoryItem
{
	public InventoryItemType ItemType { get; private set; }

	public PosterData Poster { get; private set; }

	public TokenData Token { get; private set; }

	public CurrencyData Currency { get; private set; }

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
			case InventoryItemType.Currency:	return Currency.Name;
		}
		return string.Empty;
	}
}
