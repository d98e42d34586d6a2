/*
 * A single tile in the logo picker holds its image and highlight object, and reports its own Index
 * back to the picker that set it up.
 */
using UnityEngine;

public class AllianceChooseLogoTileController : MonoBehaviour
{
	public UnityEngine.UI.Image LogoSprite = null;
	public GameObject Selected = null;
    private AllianceChooseLogoController parentController = null;
    private int index = 0;
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
	}

    public AllianceChooseLogoController ParentController
    {
        get;
        set;
    }

    public int Index
    {
        get;
        set;
    }

	/// <summary>
	/// A tile whose ParentController was never set does nothing when pressed.
	/// </summary>
	public void OnButtonPressed()
	{
		if(ParentController != null)
		{
			ParentController.ChooseLogo (Index, this);
		}
	}
}
