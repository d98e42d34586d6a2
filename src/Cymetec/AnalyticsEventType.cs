namespace Cymetec
{
	/// <summary>
	/// What an analytics event does at the collector: a game event, setting or clearing a device
	/// property, clearing them all, or an A/B test assignment. Sent as its number.
	/// </summary>
	public enum AnalyticsEventType
	{
		Game,
		DeviceProperty,
		UnregisterDeviceProperty,
		ClearDeviceProperties,
		ABTest,
	}
}
