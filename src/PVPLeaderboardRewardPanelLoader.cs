/*
 * Lazily builds a single reward controller from the prefab named by prefabName, loaded through the
 * resource manager and instantiated under this object, and points its canvas at the scene UI
 * camera when one is set. Hiding waits a frame, keeps waiting while the hide tween plays, then
 * destroys the controller, so the next GetController call builds a fresh one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class PVPLeaderboardRewardPanelLoader: Singleton<PVPLeaderboardRewardPanelLoader>
{
    public Camera UICameraFromScene;
    private PVPLeaderboardRewardController theController = null;
    public string prefabName;
    private UITweenController mHideTween;


    /// <summary>
    /// The built controller is cached, so later calls return the same instance until
    /// DestroyController clears it.
    /// </summary>
    public PVPLeaderboardRewardController GetController()
    {
        if (null == theController)
        {
            GameObject prefab = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(prefabName) as GameObject;
            GameObject element = gameObject.InstantiateAsChild(prefab);
            
            if (UICameraFromScene != null)
            {
                Canvas canvasToConfigure = element.GetComponent<Canvas>();

                if(canvasToConfigure != null)
                {
                    canvasToConfigure.worldCamera = UICameraFromScene;
                }
            }

            theController = element.GetComponent<PVPLeaderboardRewardController>();
        }

        return theController;
    }


    public bool HasController()
    {
        return theController != null;
    }


    public void DestroyController()
    {
        // Expects a live controller; callers can check HasController first.
        Destroy(theController.gameObject);
        theController = null;
    }

    public void MenuHideFunc()
    { 
        StartCoroutine(WaitForHideTweenCo());     
    }

    private IEnumerator WaitForHideTweenCo()
    {
        yield return new WaitForEndOfFrame();

        // Polls every 0.1 seconds; a null tween skips the wait entirely.
        while(mHideTween != null && mHideTween.AnyTweenPlaying() == true)
        {
            yield return new WaitForSeconds(0.1f);
        }

        DestroyController();
    }
}
