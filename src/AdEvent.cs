namespace TelriLia
{
	/// <summary>
	/// The steps of an ad's life that are reported to analytics (AdEventComposer). The lower-case
	/// name is the analytics event's name; NONE stands for a native name that is not known.
	/// </summary>
	public enum AdEvent
	{
		NONE,
		AD_REQUESTED,
		AD_ATTEMPTED,
		AD_LOADED,
		AD_LOAD_FAILED,
		AD_DISPLAY_FAILED,
		AD_DISPLAYED,
		AD_CLICKED,
		AD_DISMISSED,
		AD_REWARDED
	}
}
