/// <summary>
/// A product as the platform store describes it: its ID and its price, in the player's own
/// currency and in US dollars.
/// </summary>
public class KFFIAPProduct
{
	public string productId;

	/// <summary>
	/// ISO code of the local currency, e.g. "EUR".
	/// </summary>
	public string currencyCode;

	/// <summary>
	/// Price in cents of the local currency.
	/// </summary>
	public int priceInCents;

	/// <summary>
	/// Price in US cents.
	/// </summary>
	public int priceInCentsUsd;

	/// <summary>
	/// The local price as the store formats it for display, e.g. "4,99 €".
	/// </summary>
	public string priceFormatted;
}
