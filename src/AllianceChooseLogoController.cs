/*
 * Builds a grid of logo tiles from the logo database, marks the starting logo with its name and
 * image, and hands the player's final pick back to whoever opened the screen. PushRoutine rebuilds
 * the tiles on each push and ends by setting mIsStarted. A tile's press calls ChooseLogo, which
 * moves the highlight, stores currentIconIndex and starts DoSetChosenLogo to refresh the preview
 * once setup is done. SubmitLogoChange passes currentIconIndex to exactly one receiver and then
 * closes the screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AllianceChooseLogoController : UIScreen
{
	public const string			prefabName						= "frontEnd_allianceChooseLogo";
	public LORNETIAText 				chosenLogoText					= null;
	public UnityEngine.UI.Image 				chosenLogoImage					= null;
	public GameObject			LogoScrollContent				= null;
	public GameObject			LogoPrefab						= null;
    /// <summary>
    /// Index into the logo database of the current pick. It is kept between pushes, so it stays as
    /// it was when no rule in PushRoutine picks a new one.
    /// </summary>
    private int                 currentIconIndex                = 0;
    private List<AllianceChooseLogoTileController> aclcList;

    private bool mIsStarted = false;
    private Coroutine mSetChosenRoutine = null;
    private System.Action<AllianceLogoData> mChooseLogoCallback = null;

    /// <summary>
    /// Drops the stored handle, so a later ChooseLogo does not try to stop a coroutine from before
    /// the screen was disabled.
    /// </summary>
    private void OnDisable()
    {
        mSetChosenRoutine = null;
    }

    public override void Setup()
    {
    }


	public override IEnumerator PushRoutine(ScreenInfo info)
	{

        if (aclcList != null)
        {
            aclcList.Clear();
        }
        else
        {
            aclcList = new List<AllianceChooseLogoTileController>();
        }

        foreach (Transform child in LogoScrollContent.transform)
        {
            Destroy(child.gameObject);
        }

        // Destroy only takes effect at the end of the frame. Waiting one frame lets the old tiles
        // go before new ones are added under the same parent.
        yield return null;

		int xoffset = 0;
		int yoffset = 0;
		int xincrement = 150;
		int yincrement = 150;
		int count = 0;
		
		List<AllianceLogoData> logoDatabase = AllianceLogoDataManager.Instance.GetDatabase();
		
		
		for (int index = 0; index < logoDatabase.Count; index++) 
		{
			AllianceLogoData data = logoDatabase[index];
			Vector3 newKeyframesLabelLocPos = new Vector3(xoffset, yoffset, LogoPrefab.transform.position.z);
			
			// Each tile is a copy of LogoPrefab moved under the scroll content. Its scale is reset
			// to one after parenting, and its position is set in the content's local space.
			GameObject DLCInfoPanelChild = (GameObject)Instantiate(LogoPrefab, LogoPrefab.transform.position, LogoPrefab.transform.rotation);
			DLCInfoPanelChild.transform.SetParent(LogoScrollContent.gameObject.transform);
			DLCInfoPanelChild.transform.localScale = Vector3.one;
			DLCInfoPanelChild.transform.localPosition = newKeyframesLabelLocPos;
            AllianceChooseLogoTileController t = DLCInfoPanelChild.GetComponent<AllianceChooseLogoTileController>();
            aclcList.Add(t);
            t.Selected.SetActive(false);
			t.LogoSprite.sprite = AllianceLogoDataManager.Instance.GetSprite(data);
            t.Index = index;
            t.ParentController = this;
            
            // Rows hold three tiles, 150 apart. Tile 0 is at x 0, tile 1 at x 150 and tile 2 at x
            // 300. Then xoffset returns to 0, yoffset grows by 150 and count restarts, so tile 3
            // sits at (0, 150).
            if (count < 2)
			{
				xoffset += xincrement;
				count ++;
			}
			else
			{
				xoffset = 0;
				yoffset += yincrement;
				count = 0;
			}
		}

		RectTransform rt = (RectTransform)LogoScrollContent.transform;
		// Only the height follows the rows; the width is kept. The height is whatever yoffset
		// reached in the loop, plus one row when the last row is only partly filled.
		rt.sizeDelta = new Vector2(rt.sizeDelta.x, count > 0 ? yoffset + yincrement : yoffset);

        // The starting index is picked in steps. With a real alliance name, the alliance's Symbol
        // is matched against logo names; otherwise the create screen's index is used. A logo
        // passed in the screen info then overrides both. If nothing matches, the previous value
        // stays.
        if (AllianceManager.Instance.PlayerAlliance.hasRealAllianceName())
        {
            for (int i = 0; i < logoDatabase.Count; i++)
            {
                if (logoDatabase[i].Name == AllianceManager.Instance.PlayerAlliance.Symbol)
                {
                    currentIconIndex = i;
                    break;
                }
            }
        }
        else
        {
            AllianceCreateController allianceCreateController = UIManager.Instance.TryGetScreen<AllianceCreateController>();
            if (allianceCreateController)
            {
                currentIconIndex = allianceCreateController.currentIconIndex;
            }
        }

        // The faction edit screen gives the logo it shows and takes the pick through its callback.
        AllianceLogoData shownLogo = info != null ? info.TryGet<AllianceLogoData>("logoData") : null;
        // The Contains check keeps IndexOf from giving -1 for a logo that is not in the database.
        if (shownLogo != null && logoDatabase.Contains(shownLogo))
        {
            currentIconIndex = logoDatabase.IndexOf(shownLogo);
        }
        mChooseLogoCallback = info != null ? info.TryGet<System.Action<AllianceLogoData>>("chooseLogoCallback") : null;

        foreach (AllianceChooseLogoTileController t in aclcList)
        {
            if(t.Index == currentIconIndex)
            {
                t.Selected.SetActive(true);
                break;
            }
        }


        // Skips the preview when the index is past the end of the database. The label shows the
        // localized form of the logo's name.
        if (logoDatabase.Count > currentIconIndex)
        {
            string logoAssetName = logoDatabase[currentIconIndex].Name;
            chosenLogoText.text = LORNETIALocalization.Get(logoAssetName);
            chosenLogoImage.overrideSprite = AllianceLogoDataManager.Instance.GetSprite(currentIconIndex);
        }

		mIsStarted = true;
	}
	
	/// <summary>
	/// Only one receiver gets the pick, in this order: the callback from the screen info, then the
	/// main alliance screen's top menu when the player has a real alliance name, else the create
	/// screen. The create screen reads the index that ChooseLogo already wrote into it.
	/// </summary>
	public void SubmitLogoChange()
	{
        if (mChooseLogoCallback != null)
        {
            mChooseLogoCallback(AllianceLogoDataManager.Instance.GetData(currentIconIndex));
        }
        // Avoids a crash when the screen is popped while the player is in the alliance create screen.
        else if (AllianceManager.Instance.PlayerAlliance.hasRealAllianceName())
        {
            AllianceMainController allianceMainController = UIManager.Instance.TryGetScreen<AllianceMainController>();
            if (allianceMainController && allianceMainController.topMenu)
            {
                allianceMainController.topMenu.OnNewLogoChosen(currentIconIndex);
            }
        }
        else
        {
            AllianceCreateController allianceCreateController = UIManager.Instance.TryGetScreen<AllianceCreateController>();
            if(allianceCreateController)
            {
                allianceCreateController.OnNewLogoChosen();
            }
        }

		CloseScreen();
	}

    public void ChooseLogo(int index, AllianceChooseLogoTileController tileController)
    {
        foreach (AllianceChooseLogoTileController t in aclcList)
        {
            t.Selected.SetActive(false);
        }
        tileController.Selected.SetActive(true);

        // When you create an alliance, the choose logo controller and create controller are instantiated in a different way (Queue push OR Push somewhere in PopupController/Screen Controller).
        // We get the current instance of the create screen instead of relying on a singleton lookup.
        if (!AllianceManager.Instance.PlayerAlliance.hasRealAllianceName())
        {
            AllianceCreateController allianceCreateController = UIManager.Instance.TryGetScreen<AllianceCreateController>();
            if (allianceCreateController)
            {
                allianceCreateController.currentIconIndex = index;
            }
        }

        currentIconIndex = index;

        if (mSetChosenRoutine != null)
        {
            StopCoroutine(mSetChosenRoutine);
        }

        mSetChosenRoutine = StartCoroutine(DoSetChosenLogo());
    }

    /// <summary>
    /// Waits frame by frame until PushRoutine has finished. It reads currentIconIndex after the
    /// wait, not when the coroutine began, so the latest pick is the one shown.
    /// </summary>
    IEnumerator DoSetChosenLogo()
    {
        while (!mIsStarted)
        {
            yield return null;
        }
        List<AllianceLogoData> logoDatabase = AllianceLogoDataManager.Instance.GetDatabase();

        if (logoDatabase.Count > currentIconIndex)
        {
            string logoAssetName = logoDatabase[currentIconIndex].Name;
            chosenLogoText.text = LORNETIALocalization.Get(logoAssetName);
            chosenLogoImage.overrideSprite = AllianceLogoDataManager.Instance.GetSprite(currentIconIndex);
        }
    }


}
