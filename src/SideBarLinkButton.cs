/*
 * Drives a sidebar link button from SidebarLinkData. Populate works out the expiry, loads the icon
 * and label, and decides whether the button should show. Update has to be called regularly, since
 * this isn't a component: it plays the show or hide tween when that decision changes, counts down
 * the expiry and an optional advert timer, and enables rewarded-video buttons by ad availability.
 * When the expiry passes, Update clears the data and isDataSet, so the next Populate starts fresh.
 * Offer analytics go through the offer's SendAnalytics, with a screen and slot taken from the
 * sidebar location.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class SidebarLinkButton : SidebarButton
{
    // --- Members ---
    public GameObject[] cashEffectRoots; // The effect_cash_availablealert FX root objects

    /// <summary>
    /// The wanted visibility, set by Populate. Update compares it with isButtonShown and runs the
    /// matching tween once per change.
    /// </summary>
    private bool shouldShowButton;
    private bool isButtonShown;
    
    private int advertTimer;
    private int advertTimerDuration = 0;
    /// <summary>
    /// Null until the button is first active with a positive duration. ResetAdvertTimer and
    /// DoCloseTween clear it, so the next count starts over.
    /// </summary>
    private DateTime? advertTimerEnd = null;

    public Image offerImage;

    private string offerID;

    private CanvasGroup canvasGroup;

    public SidebarLinkData data { get; private set; }

    public bool isDataSet { get; private set; }

    public DateTime? expirationTime { get; private set; }

    public bool advertTimerExpired { get; private set; }

    // --- Methods ---

    /// <summary>
    /// Typically call this upon set to acquire a new artefact data
    /// </summary>
    public void Populate(SidebarLinkData newData, SidebarLinkLocation locPopulating)
    {
        // A null newData gives no expiry and a duration of 0, which leads to the early return
        // below.
        expirationTime = newData != null ? newData.GetActiveEnd() : null;
        advertTimerDuration = newData == null || newData.Duration <= 0 ? 0 : newData.Duration;
        advertTimerExpired = false;
        
        // Always populate these if they exist (it shouldn't be last in line on Superstar_Startup.
        if (!Singleton<UIManager>.Instance.DevTargetOffer_Active)
        {
            // expirationTime is null whenever newData is, so this test also guards the calls on
            // newData.
            if (expirationTime != null && newData.HasOfferId())
            {
                OffersData offer = newData.GetOffer();
                // The earlier of the link's end and the offer's EndDate wins. An offer that is
                // missing or not fully active clears the expiry and so hides the button.
                if (offer != null && offer.IsFullyActive())
                {
                    // Reduce override with End Date for offer (Bug 33211)
                    if (offer.EndDate != null && offer.EndDate < expirationTime)
                    {
                        expirationTime = offer.EndDate;
                    }
                }
                else
                {
                    expirationTime = null;
                }
            }
        }

        // Less than 30 seconds left counts as expired: an expiry 20 seconds away hides the button
        // and drops the data.
        if ( newData == null || expirationTime == null || expirationTime.Value.Subtract(TFUtils.ServerTimeUtc).TotalSeconds < 30f )
        {
            shouldShowButton = false;
            data = null;
            expirationTime = null;
            return;
        }
        
        // If this is not the same data, populate new data buy image and text.
        if (data != newData)
        {
            // Populating again with the same data skips everything in this block but still sets
            // isDataSet.
            shouldShowButton = true;

            if (!string.IsNullOrEmpty(newData.IconTexture)) {
                // The texture is loaded only when the icon path differs from the current data's,
                // so swapping in data with the same icon keeps the loaded image.
                if( null == data ||
                    data.IconTexture != newData.IconTexture )
                {
                    // force to hit the load texture
                    LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(newData.IconTexture, offerImage);
                }
            }

            // With ShowTimer on, the label is shown and Update's countdown supplies its text.
            // Otherwise it shows the data's text, or hides when there is none.
            if (!newData.ShowTimer)
            {
                if (!string.IsNullOrEmpty(newData.Text))
                {
                    label.text = newData.Text;
                    label.gameObject.SetActive(true);
                }
                else
                {
                    label.gameObject.SetActive(false);
                }
            }
            else
            {
                label.gameObject.SetActive(true);
            }

            if (newData.Type == SidebarLinkType.RewardedVideo)
            {
                // Ads are preloaded for the Map placement only from the map; every other location
                // uses Home.
                WPAdsPlacementType placementType = WPAdsPlacementType.Home;
                if (locPopulating == SidebarLinkLocation.Map)
                {
                    placementType = WPAdsPlacementType.Map;
                }

                LORNETIASingleton<WPAdsManager>.Instance.LoadIncentivizedVideo(placementType);
            }

            // Assigned before the tracking call, because SendOfferTracking reads the offer from
            // data.
            data = newData;
            
            if (newData.Type == SidebarLinkType.Offer && newData.HasOfferId())
            {
                SendOfferTracking(locPopulating, WPAnalyticsManager.ProposalActionType.load);
            }
        }
                
        isDataSet = true;
    }

    //---------------------------------------------------------------------------------
    public void SendOfferTracking(SidebarLinkLocation _loc, WPAnalyticsManager.ProposalActionType _action, string _context_desc = "store")
    {
        // Home2 is reported as the home screen at slot 1, and Superstar maps to the roster screen.
        // Every other location uses slot 0, and a location outside the switch stays at home.
        int _pos = 0;
        WPAnalyticsManager.ProposalLocationType _screen = WPAnalyticsManager.ProposalLocationType.home;
        switch( _loc )
        {
            case SidebarLinkLocation.Home:
                _screen = WPAnalyticsManager.ProposalLocationType.home;
                break;
            case SidebarLinkLocation.Home2:
                _screen = WPAnalyticsManager.ProposalLocationType.home;
                _pos = 1;
                break;
            case SidebarLinkLocation.Map:
                _screen = WPAnalyticsManager.ProposalLocationType.map;
                break;
            case SidebarLinkLocation.Superstar:
                _screen = WPAnalyticsManager.ProposalLocationType.roster;
                break;
        }
        
        // Needs data to be set.
        OffersData offer = data.GetOffer();
        if (offer != null)
        {
            offer.SendAnalytics(_screen, _pos, _action, _context_desc);
        }
    }

    /// <summary>
    /// Called in MainMenuController.Update
    /// </summary>
    public void Update()
    {
        // Setup the button show on sidebar buttons
        if (shouldShowButton && !isButtonShown)
        {
            // isButtonShown flips before the tween so the transition starts only once. The cash
            // effects appear when the show tween ends, but not when the button is activated
            // without a tween.
            isButtonShown = true;
            if (ShowButtonTween != null)
            {
                ShowButtonTween.PlayWithCallback(ShowEffectCash);
            }
            else
            {
                ButtonParent.SetActive(true);
            }
        }
        if (!shouldShowButton && isButtonShown)
        {
            isButtonShown = false;
            if (HideButtonTween != null)
            {
                HideButtonTween.PlayWithCallback(delegate ()
                    {
                        ButtonParent.SetActive(false);
                    }
                );
            }
            else
            {
                ButtonParent.SetActive(false);
            }
        }

        // With no data nothing is counted; the visibility changes above still run.
        if (data == null)
        {
            return;
        } 

        // Adjust timer switch
        int secs = 0;
        if (expirationTime != null)
        {
            // Whole seconds, truncated: 0.7 seconds left gives 0 and expires the link right away.
            secs = (int) (expirationTime.Value - TFUtils.ServerTimeUtc).TotalSeconds;
        }

        if (secs <= 0)
        {
            // Clearing isDataSet marks the button as needing a new Populate.
            expirationTime = null;
            data = null;
            isDataSet = false;
            return;
        }
        else if (data.ShowTimer)
        {
            label.text = PlayerInfoScript.BuildSeasonDaysString(secs);
        }

        // The advert timer starts on the first frame the button is active in the hierarchy. A
        // Duration of 10 puts the end 10 seconds later, and advertTimerExpired is set once it is
        // reached. The flag doesn't hide the button; callers read it.
        if (advertTimerDuration > 0 && ButtonParent.activeInHierarchy)
        {
            if (advertTimerEnd == null)
            {
                advertTimerEnd = TFUtils.ServerTimeUtc.AddSeconds(advertTimerDuration);
            }

            advertTimer = (int)(advertTimerEnd.Value - TFUtils.ServerTimeUtc).TotalSeconds;

            if (advertTimer <= 0)
            {
                advertTimerExpired = true;
            }
        }

        // On every update where no rewarded video is ready, the button is dimmed and
        // MainMenuController is asked to start its retry coroutine.
        if (data.Type == SidebarLinkType.RewardedVideo)
        {
            bool isIncentivizedReady = LORNETIASingleton<WPAdsManager>.Instance.IsIncentivizedAvailable();
            EnableButton(isIncentivizedReady);

            if (isIncentivizedReady == false)
            {
                Singleton<MainMenuController>.Instance.StartAdvertLoadRetryCoroutine();
            }
        }
    }

    //------------------------------------------------------------------------
    public void EnableButton(bool b)
    {
        if (button != null)
        {
            button.interactable = b;   

            // The CanvasGroup is looked up on the button once and cached. Without one, only
            // interactable changes.
            if (canvasGroup == null)
            {
                canvasGroup = button.gameObject.GetComponent<CanvasGroup>();
            }
        }
      
        if (canvasGroup != null)
        {
            // Unavailable buttons are shown at half opacity.
            canvasGroup.alpha = b ? 1.0f : 0.5f;        
        }
    }

    public void DoShowTween()
    {
        ButtonParent.SetActive(true);
        ShowButtonTween.Play();
    }

    public void DoCloseTween()
    {
        // Closing also resets the advert timer, so it restarts when the button is shown again.
        advertTimerExpired = false;
        advertTimerEnd = null;

        // Clearing OnFinished first keeps earlier hide callbacks from piling up on the tween.
        HideButtonTween.OnFinished.Clear();
        HideButtonTween.OnFinished.Add(new EventDelegate(delegate()
        {
            ButtonParent.SetActive(false);
        }));
        HideButtonTween.Play();
    }

    public System.Collections.IEnumerator ActivateSparkleWithDelay(float time)
    {
        yield return new WaitForSeconds(time);

        if (basicSparkleFX != null)
        {
            basicSparkleFX.SetActive(true);
        }
    }

    public void ResetAdvertTimer()
    {
        advertTimerExpired = false;
        advertTimerEnd = null;
    }

    public void PreventButtonShow()
    {
        shouldShowButton = false;
    }

    public void ForceDataReset()
    {
        isDataSet = false;
    }
    
    public void OpenUriLink()
    {
        if (data == null)
        {
            return;
        } 

        // The URI comes from the current data; with no data the call does nothing.
        Singleton<DeepLinkManager>.Instance.HandleOnDeepLinkRequested(data.GetUri());
    }
    
    public string GetOfferID()
    {
        // Needs data to be set. A null or empty OfferId returns an empty string.
        if (!string.IsNullOrEmpty(data.OfferId))
        {
            return data.OfferId;
        }
        else
        {
            return string.Empty;
        }
    }

    public void ShowEffectCash()
    {
        // Activates every effect root; Update uses this as the show tween's callback.
        foreach (GameObject node in cashEffectRoots)
        {
            node.SetActive(true);
        }
    }
}
