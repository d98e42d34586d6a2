using UnityEngine;
using UnityEngine.UI;

public class DebugDisplayTutorialState : MonoBehaviour
{
    public Text DisplayBlock;
    public Text DisplayState;

	// Use this for initialization
	void Start ()
    {

	}
	
	// Update is called once per frame
	void Update ()
    {
        // GameObject.Find only sees active objects, and renaming that object breaks this lookup.
        GameObject tutorialWideAreaOverlayGo = GameObject.Find("LoadingScenePanel_DONOTRENAME");
        if (tutorialWideAreaOverlayGo != null)
        {
            return;
        }
        
    }
}
