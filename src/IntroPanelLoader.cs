/*
 * Lazily creates the intro panel from a prefab and keeps one cached controller until it is
 * destroyed.
 */
using UnityEngine;

public class IntroPanelLoader : Singleton<IntroPanelLoader>
{
    public Camera UICameraFromScene;

    IntroPanelController theController;

    public string prefabName;
    /// <summary>
    /// On first call, loads the prefab named prefabName, instantiates it as a child of this object,
    /// points its Canvas at UICameraFromScene if both exist, and caches its IntroPanelController;
    /// later calls return the cache.
    /// </summary>
    public IntroPanelController GetController()
    {
        if (null == theController)
        {
            var resource = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(prefabName) as GameObject;
            GameObject child = gameObject.InstantiateAsChild(resource);

            if (UICameraFromScene != null)
            {
                var canv = child.GetComponent<Canvas>();

                if (canv != null)
                    canv.worldCamera = UICameraFromScene;
            }
            theController = child.GetComponent<IntroPanelController>();
        }

        return theController;
    }

    public bool HasController()
    {
        return (theController != null);
    }

    /// <summary>
    /// Destroys the whole panel object and clears the cache, so the next GetController builds a new
    /// one.
    /// </summary>
    public void DestroyController()
    {
        Destroy(theController.gameObject);
        theController = null;
    }
}
