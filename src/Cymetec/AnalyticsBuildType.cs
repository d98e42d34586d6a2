namespace Cymetec
{
	/// <summary>
	/// The kind of build sending analytics. Development builds check every tracking call's
	/// parameters and throw on bad ones. Sent as its number with each batch.
	/// </summary>
	public enum AnalyticsBuildType
	{
		Development,
		Production,
	}
}
