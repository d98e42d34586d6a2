/*
 * Boost slot button. It shows an icon sprite, or hides it when there is none, and a selected state
 * that toggles the selected graphic and the popup pointer together. Selection changes are applied
 * only when the value actually changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class BoostsButtonScript : MonoBehaviour 
{
    public Image BoostIcon;
    public Image SelectedStateGraphic;
	public Image PopupPointerGraphic;
    
    bool mIsSelected = false;

    /// <summary>
    /// Calls ApplySelected directly, because SetSelected(false) would skip the graphics when
    /// mIsSelected is already false.
    /// </summary>
    public void SetDefault()
    {
        SetEmpty();
        mIsSelected = false;
        ApplySelected();
    }
    
	public void SetEmpty()
	{
        if(BoostIcon)
        {
            BoostIcon.gameObject.SetActive(false);
        }

	}
	
	public void Populate()
	{
		if(BoostIcon)
		{
			BoostIcon.gameObject.SetActive(true);
		}
	}

    /// <summary>
    /// Loads link_logo as a Sprite through the resource manager; if no sprite comes back,
    /// PopulateIcon hides the icon.
    /// </summary>
    public void PopulateLink(LinkBonusItem linkInfo)
    {
        Sprite sprite = (Sprite)LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(linkInfo.link_logo, typeof(Sprite));
        PopulateIcon(sprite);
    }
    
    public void PopulateIcon(Sprite spr)
    {
        if(BoostIcon)
        {
            if(spr)
            {
                BoostIcon.gameObject.SetActive(true);
                BoostIcon.sprite = spr;
            }
            else
            {
                BoostIcon.gameObject.SetActive(false);
            }
        }
    }
    
    public void SetSelected( bool aSelected )
    {
        if ( mIsSelected != aSelected )
        {
            mIsSelected = aSelected;
            ApplySelected();
        }
    }
    private void ApplySelected()
    {
        if(SelectedStateGraphic)
        {
            SelectedStateGraphic.gameObject.SetActive( mIsSelected );
        }
		if(PopupPointerGraphic)
		{
			PopupPointerGraphic.gameObject.SetActive( mIsSelected );
		}
    }
}
