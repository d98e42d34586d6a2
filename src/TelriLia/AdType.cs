namespace TelriLia
{
	/// <summary>
	/// The kinds of ad; the lower-case name is sent as the analytics "ad_type". NONE stands for a
	/// native name that is not known.
	/// </summary>
	public enum AdType
	{
		NONE,
		BANNER,
		INTERSTITIAL,
		REWARDED,
		OFFERWALL
	}
}
