namespace TelriLia
{
	/// <summary>
	/// The ad networks that serve ads; the name is sent as the analytics "ad_network". none stands
	/// for no network.
	/// </summary>
	public enum AdNetwork
	{
		none,
		mopub,
		upsight,
		tapjoy
	}
}
