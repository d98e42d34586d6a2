/*
 * Moves a shared background's top and bottom sections under roots passed in by the caller and
 * dresses them for either a fight card or the current faction feud. Both paths recolor listed
 * Texts and Images with four theme colors, shift gradient luminance, and load skyline and OTA art
 * through the resource manager's on-demand texture loader. The fight-card path shows or hides each
 * OTA image depending on whether its art path is set. The feud path loads only art whose name
 * differs from the texture already shown, and never hides an image.
 */
using UnityEngine;
using UnityEngine.UI;

public class PVEBackgroundScript : MonoBehaviour {

    public GameObject topSectionRoot;
    public GameObject bottomSectionRoot;

    [Header("ODL Art")]
    public Image OTALogoImage;
    public Image OTAEdge1;
    public Image OTAEdge2;
    public Image skylineImage;
    public Image skylineGenericImage;

    /// <summary>
    /// Skyline texture paths are built as this prefix plus Skyline_ plus a theme name.
    /// </summary>
    public const string skylinesResourcePath = "UI/Skylines/";

    [Header("Colorize Images / Texts")]
    public GameObject[] BGColor1;
    public GameObject[] BGColor2;
    public GameObject[] AccentColor1;
    public GameObject[] AccentColor2;
    public Image[] LightGradients;
    public Image[] DarkGradients;

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void PopulateBitzBackground(GameObject topRoot, GameObject bottomRoot, FightCard currentFightCard, MapNodeTemplateData mapTemplateData)
    {
        // SetParent keeps the world position by default, so localPosition is zeroed afterwards to
        // pin each section to its new root's origin.
        topSectionRoot.transform.SetParent(topRoot.transform);
        topSectionRoot.GetComponent<RectTransform>().localPosition = Vector3.zero;

        bottomSectionRoot.transform.SetParent(bottomRoot.transform);
        bottomSectionRoot.GetComponent<RectTransform>().localPosition = Vector3.zero;

        fightCardColorize(currentFightCard.Data.PrimaryColor_1, currentFightCard.Data.PrimaryColor_2, currentFightCard.Data.SecondaryColor_1, currentFightCard.Data.SecondaryColor_2);

        // Skyline art loads only when map template data is given. Orlando_Tut reuses the Orlando
        // skyline and a null theme becomes Generic, so Orlando_Tut gives
        // UI/Skylines/Skyline_Orlando. The generic skyline is loaded into its own image alongside
        // the themed one.
        if (mapTemplateData != null)
        {
            string BGTheme = mapTemplateData.BGTheme;

            switch (BGTheme)
            {
                case "Orlando_Tut":
                    BGTheme = "Orlando";
                    break;
                case null:
                    BGTheme = "Generic";
                    break;
            }

            string skylineFilePath = skylinesResourcePath + "Skyline_" + BGTheme;

            LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(skylineFilePath, skylineImage);
            LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(skylinesResourcePath + "Skyline_Generic", skylineGenericImage);
        }

        // The logo uses BattleHubImageOTA, while both edges share CardHubImageOTA; an empty path
        // hides the image.
        if (OTALogoImage != null)
        {
            if(!string.IsNullOrEmpty(currentFightCard.Data.BattleHubImageOTA))
            {
                LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(currentFightCard.Data.BattleHubImageOTA, OTALogoImage);
                OTALogoImage.gameObject.SetActive(true);
            }
            else
            {
                OTALogoImage.gameObject.SetActive(false);
            }
        }

        if (OTAEdge1 != null)
        {
            if(!string.IsNullOrEmpty(currentFightCard.Data.CardHubImageOTA))
            {
                LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(currentFightCard.Data.CardHubImageOTA, OTAEdge1);
                OTAEdge1.gameObject.SetActive(true);
            }
            else
            {
                OTAEdge1.gameObject.SetActive(false);
            }
        }

        if (OTAEdge2 != null)
        {
            if(!string.IsNullOrEmpty(currentFightCard.Data.CardHubImageOTA))
            {
                LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(currentFightCard.Data.CardHubImageOTA, OTAEdge2);
                OTAEdge2.gameObject.SetActive(true);
            }
            else
            {
                OTAEdge2.gameObject.SetActive(false);
            }
        }
    }

    public void PopulateFeudBackground(GameObject topRoot, GameObject bottomRoot)
    {
        topSectionRoot.transform.SetParent(topRoot.transform);
        topSectionRoot.GetComponent<RectTransform>().localPosition = Vector3.zero;

        bottomSectionRoot.transform.SetParent(bottomRoot.transform);
        bottomSectionRoot.GetComponent<RectTransform>().localPosition = Vector3.zero;

        // Colors change only when a feud is active. With no feud, the OTA images are left as they
        // are and only the generic skylines load.
        FactionFeudData feudData = Singleton<FactionFeudManager>.Instance.curFactionFeud;

        if (feudData != null)
            fightCardColorize(feudData.primaryColor1, feudData.primaryColor2, feudData.secondaryColor1, feudData.secondaryColor2);

        if (OTALogoImage != null && feudData != null && !string.IsNullOrEmpty(feudData.battleHubOTAArt))
        {
            // Loading is skipped when one name ends with the other; see
            // CheckIfTextureNamesDifferent.
            if(CheckIfTextureNamesDifferent(feudData.battleHubOTAArt, OTALogoImage.sprite.texture.name))
            {
                LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(feudData.battleHubOTAArt, OTALogoImage);
                OTALogoImage.gameObject.SetActive(true);
            }
        }

        if (OTAEdge1 != null && feudData != null && !string.IsNullOrEmpty(feudData.backgroundOTAArt))
        {
            if (CheckIfTextureNamesDifferent(feudData.backgroundOTAArt, OTAEdge1.sprite.texture.name))
            {
                LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(feudData.backgroundOTAArt, OTAEdge1);
                OTAEdge1.gameObject.SetActive(true);
            }
        }

        if (OTAEdge2 != null && feudData != null && !string.IsNullOrEmpty(feudData.backgroundOTAArt))
        {
            if (CheckIfTextureNamesDifferent(feudData.backgroundOTAArt, OTAEdge2.sprite.texture.name))
            {
                LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(feudData.backgroundOTAArt, OTAEdge2);
                OTAEdge2.gameObject.SetActive(true);
            }
        }

        // The feud background always uses the Generic skyline, here loaded into both skyline
        // images.
        if (skylineImage != null && skylineGenericImage != null)
        {
            string BGTheme = "Generic";
            string skylineFilePath = skylinesResourcePath + "Skyline_" + BGTheme;

            LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(skylineFilePath, skylineImage);
            LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(skylinesResourcePath + "Skyline_Generic", skylineGenericImage);
        }
    }

    /// <summary>
    /// Gradient luminance is adjusted from each image's current color, not a stored original, so
    /// every call starts from whatever the previous call left. Light gradients use .666 and dark
    /// gradients use -.72, each with its own flag.
    /// </summary>
    void fightCardColorize(Color primaryColor1, Color primaryColor2, Color secondaryColor1, Color secondaryColor2)
    {
        fightCardColorizeArray(BGColor1, primaryColor1);
        fightCardColorizeArray(BGColor2, primaryColor2);
        fightCardColorizeArray(AccentColor1, secondaryColor1);
        fightCardColorizeArray(AccentColor2, secondaryColor2);

        foreach (Image img in LightGradients)
        {
            img.color = HSVColorUtility.ModulateLuminanceByPercent(img.color, .666f, true);
        }
        foreach (Image img in DarkGradients)
        {
            img.color = HSVColorUtility.ModulateLuminanceByPercent(img.color, -.72f, false);
        }
    }

    /// <summary>
    /// Null entries are skipped, and an object with both a Text and an Image gets the color on
    /// both.
    /// </summary>
    void fightCardColorizeArray(GameObject[] array, Color newColor)
    {
        for(int i = 0; i < array.Length; i++)
        {
            if(array[i] == null)
                continue;

            if(array[i].GetComponent<Text>() != null)
            {
                array[i].GetComponent<Text>().color = newColor;
            }

            if(array[i].GetComponent<Image>() != null)
            {
                array[i].GetComponent<Image>().color = newColor;
            }
        }
    }

    /// <summary>
    /// Compares only the trailing characters, as many as the shorter name has, so a path matches a
    /// texture name that equals its tail. For Art/Logo_A and Logo_A, minCount is 6, both tails are
    /// Logo_A and the result is false. An empty name makes both tails empty, which also gives
    /// false.
    /// </summary>
    bool CheckIfTextureNamesDifferent(string texName1, string texName2)
    {
        int minCount = Mathf.Min(texName1.Length, texName2.Length);

        int index1 = texName1.Length - minCount;
        int index2 = texName2.Length - minCount;

        string texShortName1 = texName1.Substring(index1, minCount);
        string texShortName2 = texName2.Substring(index2, minCount);

        if(texShortName1 == texShortName2)
        {
            return false;
        }
        return true;
    }

}
