/*
 * Config key names for four ad kinds, in three groups: toggles, caps and intervals. Each kind has
 * a global key and a placement prefix ending in an underscore, to which a placement name is
 * appended; for example, ads_rewarded_cap_ plus "shop" gives ads_rewarded_cap_shop.
 */
namespace TelriLia
{
    public class AdVariablePrefix
    {
        /// <summary>
        /// These fields are static but not readonly, so reassigning one changes every key built
        /// from it afterward.
        /// </summary>
        public static string ADS_BANNER_TOGGLE = "ads_banner_toggle";
        public static string ADS_BANNER_TOGGLE_PLACEMENT = "ads_banner_toggle_";
        public static string ADS_INTERSTITIAL_TOGGLE = "ads_interstitial_toggle";
        public static string ADS_INTERSTITIAL_TOGGLE_PLACEMENT = "ads_interstitial_toggle_";
        public static string ADS_REWARDED_TOGGLE = "ads_rewarded_toggle";
        public static string ADS_REWARDED_TOGGLE_PLACEMENT = "ads_rewarded_toggle_";
        public static string ADS_OFFERWALL_TOGGLE = "ads_offerwall_toggle";
        public static string ADS_OFFERWALL_TOGGLE_PLACEMENT = "ads_offerwall_toggle_";

        /// <summary>
        /// Cap keys also serve as the counter keys in AdVariableManager, and as PlayerPrefs names
        /// once the "TelriLia." prefix is added.
        /// </summary>
        public static string ADS_BANNER_CAP = "ads_banner_cap";
        public static string ADS_BANNER_CAP_PLACEMENT = "ads_banner_cap_";
        public static string ADS_INTERSTITIAL_CAP = "ads_interstitial_cap";
        public static string ADS_INTERSTITIAL_CAP_PLACEMENT = "ads_interstitial_cap_";
        public static string ADS_REWARDED_CAP = "ads_rewarded_cap";
        public static string ADS_REWARDED_CAP_PLACEMENT = "ads_rewarded_cap_";
        public static string ADS_OFFERWALL_CAP = "ads_offerwall_cap";
        public static string ADS_OFFERWALL_CAP_PLACEMENT = "ads_offerwall_cap_";

        /// <summary>
        /// Interval keys follow the same global and placement pattern as toggles and caps.
        /// </summary>
        public static string ADS_BANNER_INTERVAL = "ads_banner_interval";
        public static string ADS_BANNER_INTERVAL_PLACEMENT = "ads_banner_interval_";
        public static string ADS_INTERSTITIAL_INTERVAL = "ads_interstitial_interval";
        public static string ADS_INTERSTITIAL_INTERVAL_PLACEMENT = "ads_interstitial_interval_";
        public static string ADS_REWARDED_INTERVAL = "ads_rewarded_interval";
        public static string ADS_REWARDED_INTERVAL_PLACEMENT = "ads_rewarded_interval_";
        public static string ADS_OFFERWALL_INTERVAL = "ads_offerwall_interval";
        public static string ADS_OFFERWALL_INTERVAL_PLACEMENT = "ads_offerwall_interval_";
    }
}
