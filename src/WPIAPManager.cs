using System.Collections.Generic;

/// <summary>
/// The game's in-app purchase manager. It keeps the product list the platform store last returned,
/// so a product's local price can be looked up by ID.
/// </summary>
public class WPIAPManager : KFFIAPManager
{
	private List<KFFIAPProduct> m_Products = new List<KFFIAPProduct>();

	protected override void Start()
	{
		base.Start();
		SetProductDataCallback(OnProductDataReceived);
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
	/// A failed fetch (no list) keeps the products known before.
	/// </summary>
	private void OnProductDataReceived(List<KFFIAPProduct> products, string error)
	{
		if (products != null)
		{
			m_Products = new List<KFFIAPProduct>(products);
		}
	}
}
