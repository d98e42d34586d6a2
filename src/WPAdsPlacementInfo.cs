using System.Collections.Generic;

/// <summary>
/// The ad network zones the rewarded videos are asked for, by platform name ("Android", "iOS").
/// </summary>
public static class WPAdsPlacementInfo
{
	/// <summary>
	/// The rewarded video zone of each platform.
	/// </summary>
	private static readonly Dictionary<string, string> s_RewardedZoneIds = new Dictionary<string, string>
	{
		{ "Android", "rewarded_video_android" },
		{ "iOS", "rewarded_video_ios" },
	};

	/// <summary>
	/// The rewarded video zone of the platform; empty for a platform with none.
	/// </summary>
	public static string getZoneId(string platform)
	{
		string zoneId;
		if (platform != null && s_RewardedZoneIds.TryGetValue(platform, out zoneId))
		{
			return zoneId;
		}
		return string.Empty;
	}
}
