namespace Cymetec
{
	/// <summary>
	/// How urgently the collector should take an event; metrics samples go Low, everything else
	/// High. Sent as its number.
	/// </summary>
	public enum AnalyticsEventPriority
	{
		High,
		Low,
	}
}
