namespace TelriLia
{
	/// <summary>
	/// The mediation layers that pick the network for an ad; the name is sent as the analytics
	/// "ad_mediator". none stands for no mediator.
	/// </summary>
	public enum AdMediator
	{
		none,
		mopub,
		upsight
	}
}
