using System.Collections.Generic;

/// <summary>
/// The special offers the server currently makes the player. There is no table file: the list
/// comes with the user data and the GET_OFFERS reply, and each new list replaces the old one.
/// </summary>
public class OffersDataManager : DataManager<OffersData>
{
	private static OffersDataManager _instance;

	public static OffersDataManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new OffersDataManager();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Replaces the offers with the server's list of offer objects. When an offer is still in the
	/// list, the times the player last opened and bought it are kept.
	/// </summary>
	public void SetOffers(List<object> offers)
	{
		Dictionary<string, OffersData> previous = new Dictionary<string, OffersData>();
		foreach (OffersData old in GetDatabase())
		{
			if (old.ID != null && !previous.ContainsKey(old.ID))
			{
				previous.Add(old.ID, old);
			}
		}

		Unload();
		if (offers != null)
		{
			ParseRows(offers);
		}
		IsLoaded = true;

		foreach (OffersData offer in GetDatabase())
		{
			OffersData old;
			if (offer.ID != null && previous.TryGetValue(offer.ID, out old))
			{
				offer.OfferInteractedDate = old.OfferInteractedDate;
				offer.OfferLastPurchaseDate = old.OfferLastPurchaseDate;
			}
		}
	}

	/// <summary>
	/// A purchase of this offer was confirmed: one fewer is left (never below 0) and the purchase
	/// time is noted. An unknown ID does nothing.
	/// </summary>
	public void DecrementStock(string offerId)
	{
		OffersData offer = GetData(offerId, true);
		if (offer == null)
		{
			return;
		}
		if (offer.Stock > 0)
		{
			offer.Stock--;
		}
		offer.OfferLastPurchaseDate = TFUtils.ServerTimeUtc;
	}

	/// <summary>
	/// The player opened this offer: the time is noted.
	/// </summary>
	public void OfferInteracted(OffersData offer)
	{
		if (offer != null)
		{
			offer.OfferInteractedDate = TFUtils.ServerTimeUtc;
		}
	}
}
