/*
 * Creates the sales offer popup on demand from a named resource and caches it. GetController
 * instantiates the prefab once under this object, points its Canvas at the scene UI camera and
 * returns the same controller on later calls. DestroyController destroys it and clears the cache,
 * so the next call builds a new one.
 */
using UnityEngine;

public class SalesOfferPopupControllerLoader : Singleton<SalesOfferPopupControllerLoader>
{
    public Camera UICameraFromScene;
    private SalesOfferPopupController theController;

    public string prefabName;
    public bool DebugSalesPopup;

    // =======================================================
    //  Public Members
    // =======================================================
    public SalesOfferPopupController GetController()
    {
        // Unity's null test also counts a destroyed controller as missing, so a popup destroyed
        // elsewhere is rebuilt on the next call.
        if (null == theController)
        {
            Object prefab = LORNETIAResourceManager.Instance.LoadResource(prefabName);

            GameObject go = gameObject.InstantiateAsChild(prefab as GameObject);
            if (UICameraFromScene != null)
            {
                // Get the canvas ref, use the camera passed in
                Canvas cn = go.GetComponent<Canvas>();
                if (cn != null)
                    cn.worldCamera = UICameraFromScene;
            }
            
            theController = go.GetComponent<SalesOfferPopupController>();
        }

        return theController;
    }

    // =======================================================
    //  Public Members
    // =======================================================
    public void DestroyController()
    {
        // Expects a controller already created by GetController.
        Destroy(theController.gameObject);
        theController = null;
    }
    
    // =======================================================
    //  Debug Stuff
    // =======================================================
    private void Update()
    {
        // Inspector debug switch: ticking it spawns the popup once, then it turns itself off.
        if (DebugSalesPopup)
        {
            GetController();
            DebugSalesPopup = false;
        }
    }
}
