/*
 * Holds sidebar button setups as serializable plain classes. SidebarButton keeps the button
 * references and adds or removes an attention effect together with an alternate sprite.
 * SidebarContractButton switches the icon between a ready and a not-ready contract texture, and
 * SidebarRBEEventButton cycles event icons in a coroutine. None of this runs unless called, and
 * CycleEventButton needs a caller to start it as a coroutine and to stop it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.UI;

/// <summary>
/// Sidebar buttons
/// Contract / Event button
/// Link button
/// </summary>

[System.Serializable]
public class SidebarButton
{
    public GameObject       ButtonParent;
    public Button           button;
    public Sprite           spriteAlt;
    public GameObject       fxPrefab;
    public LORNETIAText          label;
    public LORNETIAText          stackCount;
    public GameObject       stackObject;
    public Transform        fxAttachNode;
    public GameObject       basicSparkleFX;
        
    protected GameObject fxInstance;
    
    public UITweenController ShowButtonTween;
    public UITweenController HideButtonTween;

    // --- Methods ---
    public void FixPrefab()
    {
        if (fxPrefab != null)
        {
            // Replaces the serialized prefab with what the prefab manager's FixPrefab returns,
            // before any effect is instantiated.
            fxPrefab = LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(fxPrefab) as GameObject;   
        }
    }
    
    public virtual void InstantiateFx()
    {
        // The effect is created once. Repeated calls keep the existing instance but apply the
        // alternate sprite again.
        if (fxInstance == null && fxPrefab != null)
        {
            fxInstance = fxAttachNode.InstantiateAsChild(fxPrefab);
        }
        if (spriteAlt != null)
        {
            button.image.overrideSprite = spriteAlt;
        }
    }
    
    public void DestroyFx()
    {
        if (fxInstance != null)
        {
            UnityEngine.Object.Destroy(fxInstance);
            fxInstance = null;
        }
        // The sprite override is cleared even when no effect existed.
        button.image.overrideSprite = null;
    }
}

[System.Serializable]
public class SidebarContractButton : SidebarButton
{
    // --- Members ---
    bool isReadySpSet;
    
    // --- Methods ---
    public virtual void InstantiateFx()
    {
        base.InstantiateFx();
        // The contract's attract icon is loaded into the first Image found on the effect or its
        // children, and only while the button isn't in the ready state.
        if (fxInstance != null && isReadySpSet == false)
        {
            Image fxImage = fxInstance.transform.GetComponentInChildren<Image>();
            if (fxImage != null)
            {
                string sideBarIcon = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.CashContract.data.SideBarAttractIcon;
                LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(sideBarIcon, fxImage);
            }
        }
    }
    
    public void SwitchContractButtonState(bool isReady, bool force = false)
    {
        // Reads as (HCContracts_Active && isReady != isReadySpSet) || force. With force the
        // texture reloads even when contracts are inactive or the state hasn't changed.
        if (Singleton<UIManager>.Instance.HCContracts_Active && isReady != isReadySpSet || force) 
        {
            var cashContract = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.CashContract;
            if(cashContract != null)
            {
                // The not-ready state shows the store texture of the first reward schedule entry's
                // bag.
                var bag = cashContract.data.RewardsSchedule[0].BaseBagData;
                string path = isReady ? cashContract.data.SideBarAttractIcon : bag.BagTextureStore;

                Image sideBarBtnImage = this.button.GetComponent<Image>();

                LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(path, sideBarBtnImage);

                // The state is recorded only after a texture was requested, so while the contract
                // is missing, the next call tries again.
                isReadySpSet = isReady;
            }
        }
    }
}

[System.Serializable]
public class SidebarRBEEventButton : SidebarButton
{
    public float RBEMarqueeWidth = 299f;
    public float IconSwitchInterval = 2f;
    public float MarqueeSpeedPixelPerSec = 50f;
    public Image RBEEventIcon;

    // --- Members ---
    List < RBEEventData > mEvents = null;
    /// <summary>
    /// Index of the event shown. It is kept across calls, so a restarted cycle continues where it
    /// stopped.
    /// </summary>
    int n = 0;
    public UITweenController IconShowTween;
    public UITweenController IconHideTween;
    private bool mMarqueeDone = false;
    
    private Vector3 startLocalPos;

    //--------------------------------------------
    public void Start()
    {
        
    }

    //--------------------------------------------
    public System.Collections.IEnumerator CycleEventButton(List<RBEEventData> events)
    {
        // Only the first list given is kept; later calls go on cycling the original events.
        if(mEvents == null)
        {
            mEvents = events;
        }

        if (stackCount != null)
        {
            stackObject.SetActive(true);
            int stackCban = Singleton<RBEManager>.Instance.GetCurrentRBEStackCount();
            stackCount.text = stackCban.ToString();

            // The stack badge stays visible only for a count of 1 or more.
            if (stackCban < 1)
            {
                stackObject.SetActive(false);
            }
        }

        // An empty or missing list ends the coroutine right after the badge update.
        if (mEvents != null && mEvents.Count > 0)
        {
            if(n >= mEvents.Count)
            {
                n = 0;
            }

            // Never exits, so the caller has to stop the coroutine. Each pass loads the icon,
            // shows it for IconSwitchInterval seconds, then waits for the hide tween to end before
            // moving on.
            while (true)
            {
                var ev = mEvents[n];

                LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(ev.EventSidebarIcon, RBEEventIcon);

                IconShowTween.Play();
                yield return new WaitForSeconds(IconSwitchInterval);
                IconHideTween.Play();

                while (IconHideTween.AnyTweenPlaying())
                {
                    yield return null;
                }

                // Wraps around: with 3 events the order is 0, 1, 2, 0.
                if (n < mEvents.Count - 1)
                {
                    n += 1;
                }
                else
                {
                    n = 0;
                }
            }
        }
    }
    
    public void OnCompleteTween()
    {
        mMarqueeDone = true;
    }
}
