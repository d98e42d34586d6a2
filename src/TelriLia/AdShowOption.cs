/*
 * Decides whether an ad of one of four kinds (banner, interstitial, rewarded, offerwall) may be
 * shown at a named placement, using the remote config held by AdVariableManager. Each public check
 * runs a toggle test and then a daily cap test, and the && short-circuits, so a disabled toggle
 * skips the cap test entirely. Both tests look up a global key and a per-placement key, made by
 * appending the placement name to a prefix from AdVariablePrefix, and a missing key never blocks.
 * On a refusal exactly one display-failure event is sent, naming the config key that caused it,
 * with the global key reported ahead of the placement key.
 */
namespace TelriLia
{
    public class AdShowOption
    {
        /// <summary>
        /// Seed value written as today's count when a cap key exists in config but no count is
        /// stored yet; it is never assigned, so it stays 0.
        /// </summary>
        private int _zeroAdsDisplayed;
        /// <summary>
        /// Banner availability runs the toggle check first and the cap check only if the toggle
        /// passes. Example: with ads_banner_toggle set to false, the result is false, one event
        /// names that key, and no banner count is seeded.
        /// </summary>
        public bool IsBannerPlacementAvailable(string placementName)
        {
            return CheckBannerToggle(placementName) && CheckBannerCap(placementName);
        }

        /// <summary>
        /// Same two-step test for interstitial ads. Example: placement "menu" looks up
        /// ads_interstitial_toggle, ads_interstitial_toggle_menu, ads_interstitial_cap and
        /// ads_interstitial_cap_menu.
        /// </summary>
        public bool IsIntersititalPlacementAvailable(string placementName)
        {
            return CheckInterstitialToggle(placementName) && CheckInterstitialCap(placementName);
        }

        /// <summary>
        /// Rewarded ads follow the same order. The cap step may write a 0 count to PlayerPrefs, so
        /// this call has a side effect even when it returns true.
        /// </summary>
        public bool IsRewardedPlacementAvailable(string placementName)
        {
            return CheckRewardedToggle(placementName) && CheckRewardedCap(placementName);
        }

        /// <summary>
        /// Offerwall ads use the same toggle-then-cap order with the offerwall keys.
        /// </summary>
        public bool IsOfferwallPlacementAvailable(string placementName)
        {
            return CheckOfferwallToggle(placementName) && CheckOfferwallCap(placementName);
        }

        /// <summary>
        /// Both flags start true, so a key absent from config allows the ad; only an explicit false
        /// value blocks it.
        /// </summary>
        protected bool CheckBannerToggle(string placementName)
        {
            var mainToggle = true;
            var placementToggle = true;

            // Toggles are read from the original (remote) config only; they are never tracked in
            // the current counter state.
            if (AdVariableManager.Instance.OriginalVariableStateContains(AdVariablePrefix.ADS_BANNER_TOGGLE))
            {
                // The as bool? cast turns any non-bool value, such as the string "false" or the
                // number 0, into null, which ?? then maps back to true.
                mainToggle = (AdVariableManager.Instance.GetOriginalVariableState(AdVariablePrefix.ADS_BANNER_TOGGLE) as bool?) ?? true;
            }

            // The per-placement key is the prefix plus the name, so "ads_banner_toggle_" + "shop"
            // gives "ads_banner_toggle_shop". A null or empty name leaves just the prefix with its
            // trailing underscore.
            if (AdVariableManager.Instance.OriginalVariableStateContains(AdVariablePrefix.ADS_BANNER_TOGGLE_PLACEMENT + placementName))
            {
                placementToggle = (AdVariableManager.Instance.GetOriginalVariableState(AdVariablePrefix.ADS_BANNER_TOGGLE_PLACEMENT + placementName) as bool?) ?? true;
            }

            // Only one event is sent. When both flags are false, the global key is reported and
            // the placement key is not.
            if (!mainToggle)
            {
                SendFailureEvent(AdEvent.AD_DISPLAY_FAILED, AdType.BANNER, AdVariablePrefix.ADS_BANNER_TOGGLE);
            }
            else if (!placementToggle)
            {
                SendFailureEvent(AdEvent.AD_DISPLAY_FAILED, AdType.BANNER, AdVariablePrefix.ADS_BANNER_TOGGLE_PLACEMENT + placementName);
            }

            // True only when neither the global level nor the placement level disables the ad.
            return mainToggle && placementToggle;
        }

        /// <summary>
        /// Same rules as CheckBannerToggle, with interstitial keys and AdType.INTERSTITIAL in the
        /// failure event.
        /// </summary>
        protected bool CheckInterstitialToggle(string placementName)
        {
            var mainToggle = true;
            var placementToggle = true;

            if (AdVariableManager.Instance.OriginalVariableStateContains(AdVariablePrefix.ADS_INTERSTITIAL_TOGGLE))
            {
                mainToggle = (AdVariableManager.Instance.GetOriginalVariableState(AdVariablePrefix.ADS_INTERSTITIAL_TOGGLE) as bool?) ?? true;
            }

            if (AdVariableManager.Instance.OriginalVariableStateContains(AdVariablePrefix.ADS_INTERSTITIAL_TOGGLE_PLACEMENT + placementName))
            {
                placementToggle = (AdVariableManager.Instance.GetOriginalVariableState(AdVariablePrefix.ADS_INTERSTITIAL_TOGGLE_PLACEMENT + placementName) as bool?) ?? true;
            }

            if (!mainToggle)
            {
                SendFailureEvent(AdEvent.AD_DISPLAY_FAILED, AdType.INTERSTITIAL, AdVariablePrefix.ADS_INTERSTITIAL_TOGGLE);
            }
            else if (!placementToggle)
            {
                SendFailureEvent(AdEvent.AD_DISPLAY_FAILED, AdType.INTERSTITIAL, AdVariablePrefix.ADS_INTERSTITIAL_TOGGLE_PLACEMENT + placementName);
            }

            return mainToggle && placementToggle;
        }

        /// <summary>
        /// Same rules as CheckBannerToggle, with rewarded keys and AdType.REWARDED.
        /// </summary>
        protected bool CheckRewardedToggle(string placementName)
        {
            var mainToggle = true;
            var placementToggle = true;

            if (AdVariableManager.Instance.OriginalVariableStateContains(AdVariablePrefix.ADS_REWARDED_TOGGLE))
            {
                mainToggle = (AdVariableManager.Instance.GetOriginalVariableState(AdVariablePrefix.ADS_REWARDED_TOGGLE) as bool?) ?? true;
            }

            if (AdVariableManager.Instance.OriginalVariableStateContains(AdVariablePrefix.ADS_REWARDED_TOGGLE_PLACEMENT + placementName))
            {
                placementToggle = (AdVariableManager.Instance.GetOriginalVariableState(AdVariablePrefix.ADS_REWARDED_TOGGLE_PLACEMENT + placementName) as bool?) ?? true;
            }

            if (!mainToggle)
            {
                SendFailureEvent(AdEvent.AD_DISPLAY_FAILED, AdType.REWARDED, AdVariablePrefix.ADS_REWARDED_TOGGLE);
            }
            else if (!placementToggle)
            {
                SendFailureEvent(AdEvent.AD_DISPLAY_FAILED, AdType.REWARDED, AdVariablePrefix.ADS_REWARDED_TOGGLE_PLACEMENT + placementName);
            }

            return mainToggle && placementToggle;
        }

        /// <summary>
        /// Same rules as CheckBannerToggle, with offerwall keys and AdType.OFFERWALL.
        /// </summary>
        protected bool CheckOfferwallToggle(string placementName)
        {
            var mainToggle = true;
            var placementToggle = true;

            if (AdVariableManager.Instance.OriginalVariableStateContains(AdVariablePrefix.ADS_OFFERWALL_TOGGLE))
            {
                mainToggle = (AdVariableManager.Instance.GetOriginalVariableState(AdVariablePrefix.ADS_OFFERWALL_TOGGLE) as bool?) ?? true;
            }

            if (AdVariableManager.Instance.OriginalVariableStateContains(AdVariablePrefix.ADS_OFFERWALL_TOGGLE_PLACEMENT + placementName))
            {
                placementToggle = (AdVariableManager.Instance.GetOriginalVariableState(AdVariablePrefix.ADS_OFFERWALL_TOGGLE_PLACEMENT + placementName) as bool?) ?? true;
            }

            // As in the other toggle checks, a disabled global toggle hides a disabled placement
            // toggle from the event.
            if (!mainToggle)
            {
                SendFailureEvent(AdEvent.AD_DISPLAY_FAILED, AdType.OFFERWALL, AdVariablePrefix.ADS_OFFERWALL_TOGGLE);
            }
            else if (!placementToggle)
            {
                SendFailureEvent(AdEvent.AD_DISPLAY_FAILED, AdType.OFFERWALL, AdVariablePrefix.ADS_OFFERWALL_TOGGLE_PLACEMENT + placementName);
            }

            return mainToggle && placementToggle;
        }

        /// <summary>
        /// Compares today's stored show count for the global and per-placement banner cap keys
        /// against the configured limits. It reads counts and seeds missing ones but never
        /// increases them.
        /// </summary>
        protected bool CheckBannerCap(string placementName)
        {
            var mainCap = true;
            var placementCap = true;
            // Cap logic runs only if the cap key is in config; without the key, banners are
            // uncapped at this level.
            if (AdVariableManager.Instance.OriginalVariableStateContains(AdVariablePrefix.ADS_BANNER_CAP))
            {
                // On the first use of a capped key today there is no count yet, so 0 is stored.
                // UpdateVariableState writes both the in-memory map and PlayerPrefs.
                if (!AdVariableManager.Instance.CurrentVariableStateContains(AdVariablePrefix.ADS_BANNER_CAP))
                {
                    AdVariableManager.Instance.UpdateVariableState(AdVariablePrefix.ADS_BANNER_CAP, _zeroAdsDisplayed);
                }

                // The limit must be boxed as a long. The as long? cast gives null for any other
                // type, including a boxed int, and long.MaxValue then means the cap is never
                // reached.
                long cap = (AdVariableManager.Instance.GetOriginalVariableState(AdVariablePrefix.ADS_BANNER_CAP) as long?) ?? long.MaxValue;
                // This returns an int, which the comparison below widens to long.
                var currentState = AdVariableManager.Instance.GetCurrentVariableState(AdVariablePrefix.ADS_BANNER_CAP);
                // A negative cap turns the limit off. Example: cap 3 blocks once the count reaches
                // 3; cap 0 blocks from the start since 0 >= 0; cap -1 never blocks.
                if (currentState >= cap && cap >= 0)
                {
                    mainCap = false;
                }
            }

            // The placement cap is checked independently of the global one, so its counter is
            // seeded even when the global cap has already failed.
            if (AdVariableManager.Instance.OriginalVariableStateContains(AdVariablePrefix.ADS_BANNER_CAP_PLACEMENT + placementName))
            {
                if (!AdVariableManager.Instance.CurrentVariableStateContains(AdVariablePrefix.ADS_BANNER_CAP_PLACEMENT + placementName))
                {
                    AdVariableManager.Instance.UpdateVariableState(AdVariablePrefix.ADS_BANNER_CAP_PLACEMENT + placementName, _zeroAdsDisplayed);
                }

                long cap = (AdVariableManager.Instance.GetOriginalVariableState(AdVariablePrefix.ADS_BANNER_CAP_PLACEMENT + placementName) as long?) ?? long.MaxValue;
                var currentState = AdVariableManager.Instance.GetCurrentVariableState(AdVariablePrefix.ADS_BANNER_CAP_PLACEMENT + placementName);
                if (currentState >= cap && cap >= 0)
                {
                    placementCap = false;
                }
            }

            // As with toggles, a failed global cap is reported in preference to a failed placement
            // cap.
            if (!mainCap)
            {
                SendFailureEvent(AdEvent.AD_DISPLAY_FAILED, AdType.BANNER, AdVariablePrefix.ADS_BANNER_CAP);
            }
            else if (!placementCap)
            {
                SendFailureEvent(AdEvent.AD_DISPLAY_FAILED, AdType.BANNER, AdVariablePrefix.ADS_BANNER_CAP_PLACEMENT + placementName);
            }

            return mainCap && placementCap;
        }

        /// <summary>
        /// Same cap rules as CheckBannerCap, applied to the interstitial keys.
        /// </summary>
        protected bool CheckInterstitialCap(string placementName)
        {
            var mainCap = true;
            var placementCap = true;

            if (AdVariableManager.Instance.OriginalVariableStateContains(AdVariablePrefix.ADS_INTERSTITIAL_CAP))
            {
                if (!AdVariableManager.Instance.CurrentVariableStateContains(AdVariablePrefix.ADS_INTERSTITIAL_CAP))
                {
                    AdVariableManager.Instance.UpdateVariableState(AdVariablePrefix.ADS_INTERSTITIAL_CAP, _zeroAdsDisplayed);
                }

                long cap = (AdVariableManager.Instance.GetOriginalVariableState(AdVariablePrefix.ADS_INTERSTITIAL_CAP) as long?) ?? long.MaxValue;
                var currentState = AdVariableManager.Instance.GetCurrentVariableState(AdVariablePrefix.ADS_INTERSTITIAL_CAP);
                // Example: with ads_interstitial_cap at 5 and today's count at 5, mainCap becomes
                // false and the event names ads_interstitial_cap.
                if (currentState >= cap && cap >= 0)
                {
                    mainCap = false;
                }
            }

            if (AdVariableManager.Instance.OriginalVariableStateContains(AdVariablePrefix.ADS_INTERSTITIAL_CAP_PLACEMENT + placementName))
            {
                if (!AdVariableManager.Instance.CurrentVariableStateContains(AdVariablePrefix.ADS_INTERSTITIAL_CAP_PLACEMENT + placementName))
                {
                    AdVariableManager.Instance.UpdateVariableState(AdVariablePrefix.ADS_INTERSTITIAL_CAP_PLACEMENT + placementName, _zeroAdsDisplayed);
                }

                long cap = (AdVariableManager.Instance.GetOriginalVariableState(AdVariablePrefix.ADS_INTERSTITIAL_CAP_PLACEMENT + placementName) as long?) ?? long.MaxValue;
                var currentState = AdVariableManager.Instance.GetCurrentVariableState(AdVariablePrefix.ADS_INTERSTITIAL_CAP_PLACEMENT + placementName);
                if (currentState >= cap && cap >= 0)
                {
                    placementCap = false;
                }
            }

            if (!mainCap)
            {
                SendFailureEvent(AdEvent.AD_DISPLAY_FAILED, AdType.INTERSTITIAL, AdVariablePrefix.ADS_INTERSTITIAL_CAP);
            }
            else if (!placementCap)
            {
                SendFailureEvent(AdEvent.AD_DISPLAY_FAILED, AdType.INTERSTITIAL, AdVariablePrefix.ADS_INTERSTITIAL_CAP_PLACEMENT + placementName);
            }

            return mainCap && placementCap;
        }

        /// <summary>
        /// Same cap rules as CheckBannerCap, applied to the rewarded keys.
        /// </summary>
        protected bool CheckRewardedCap(string placementName)
        {
            var mainCap = true;
            var placementCap = true;
            if (AdVariableManager.Instance.OriginalVariableStateContains(AdVariablePrefix.ADS_REWARDED_CAP))
            {
                if (!AdVariableManager.Instance.CurrentVariableStateContains(AdVariablePrefix.ADS_REWARDED_CAP))
                {
                    // Seeding happens before the limit is read, so even a cap that turns out
                    // unlimited leaves a 0 entry in PlayerPrefs.
                    AdVariableManager.Instance.UpdateVariableState(AdVariablePrefix.ADS_REWARDED_CAP, _zeroAdsDisplayed);
                }

                long cap = (AdVariableManager.Instance.GetOriginalVariableState(AdVariablePrefix.ADS_REWARDED_CAP) as long?) ?? long.MaxValue;
                var currentState = AdVariableManager.Instance.GetCurrentVariableState(AdVariablePrefix.ADS_REWARDED_CAP);
                if (currentState >= cap && cap >= 0)
                {
                    mainCap = false;
                }
            }

            if (AdVariableManager.Instance.OriginalVariableStateContains(AdVariablePrefix.ADS_REWARDED_CAP_PLACEMENT + placementName))
            {
                if (!AdVariableManager.Instance.CurrentVariableStateContains(AdVariablePrefix.ADS_REWARDED_CAP_PLACEMENT + placementName))
                {
                    AdVariableManager.Instance.UpdateVariableState(AdVariablePrefix.ADS_REWARDED_CAP_PLACEMENT + placementName, _zeroAdsDisplayed);
                }

                long cap = (AdVariableManager.Instance.GetOriginalVariableState(AdVariablePrefix.ADS_REWARDED_CAP_PLACEMENT + placementName) as long?) ?? long.MaxValue;
                var currentState = AdVariableManager.Instance.GetCurrentVariableState(AdVariablePrefix.ADS_REWARDED_CAP_PLACEMENT + placementName);
                if (currentState >= cap && cap >= 0)
                {
                    placementCap = false;
                }
            }

            if (!mainCap)
            {
                SendFailureEvent(AdEvent.AD_DISPLAY_FAILED, AdType.REWARDED, AdVariablePrefix.ADS_REWARDED_CAP);
            }
            else if (!placementCap)
            {
                SendFailureEvent(AdEvent.AD_DISPLAY_FAILED, AdType.REWARDED, AdVariablePrefix.ADS_REWARDED_CAP_PLACEMENT + placementName);
            }

            return mainCap && placementCap;
        }

        /// <summary>
        /// Same cap rules as CheckBannerCap, applied to the offerwall keys.
        /// </summary>
        protected bool CheckOfferwallCap(string placementName)
        {
            var mainCap = true;
            var placementCap = true;
            if (AdVariableManager.Instance.OriginalVariableStateContains(AdVariablePrefix.ADS_OFFERWALL_CAP))
            {
                if (!AdVariableManager.Instance.CurrentVariableStateContains(AdVariablePrefix.ADS_OFFERWALL_CAP))
                {
                    AdVariableManager.Instance.UpdateVariableState(AdVariablePrefix.ADS_OFFERWALL_CAP, _zeroAdsDisplayed);
                }

                long cap = (AdVariableManager.Instance.GetOriginalVariableState(AdVariablePrefix.ADS_OFFERWALL_CAP) as long?) ?? long.MaxValue;
                var currentState = AdVariableManager.Instance.GetCurrentVariableState(AdVariablePrefix.ADS_OFFERWALL_CAP);
                if (currentState >= cap && cap >= 0)
                {
                    mainCap = false;
                }
            }

            if (AdVariableManager.Instance.OriginalVariableStateContains(AdVariablePrefix.ADS_OFFERWALL_CAP_PLACEMENT + placementName))
            {
                if (!AdVariableManager.Instance.CurrentVariableStateContains(AdVariablePrefix.ADS_OFFERWALL_CAP_PLACEMENT + placementName))
                {
                    AdVariableManager.Instance.UpdateVariableState(AdVariablePrefix.ADS_OFFERWALL_CAP_PLACEMENT + placementName, _zeroAdsDisplayed);
                }

                long cap = (AdVariableManager.Instance.GetOriginalVariableState(AdVariablePrefix.ADS_OFFERWALL_CAP_PLACEMENT + placementName) as long?) ?? long.MaxValue;
                var currentState = AdVariableManager.Instance.GetCurrentVariableState(AdVariablePrefix.ADS_OFFERWALL_CAP_PLACEMENT + placementName);
                // Example: with ads_offerwall_cap_store at 2 and a count of 1, placementCap stays
                // true and the ad is allowed.
                if (currentState >= cap && cap >= 0)
                {
                    placementCap = false;
                }
            }

            if (!mainCap)
            {
                SendFailureEvent(AdEvent.AD_DISPLAY_FAILED, AdType.OFFERWALL, AdVariablePrefix.ADS_OFFERWALL_CAP);
            }
            else if (!placementCap)
            {
                SendFailureEvent(AdEvent.AD_DISPLAY_FAILED, AdType.OFFERWALL, AdVariablePrefix.ADS_OFFERWALL_CAP_PLACEMENT + placementName);
            }

            return mainCap && placementCap;
        }

        /// <summary>
        /// Forwards to AdEventComposer with the event, the ad type and the config key that refused
        /// the show as the reason.
        /// </summary>
        private void SendFailureEvent(AdEvent eventName, AdType adType, string failureReason)
        {
            AdEventComposer.FabricateFailureEvent(eventName, adType, failureReason);
        }
    }
}
