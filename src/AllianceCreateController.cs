/*
 * Runs the alliance creation form: it clears the fields on each push, opens the logo picker,
 * checks the name and message locally, then sends a create request to the server. Results come
 * back through the onProcessPlayerAlliance event. HookComms subscribes to it on push and drops it
 * on pop or destroy, and mIsCommHooked keeps it to one subscription. currentIconIndex is public so
 * the logo picker can write the chosen index into it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using JsonFx.Json;

public class AllianceCreateController : UIScreen
{
	public const string		prefabName				= "frontEnd_allianceCreate";
	public UnityEngine.UI.InputField  			allianceNameInputField	= null;
	public LORNETIAText			logoNameText			= null;
	public UnityEngine.UI.Image			logoImage				= null;
	public UnityEngine.UI.InputField  			allianceMessageInputField	= null;
    public int              currentIconIndex        = 0;
    public UnityEngine.UI.Button mainAllianceButton       = null;
    public LORNETIAText CreateSoftCurrencyText = null;

    private bool            mIsCommHooked           = false;

    public AllianceCreateController()
    {
    }

    /// <summary>
    /// True whenever UIManager can find a create screen.
    /// </summary>
    public static bool isOpen
    {
        get
        {
            AllianceCreateController allianceCreateController = UIManager.Instance.TryGetScreen<AllianceCreateController>();
            return allianceCreateController != null;
        }
    }

    public override void Setup()
    {
        allianceNameInputField.keyboardType = TouchScreenKeyboardType.ASCIICapable;
        allianceNameInputField.onValidateInput += ValidateChatEntry;
        allianceMessageInputField.keyboardType = TouchScreenKeyboardType.ASCIICapable;
        allianceMessageInputField.onValidateInput += ValidateChatEntry;

    }

	public override IEnumerator PushRoutine(ScreenInfo info)
	{
        yield return null;
        ResetFields();
        HookComms(true);
	}

	public override IEnumerator PopRoutine()
	{
        HookComms(false);
		yield return null;
	} 

    private void OnDestroy()
    {
        HookComms(false);
    }

    /// <summary>
    /// Acts only when the requested state differs from the current one. Repeated calls neither add
    /// a second handler nor remove one that is not there.
    /// </summary>
    private void HookComms(bool hook)
    {
        if (mIsCommHooked != hook)
        {
            if (hook)
            {
                ICMultiplayer.Instance.onProcessPlayerAlliance += OnProcessPlayerAlliance;
            }
            else
            {
                if (ICMultiplayer.HasInstance)
                {
                    ICMultiplayer.Instance.onProcessPlayerAlliance -= OnProcessPlayerAlliance;
                }
            }

            mIsCommHooked = hook;
        }
    }


    /// <summary>
    /// Resets to logo 0. The label gets the raw logo name rather than the localized one, and that
    /// same text is then the key for the sprite lookup.
    /// </summary>
    public void ResetFields()
    {
        allianceNameInputField.text = string.Empty;
        currentIconIndex = 0;
        logoNameText.text = AllianceLogoDataManager.Instance.GetData(currentIconIndex).Name;
        logoImage.overrideSprite = AllianceLogoDataManager.Instance.GetSprite(logoNameText.text);
        allianceMessageInputField.text = string.Empty;

        CreateSoftCurrencyText.text = MiscParams.AllianceCreateCost.ToString();
    }

    /// <summary>
    /// The checks run in order: blank name, name not letters or digits, profane name, profane
    /// message, then too little soft currency. The first failure shows a popup, plays the error
    /// sound and returns.
    /// </summary>
    public void OnCreateAllianceButtonClicked()
    {
        string allianceName = allianceNameInputField.text;
        string logoName = AllianceLogoDataManager.Instance.GetData(currentIconIndex).Name;
        string allianceMessage = allianceMessageInputField.text;


        // Spaces are removed only for the blank check, so a name of only spaces fails there. The
        // later checks see the name as typed.
        string allianceNameNoSpaces = allianceName.Replace(" ", string.Empty);


        // Cannot create alliance with an almost-empty name.
        if (AllianceData.isRealAllianceName(allianceNameNoSpaces) == false)
        {
            string titleString = LORNETIALocalization.Get("!!CREATE_ALLIANCE_FAILED_TITLE");
            string textString = LORNETIALocalization.Get("!!CREATE_ALLIANCE_FAILED_BLANKNAME");
            SimplePopupController.Instance.ShowMessage(titleString, textString);
            LORNETIASoundPlayer.Instance.PlayErrorSound();
            return;
        }

        if (!TFUtils.IsLetterOrDigit(allianceName))
        {
            string titleString = LORNETIALocalization.Get("!!CREATE_ALLIANCE_FAILED_TITLE");
            string textString = LORNETIALocalization.Get("!!CREATE_ALLIANCE_FAILED_NONASCII");
            SimplePopupController.Instance.ShowMessage(titleString, textString);
            LORNETIASoundPlayer.Instance.PlayErrorSound();
            return;
        }

        // Profanity checker.
        if (ProfanityFilterDataManager.Instance != null)
        {
            if (ProfanityFilterDataManager.Instance.ContainsProfanity(allianceName) == true)
            {
                string titleString = LORNETIALocalization.Get("!!CREATE_ALLIANCE_FAILED_TITLE");
                string textString = LORNETIALocalization.Get("!!CREATE_ALLIANCE_FAILED_PROFANITY_NAME");
                SimplePopupController.Instance.ShowMessage(titleString, textString);
                LORNETIASoundPlayer.Instance.PlayErrorSound();
                return;
            }


            if (ProfanityFilterDataManager.Instance.ContainsProfanity(allianceMessage) == true)
            {
                string titleString = LORNETIALocalization.Get("!!CREATE_ALLIANCE_FAILED_TITLE");
                string textString = LORNETIALocalization.Get("!!CREATE_ALLIANCE_FAILED_PROFANITY_MOTD");
                SimplePopupController.Instance.ShowMessage(titleString, textString);
                LORNETIASoundPlayer.Instance.PlayErrorSound();
                return;
            }
        }


        // The request goes out only when the player's soft currency covers the same cost that
        // ResetFields displays.
        if (PlayerInfoScript.Instance.SaveData.ResourcesData.SoftCurrency < MiscParams.AllianceCreateCost)
        {
            ShowNoMoneyPopup();
        }
        else
        {
            // The name, message and current logo name go into the request. The op is registered
            // with BlockTillMessage for ALLIANCE_CREATED before it is executed.
            TFServerOp serverop = Multiplayer.Multiplayer.CreateAlliance(SessionManager.Instance.theSession, allianceName, allianceName, allianceMessage, "Headline", logoName, "language", "open", "00000000", OnCreateAllianceCallBack);
            ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.ALLIANCE_CREATED, null, serverop);
            serverop.Execute();
        }
    }

    /// <summary>
    /// Analytics is tracked only on success, but the alliance menu is opened either way.
    /// </summary>
    void OnCreateAllianceCallBack(bool success, Dictionary<string, object> dict)
    {
        if (success)
        {
            WPAnalyticsManager.Instance.TrackAllianceData("Create", 4, null);
        }
        BottomMenuController.Instance.OnClickButton(MenuType.Alliance);
    }

    void ShowNoMoneyPopup()
    {
        string titleString = LORNETIALocalization.Get("!!CREATE_ALLIANCE_NO_MONEY_TITLE");
        string textString = LORNETIALocalization.Get("!!CREATE_ALLIANCE_FAILED_MONEY");
        SimplePopupController.Instance.ShowMessage(titleString, textString);
        LORNETIASoundPlayer.Instance.PlayErrorSound();
    }
	
	/// <summary>
	/// Passes no screen info, so the picker has no callback. When the player has no real alliance
	/// name, the picker writes the pick into currentIconIndex and calls OnNewLogoChosen on submit.
	/// </summary>
	public void OnChooseLogoClicked()
	{
		UIManager.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_allianceChooseLogo"), null);
	}

	/// <summary>
	/// Unlike ResetFields, this looks up the sprite by index rather than by name.
	/// </summary>
	public void OnNewLogoChosen()
	{
        logoNameText.text = AllianceLogoDataManager.Instance.GetData(currentIconIndex).Name;
        logoImage.overrideSprite = AllianceLogoDataManager.Instance.GetSprite(currentIconIndex);
	}

    public void OnCreateAllianceExists()
    {
        string titleString = LORNETIALocalization.Get("!!CREATE_ALLIANCE_ALREADY_EXISTS_TITLE");
        string textString = LORNETIALocalization.Get("!!CREATE_ALLIANCE_FAILED_ALREADY_EXISTS");
        SimplePopupController.Instance.ShowMessage(titleString, textString);
        LORNETIASoundPlayer.Instance.PlayErrorSound();
    }

    public void OnAllianceCreatedSuccessfully()
    {
        // Update if somehow state change happened.
        PlayerInfoScript.Instance.SaveWP(null);

        // Joining an alliance.
        GameAchievementDataDataManager.Instance.SetAchievement(AchievementConditionType.Join_Alliance, 1);
    }

    /// <summary>
    /// Only the already-exists error and create success are handled; other results are ignored.
    /// </summary>
    private void OnProcessPlayerAlliance(ICMultiplayer.AllianceProcessResult result)
    {
        switch (result)
        {
            case ICMultiplayer.AllianceProcessResult.ErrorCreateAlreadyExists:
                OnCreateAllianceExists();
                break;

            case ICMultiplayer.AllianceProcessResult.SuccessCreate:
                OnAllianceCreatedSuccessfully();
                break;
        }   
    }

    /// <summary>
    /// Surrogate halves are replaced with '\0', which the Unity input field treats as rejecting the
    /// character. This keeps characters outside the basic plane out of both fields.
    /// </summary>
    private char ValidateChatEntry(string text, int charIndex, char addedChar)
    {
        if (char.IsSurrogate(addedChar))
        {
            return '\0';
        }
        return addedChar;
    }

}
