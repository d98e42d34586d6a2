using System;
using System.Collections.Generic;

/// <summary>
/// One special offer the server currently makes the player: the store package it sells
/// (HardCurrencyPackageID), how many are left, and when the player last looked at or bought it.
/// </summary>
public class OffersData : ILoadableData
{
	public string ID { get; private set; }

	/// <summary>
	/// The ID of the store package (a StoreData row) bought through this offer.
	/// </summary>
	public string HardCurrencyPackageID { get; private set; }

	public OfferTypeEnum OfferType { get; private set; }

	/// <summary>
	/// Localization key of the name shown in the store.
	/// </summary>
	public string StoreItemName { get; private set; }

	/// <summary>
	/// True when the store shows how many are left.
	/// </summary>
	public bool ShowStock { get; private set; }

	/// <summary>
	/// How many of the offer are left.
	/// </summary>
	public int Stock { get; set; }

	/// <summary>
	/// How many the offer started with; 0 when it is not limited.
	/// </summary>
	public int StockMax { get; private set; }

	/// <summary>
	/// The offer's title in the sales popup, localized.
	/// </summary>
	public string Title
	{
		get { return Localize(m_TitleKey); }
	}

	/// <summary>
	/// The offer's text in the sales popup, localized.
	/// </summary>
	public string Description
	{
		get { return Localize(m_DescriptionKey); }
	}

	/// <summary>
	/// The line under the name in the store's offer modal, localized.
	/// </summary>
	public string StoreItemTagline
	{
		get { return Localize(m_StoreItemTaglineKey); }
	}

	/// <summary>
	/// The text of the store's offer modal, localized.
	/// </summary>
	public string StoreItemDescription
	{
		get { return Localize(m_StoreItemDescriptionKey); }
	}

	/// <summary>
	/// What the offer gives besides its currency package, in display order.
	/// </summary>
	public RewardEntry[] Bonuses { get; private set; }

	/// <summary>
	/// Extra gifts added to the offer (such as a faction bonus), shown after the bonuses.
	/// </summary>
	public RewardEntry[] gifts { get; private set; }

	/// <summary>
	/// When the offer starts (server time); null when it has no start.
	/// </summary>
	public DateTime? StartDate { get; private set; }

	/// <summary>
	/// When the offer ends (server time); null when it has no end.
	/// </summary>
	public DateTime? EndDate { get; private set; }

	/// <summary>
	/// Set to have the sales popup press its buy button by itself once, e.g. when a link asked to
	/// buy the offer; the popup clears it before it buys.
	/// </summary>
	public bool AutoClickBuyButton { get; set; }

	/// <summary>
	/// When the player last opened the offer; null if never.
	/// </summary>
	public DateTime? OfferInteractedDate { get; set; }

	/// <summary>
	/// When the player last bought the offer; null if never.
	/// </summary>
	public DateTime? OfferLastPurchaseDate { get; set; }

	private string m_FeaturedItem;

	private string m_TitleKey;

	private string m_DescriptionKey;

	private string m_StoreItemTaglineKey;

	private string m_StoreItemDescriptionKey;

	/// <summary>
	/// The ID of the item the offer puts forward, or empty.
	/// </summary>
	public string GetFeaturedItem()
	{
		return m_FeaturedItem;
	}

	/// <summary>
	/// When the offer stops being sold: its end date, or null when it has none.
	/// </summary>
	public DateTime? GetExpirationTime()
	{
		return EndDate;
	}

	/// <summary>
	/// True while the offer's time window is open (server time).
	/// </summary>
	public bool IsActive()
	{
		DateTime now = TFUtils.ServerTimeUtc;
		if (StartDate != null && now < StartDate.Value)
		{
			return false;
		}
		if (EndDate != null && now >= EndDate.Value)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// True when the offer can be bought now: its window is open, a limited offer still has stock,
	/// and the store package it sells is known.
	/// </summary>
	public bool IsFullyActive()
	{
		if (!IsActive())
		{
			return false;
		}
		if ((ShowStock || StockMax > 0) && Stock <= 0)
		{
			return false;
		}
		return StoreDataManager.Instance.ContainsKey(HardCurrencyPackageID);
	}

	/// <summary>
	/// Reports the offer proposal (shown, opened, bought...) at this place and position, with the
	/// length of its window and the seconds left (-1 when it has no start or no end).
	/// </summary>
	public void SendAnalytics(WPAnalyticsManager.ProposalLocationType location, int position, WPAnalyticsManager.ProposalActionType action, string contextDesc)
	{
		int timeInitial = -1;
		int timeRemaining = -1;
		if (StartDate != null && EndDate != null)
		{
			timeInitial = (int)(EndDate.Value - StartDate.Value).TotalSeconds;
		}
		if (EndDate != null)
		{
			timeRemaining = (int)(EndDate.Value - TFUtils.ServerTimeUtc).TotalSeconds;
		}
		WPAnalyticsManager.ProposalContext context = new WPAnalyticsManager.ProposalContext(location, contextDesc);
		Singleton<WPAnalyticsManager>.Instance.TrackProposal_Offer(this, context, action, position, StoreItemTagline, StoreItemDescription, timeInitial, timeRemaining);
	}

	/// <summary>
	/// Reads the server's offer object: id, hard_currency_package_id, offer_type (an
	/// OfferTypeEnum name, Standard when empty), store_item_name, show_stock, stock, stock_max,
	/// featured_item, the localization keys title, description, store_item_tagline and
	/// store_item_description, bonuses and gifts (lists of "itemId:amount", the amount 1 when
	/// left out), and start_date and end_date (seconds since 1970, UTC; none when missing). An
	/// unknown offer type throws.
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "id", string.Empty);
		HardCurrencyPackageID = TFUtils.LoadString(dict, "hard_currency_package_id", string.Empty);
		StoreItemName = TFUtils.LoadString(dict, "store_item_name", string.Empty);
		ShowStock = TFUtils.LoadBool(dict, "show_stock", false);
		Stock = TFUtils.LoadInt(dict, "stock", 0);
		StockMax = TFUtils.LoadInt(dict, "stock_max", 0);
		m_FeaturedItem = TFUtils.LoadString(dict, "featured_item", string.Empty);
		m_TitleKey = TFUtils.LoadString(dict, "title", string.Empty);
		m_DescriptionKey = TFUtils.LoadString(dict, "description", string.Empty);
		m_StoreItemTaglineKey = TFUtils.LoadString(dict, "store_item_tagline", string.Empty);
		m_StoreItemDescriptionKey = TFUtils.LoadString(dict, "store_item_description", string.Empty);
		Bonuses = LoadRewards(dict, "bonuses");
		gifts = LoadRewards(dict, "gifts");
		StartDate = LoadTime(dict, "start_date");
		EndDate = LoadTime(dict, "end_date");

		OfferType = OfferTypeEnum.Standard;
		string offerType = TFUtils.LoadString(dict, "offer_type", string.Empty);
		if (!string.IsNullOrEmpty(offerType))
		{
			OfferType = (OfferTypeEnum)Enum.Parse(typeof(OfferTypeEnum), offerType);
		}
	}

	private static string Localize(string key)
	{
		return string.IsNullOrEmpty(key) ? string.Empty : LORNETIALocalization.Get(key);
	}

	private static DateTime? LoadTime(Dictionary<string, object> dict, string key)
	{
		if (!dict.ContainsKey(key) || dict[key] == null)
		{
			return null;
		}
		return TFUtils.ServerTimestamp(TFUtils.LoadLong(dict, key) * 1000L);
	}

	/// <summary>
	/// The list under key, each entry "itemId:amount" (an amount that does not read counts as 0);
	/// empty when the key is missing.
	/// </summary>
	private static RewardEntry[] LoadRewards(Dictionary<string, object> dict, string key)
	{
		List<RewardEntry> rewards = new List<RewardEntry>();
		List<object> list = dict.ContainsKey(key) ? dict[key] as List<object> : null;
		if (list != null)
		{
			foreach (object item in list)
			{
				string text = item == null ? string.Empty : item.ToString().Trim();
				if (text.Length == 0)
				{
					continue;
				}
				string[] parts = text.Split(':');
				int amount = 1;
				if (parts.Length > 1)
				{
					int.TryParse(parts[1], out amount);
				}
				rewards.Add(new RewardEntry(parts[0], amount, 0, -1, null));
			}
		}
		return rewards.ToArray();
	}
}
