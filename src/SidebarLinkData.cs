using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// One sidebar link button (home screen, map, roster): what it offers (an offer, a cash
/// contract, a rewarded video or a plain link), its icon and text, the deep link it opens and the
/// time window it is shown in.
/// </summary>
public class SidebarLinkData : ILoadableData
{
	private string m_TextKey;

	private string m_Uri;

	private DateTime m_StartDate;

	private DateTime m_EndDate;

	public string ID { get; private set; }

	public SidebarLinkType Type { get; private set; }

	/// <summary>
	/// The offer (an OffersData ID) the link sells; empty for a link with no offer.
	/// </summary>
	public string OfferId { get; private set; }

	public string IconTexture { get; private set; }

	/// <summary>
	/// True when the button shows the time left instead of its text.
	/// </summary>
	public bool ShowTimer { get; private set; }

	/// <summary>
	/// Seconds the button stays up once shown before its advert timer runs out; 0 for no timer.
	/// </summary>
	public int Duration { get; private set; }

	/// <summary>
	/// The button's text, localized; empty when it has none.
	/// </summary>
	public string Text
	{
		get { return string.IsNullOrEmpty(m_TextKey) ? string.Empty : LORNETIALocalization.Get(m_TextKey); }
	}

	public bool HasOfferId()
	{
		return !string.IsNullOrEmpty(OfferId);
	}

	/// <summary>
	/// The offer the link sells, or null when it names none or the server did not send it.
	/// </summary>
	public OffersData GetOffer()
	{
		if (!HasOfferId())
		{
			return null;
		}
		return OffersDataManager.Instance.GetData(OfferId, true);
	}

	/// <summary>
	/// When the link stops being shown, while it is being shown now (server time); null before its
	/// start, after its end, or when it has no end date (the button counts down to it).
	/// </summary>
	public DateTime? GetActiveEnd()
	{
		DateTime now = TFUtils.ServerTimeUtc;
		if (m_EndDate == DateTime.MaxValue || now < m_StartDate || now >= m_EndDate)
		{
			return null;
		}
		return m_EndDate;
	}

	/// <summary>
	/// The deep link the button opens, or null when it has none or it is not a valid URI.
	/// </summary>
	public Uri GetUri()
	{
		Uri uri;
		if (string.IsNullOrEmpty(m_Uri) || !Uri.TryCreate(m_Uri, UriKind.Absolute, out uri))
		{
			return null;
		}
		return uri;
	}

	/// <summary>
	/// Reads a row: ID, Type (a SidebarLinkType name, Offer when empty), OfferId, IconTexture, Text
	/// (a localization key), ShowTimer, Duration, Uri, and StartDate and EndDate (UTC; no start date
	/// means shown from the first, no end date means never shown). An unknown type throws.
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		OfferId = TFUtils.LoadString(dict, "OfferId", string.Empty);
		IconTexture = TFUtils.LoadString(dict, "IconTexture", string.Empty);
		m_TextKey = TFUtils.LoadString(dict, "Text", string.Empty);
		ShowTimer = TFUtils.LoadBool(dict, "ShowTimer", false);
		Duration = TFUtils.LoadInt(dict, "Duration", 0);
		m_Uri = TFUtils.LoadString(dict, "Uri", string.Empty);
		m_StartDate = ParseTime(TFUtils.LoadString(dict, "StartDate", null), DateTime.MinValue);
		m_EndDate = ParseTime(TFUtils.LoadString(dict, "EndDate", null), DateTime.MaxValue);

		Type = SidebarLinkType.Offer;
		string type = TFUtils.LoadString(dict, "Type", string.Empty);
		if (!string.IsNullOrEmpty(type))
		{
			Type = (SidebarLinkType)Enum.Parse(typeof(SidebarLinkType), type);
		}
	}

	private static DateTime ParseTime(string text, DateTime fallback)
	{
		DateTime value;
		if (!string.IsNullOrEmpty(text) && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out value))
		{
			return value;
		}
		return fallback;
	}
}
