/*
 * Caches the first child Text and Image at start. Each frame it reads the current scene from the
 * SceneFlowManager singleton and returns early unless that scene is Battle or FrontEnd.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class DebugDisplayTimeScale : MonoBehaviour
{
    public Text          TimeValue;

    private Image        mImage;

	// Use this for initialization
	void Start ()
    {
	    // Replaces any Text assigned in the inspector with the first one found in children.
	    TimeValue = GetComponentInChildren<Text>();
        mImage    = GetComponentInChildren<Image>();
    }

	// Update is called once per frame
	void Update ()
    {
        if (   LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene() != SceneFlowManager.Scene.Battle 
            && LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene() != SceneFlowManager.Scene.FrontEnd)
        {
            return;
        }
    }
}
