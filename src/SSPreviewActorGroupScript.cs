using UnityEngine;

public class SSPreviewActorGroupScript : MonoBehaviour
{
    public GameObject spawn_point;
    public GameObject panel_camera;
    public GameObject texture_object;
    public GameObject light_object;
    public CanvasGroup canvas;

    public UITweenController introTween;
    public UITweenController outroTween;

	public bool inMainMenu;

	// Use this for initialization
	void Start () 
    {
        // Only the direct parent's name is checked, so placing this under any other object, or
        // renaming the parent, leaves inMainMenu false. A missing parent throws here.
        if (transform.parent.gameObject.name == "UI_FrontEnd_MainMenu") // if this is the MainMenu
		{
             inMainMenu = true;
        }
	}
	
	// Update is called once per frame
	void Update () 
    {
    }

    public void SetIgnoreParentFlag(bool _tf)
    {
        // With no CanvasGroup assigned the call does nothing.
        if (canvas != null)
        {
            canvas.ignoreParentGroups = _tf;
        }
    }
}
