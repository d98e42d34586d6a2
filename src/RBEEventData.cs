using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// A rules-based event: a limited-time event in which the player earns points by the event's
/// point methods and claims rewards at milestones, on the milestone ladder of the player's
/// segment. Comes from the server's event list (RBEManager) or the shipped event table.
/// </summary>
public class RBEEventData : ILoadableData
{
	/// <summary>
	/// The event's point methods.
	/// </summary>
	public class PointMethodGroupData
	{
		public List<RBEPointMethodData> MethodEntries { get; private set; }

		public PointMethodGroupData(List<RBEPointMethodData> entries)
		{
			MethodEntries = entries ?? new List<RBEPointMethodData>();
		}
	}

	/// <summary>
	/// The event's player segments.
	/// </summary>
	public class SegmentDataSet
	{
		public List<RBESegmentEntry> SegmentEntries { get; private set; }

		public SegmentDataSet(List<RBESegmentEntry> entries)
		{
			SegmentEntries = entries ?? new List<RBESegmentEntry>();
		}
	}

	private string m_EventNameKey;

	private DateTime m_StartDate;

	private DateTime m_EndDate;

	public string ID { get; private set; }

	/// <summary>
	/// The event's name, localized.
	/// </summary>
	public string EventName
	{
		get { return string.IsNullOrEmpty(m_EventNameKey) ? string.Empty : LORNETIALocalization.Get(m_EventNameKey); }
	}

	/// <summary>
	/// The icon the sidebar's event button cycles through.
	/// </summary>
	public string EventSidebarIcon { get; private set; }

	public PointMethodGroupData PointMethodGroup { get; private set; }

	public SegmentDataSet SegmentData { get; private set; }

	/// <summary>
	/// True while the event runs (server time).
	/// </summary>
	public bool IsActive
	{
		get
		{
			DateTime now = TFUtils.ServerTimeUtc;
			return now >= m_StartDate && now < m_EndDate;
		}
	}

	/// <summary>
	/// Reads ID, EventName (a localization key), EventSidebarIcon, StartDate and EndDate (seconds
	/// since 1970, or a UTC date text; open at that side when missing), PointMethods (a list of
	/// point method objects, see RBEPointMethodData) and Segments (a list of segment objects, see
	/// RBESegmentEntry).
	/// </summary>
	public void Populate(Dictionary<string, object> dict)
	{
		ID = TFUtils.LoadString(dict, "ID", string.Empty);
		m_EventNameKey = TFUtils.LoadString(dict, "EventName", string.Empty);
		EventSidebarIcon = TFUtils.LoadString(dict, "EventSidebarIcon", string.Empty);
		m_StartDate = LoadTime(dict, "StartDate", DateTime.MinValue);
		m_EndDate = LoadTime(dict, "EndDate", DateTime.MaxValue);

		List<RBEPointMethodData> methods = new List<RBEPointMethodData>();
		foreach (Dictionary<string, object> item in LoadObjects(dict, "PointMethods"))
		{
			RBEPointMethodData method = new RBEPointMethodData();
			method.Populate(item);
			methods.Add(method);
		}
		PointMethodGroup = new PointMethodGroupData(methods);

		List<RBESegmentEntry> segments = new List<RBESegmentEntry>();
		foreach (Dictionary<string, object> item in LoadObjects(dict, "Segments"))
		{
			segments.Add(new RBESegmentEntry(item));
		}
		SegmentData = new SegmentDataSet(segments);
	}

	private static List<Dictionary<string, object>> LoadObjects(Dictionary<string, object> dict, string key)
	{
		List<Dictionary<string, object>> objects = new List<Dictionary<string, object>>();
		List<object> list = dict.ContainsKey(key) ? dict[key] as List<object> : null;
		if (list != null)
		{
			foreach (object item in list)
			{
				Dictionary<string, object> obj = item as Dictionary<string, object>;
				if (obj != null)
				{
					objects.Add(obj);
				}
			}
		}
		return objects;
	}

	/// <summary>
	/// A number is seconds since 1970 (as the server sends times); text is a UTC date (as tables
	/// hold them).
	/// </summary>
	private static DateTime LoadTime(Dictionary<string, object> dict, string key, DateTime fallback)
	{
		object value;
		if (!dict.TryGetValue(key, out value) || value == null)
		{
			return fallback;
		}
		string text = value.ToString();
		long seconds;
		if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out seconds))
		{
			return TFUtils.ServerTimestamp(seconds * 1000L);
		}
		DateTime date;
		if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out date))
		{
			return date;
		}
		return fallback;
	}
}
