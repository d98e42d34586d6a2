/// <summary>
/// Where in the game an ad is asked for: the home screen's or the map's rewarded-video button, or
/// the interstitial after a match. Invalid is a load made ahead of time for no placement in
/// particular.
/// </summary>
public enum WPAdsPlacementType
{
	Invalid,
	Home,
	Map,
	Interstitial
}
