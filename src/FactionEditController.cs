/*
 * Drives one screen that both creates a new faction and edits the player's existing one. Which
 * mode it uses is decided each time the screen is pushed, by whether the player's alliance already
 * has a real name. Setup wires the input-field listeners and the multiplayer alliance event, and
 * OnDestroy removes them again. Input callbacks keep the name-rule feedback, the character counts
 * and the create button in step with the fields. The recruitment-status index and the logo data
 * live in properties whose setters refresh their labels and sprite. Create sends one server
 * request; Confirm runs a coroutine that sends only the changed values, one after another, and
 * then pops the screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class FactionEditController : UIScreen
{
    #region Constants
    public const string PREFAB_NAME = "frontEnd_allianceCreate";
    /// <summary>
    /// Order matters here. Index 0 is the default that Reset sets for a new faction, and the
    /// prev/next buttons cycle through the entries in this order. The third value of each entry is
    /// the string sent to the server and compared with the alliance's recruitment status.
    /// </summary>
    private static readonly RecruitmentStatus[] RECRUITMENT_STATUSES = new RecruitmentStatus[] {
        new RecruitmentStatus("!!FACTION_RECRUITMENT_OPEN","!!FACTION_RECRUITMENT_OPEN_DESC","open"),
        new RecruitmentStatus("!!FACTION_RECRUITMENT_CLOSED","!!FACTION_RECRUITMENT_CLOSED_DESC","closed"),
        new RecruitmentStatus("!!FACTION_RECRUITMENT_REQUEST_ONLY","!!FACTION_RECRUITMENT_REQUEST_ONLY_DESC","request_only"),
    };
    #endregion

    [Header("Faction Create")]
    [SerializeField] private LORNETIAText screenTitle = null;

    [SerializeField] private Image logo = null;

    [SerializeField] private InputField factionName = null;
    [SerializeField] private LORNETIAText factionNameValidation = null;

    [SerializeField] private InputField messageOfTheDay = null;
    [SerializeField] private LORNETIAText messageOfTheDayCharCount = null;

    [SerializeField] private InputField recruitingMessage = null;
    [SerializeField] private LORNETIAText recruitingMessageCharCount = null;

    [SerializeField] private LORNETIAText createCost = null;

    [SerializeField] private Button createButton = null;
    [SerializeField] private Button confirmButton = null;

    /// <summary>
    /// One limit shared by the message-of-the-day and recruiting-message fields, used by both input
    /// filters and both character counters.
    /// </summary>
    [SerializeField] private int maxMessageCharCount = 140;

    [SerializeField] private LORNETIAText recruitmentStatusTitle = null;
    [SerializeField] private LORNETIAText recruitmentStatusSubtitle = null;
    [SerializeField] private Button prevButton = null;
    [SerializeField] private Button nextButton = null;

    /// <summary>
    /// Backing store for logoData; assign through that property so the logo image is refreshed too.
    /// </summary>
    private AllianceLogoData m_LogoData = null;

    /// <summary>
    /// Leaf Class used to hold faction name validation properties
    /// </summary>
    public class FactionNameValidator
    {
        /// <summary>
        /// Localization key shown as the rule's text; the same key is rendered in gray or green
        /// depending on the result.
        /// </summary>
        private string description;
        private Func<string, bool> validateMethod;

        public FactionNameValidator(string description, Func<string, bool> validateMethod)
        {
            this.description = description;
            this.validateMethod = validateMethod;
        }

        /// <summary>
        /// Holds the result of the most recent Validate call only, so it must be read after
        /// Validate; RefreshFactionNameValidation relies on this.
        /// </summary>
        public bool isValid { get; private set; }

        /// <summary>
        /// Validate the input string
        /// </summary>
        public string Validate(string input)
        {
            // Null or empty input fails without calling the rule, so each rule lambda can assume a
            // non-empty string; the line returned is green when the rule passes and gray when it
            // fails.
            this.isValid = !string.IsNullOrEmpty(input) ? this.validateMethod(input) : false;
            return !isValid ? string.Format("<color=gray>{0}</color>", LORNETIALocalization.Get(description)) : string.Format("<color=#00C800>{0}</color>", LORNETIALocalization.Get(description));
        }
    }

    private class RecruitmentStatus
    {
        public string title;
        public string subtitle;
        public string serverParam;

        public RecruitmentStatus(string title, string subtitle, string serverParam)
        {
            this.title = title;
            this.subtitle = subtitle;
            this.serverParam = serverParam;
        }
    }

    /// <summary>
    /// Rules are checked and displayed in this order, one per line. Length is measured after
    /// trimming, so "  ab  " counts as 2 characters and fails while "abc" passes. The second rule
    /// allows only letters, digits and whitespace, so "A-Team" fails. The profanity rule passes
    /// whenever no filter manager exists.
    /// </summary>
    private FactionNameValidator[] factionNameValidators = new FactionNameValidator[] {
        new FactionNameValidator("!!FACTION_NAME_VALIDATE_LENGTH", (input) => { return 3 <= input.Trim().Length && input.Trim().Length <= 18; }),
        new FactionNameValidator("!!FACTION_NAME_VALIDATE_NO_SPECIAL", (input) => { return input.All (c => char.IsLetterOrDigit (c) || char.IsWhiteSpace (c)); }),
        new FactionNameValidator("!!FACTION_NAME_VALIDATE_PROFANITY", (input) => { return (ProfanityFilterDataManager.Instance == null || !ProfanityFilterDataManager.Instance.ContainsProfanity (input)); })
    };


    /// <summary>
    /// Setting this also looks up the matching sprite and applies it to the logo image, so every
    /// logo change should go through here.
    /// </summary>
    private AllianceLogoData logoData
    {
        get { return m_LogoData; }
        set 
        { 
            m_LogoData = value;
            logo.overrideSprite = AllianceLogoDataManager.Instance.GetSprite(m_LogoData);
        }
    }


    private int m_CurrRecruitmentStatusIndex;
    /// <summary>
    /// Index into RECRUITMENT_STATUSES. The setter rewrites both status labels from the localized
    /// title and subtitle, so the value must stay within 0 to Length - 1.
    /// </summary>
    private int currRecruitmentStatusIndex
    {
        get { return m_CurrRecruitmentStatusIndex; }
        set 
        { 
            m_CurrRecruitmentStatusIndex = value;
            recruitmentStatusTitle.text = LORNETIALocalization.Get(RECRUITMENT_STATUSES[m_CurrRecruitmentStatusIndex].title);
            recruitmentStatusSubtitle.text = LORNETIALocalization.Get(RECRUITMENT_STATUSES[m_CurrRecruitmentStatusIndex].subtitle);
        }
    }


    public override void Setup()
    {
        // The same MiscParams cost shown here is checked against the player's soft currency in
        // OnClickCreate.
        this.createCost.text = MiscParams.AllianceCreateCost.ToString();

        this.factionName.onValueChanged.AddListener(OnFactionNameChanged);
        this.messageOfTheDay.onValidateInput += OnValidateMessageOfTheDay;
        this.messageOfTheDay.onValueChanged.AddListener(OnMessageOfTheDayChanged);
        this.recruitingMessage.onValidateInput += OnValidateRecruitingMessage;
        this.recruitingMessage.onValueChanged.AddListener(OnRecruitingMessageChanged);
        // Subscribes to alliance processing results; OnDestroy removes this subscription and the
        // field listeners again.
        Singleton<ICMultiplayer>.Instance.onProcessPlayerAlliance += OnProcessPlayerAlliance;
    }



    private void OnDestroy()
    {
        this.factionName.onValueChanged.RemoveListener(OnFactionNameChanged);
        this.messageOfTheDay.onValidateInput -= OnValidateMessageOfTheDay;
        this.messageOfTheDay.onValueChanged.RemoveListener(OnMessageOfTheDayChanged);
        this.recruitingMessage.onValidateInput -= OnValidateRecruitingMessage;
        this.recruitingMessage.onValueChanged.RemoveListener(OnRecruitingMessageChanged);
        // Only unsubscribes while the multiplayer singleton still exists.
        if (Singleton<ICMultiplayer>.HasInstance)
        {
            Singleton<ICMultiplayer>.Instance.onProcessPlayerAlliance -= OnProcessPlayerAlliance;
        }
    }


    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        // if current alliance has a name, this is a EDIT faction, else it is a CREATE faction
        if (Singleton<AllianceManager>.Instance.PlayerAlliance.hasRealAllianceName ())
        {
            Populate(Singleton<AllianceManager>.Instance.PlayerAlliance);
            this.factionName.interactable = false;
            this.factionNameValidation.gameObject.SetActive(false);
            this.createButton.gameObject.SetActive(false);
            this.confirmButton.gameObject.SetActive(true);
            this.screenTitle.text = LORNETIALocalization.Get("!!FACTION_EDIT_TITLE");

            // In edit mode the player's own member record decides what can change.
            // EditFactionDetails unlocks both message fields, and EditFactionStatus unlocks the
            // status cycle buttons; the name field stays locked in either case.
            AllianceUserData memberData = Singleton<AllianceManager>.Instance.GetAllianceUserData(Singleton<SessionManager>.Instance.PlayerID); // member data of me
            FactionPermissionData permissions = FactionPermissionsDataManager.GetMemberPermissions(memberData); // permissions of me
            if (permissions.EditFactionDetails)
            {
                this.messageOfTheDay.interactable = true;
                this.recruitingMessage.interactable = true;
            }
            else
            {
                this.messageOfTheDay.interactable = false;
                this.recruitingMessage.interactable = false;
            }
            if (permissions.EditFactionStatus)
            {
                this.prevButton.interactable = true;
                this.nextButton.interactable = true;
            }
            else
            {
                this.prevButton.interactable = false;
                this.nextButton.interactable = false;

            }

        }
        else
        {
            // Create mode starts from blank fields, the first logo and the first recruitment
            // status. The create button's interactable state then comes from the name validation
            // that Reset triggers.
            Reset();
            this.factionName.interactable = true;
            this.factionNameValidation.gameObject.SetActive(true);
            this.createButton.gameObject.SetActive(true);
            this.confirmButton.gameObject.SetActive(false);
            this.screenTitle.text = (LORNETIALocalization.Get("!!ALLIANCE_CREATEFACTION"));
        }

        return base.PushRoutine(info);
    }

    
    private void Populate(AllianceData data)
    {
        this.factionName.text = data.Name;
        this.messageOfTheDay.text = data.Headline;
        this.recruitingMessage.text = data.Description;
        // Finds the logo whose Name matches the alliance's Symbol and assigns it through the
        // property, so the sprite updates.
        this.logoData = AllianceLogoDataManager.Instance.GetDatabase().Find(m => m.Name == data.Symbol);

        // Selects the status whose server string equals the alliance's. If none matches, the index
        // and its labels keep whatever they held before.
        for (int i = 0; i < RECRUITMENT_STATUSES.Length; i++)
        {
            if(RECRUITMENT_STATUSES[i].serverParam == data.RecruitmentStatus)
            {
                this.currRecruitmentStatusIndex = i;
                break;
            }
        }
    }


    private void Reset()
    {
        // InputField raises onValueChanged only when the text actually changes. Writing a space
        // first makes sure the empty value fires the listeners even if the field was already
        // empty. That refreshes the name validation, the create button and both character
        // counters.
        this.factionName.text = " "; // force update
        this.factionName.text = string.Empty;

        this.messageOfTheDay.text = " "; // force update
        this.messageOfTheDay.text = string.Empty;

        this.recruitingMessage.text = " "; // force update
        this.recruitingMessage.text = string.Empty;

        // Index 0 of the logo database is the default logo for a new faction.
        SetLogoByIndex(0);

        this.currRecruitmentStatusIndex = 0;
    }


    private void SetLogoByIndex(int index)
    {
        this.logoData = AllianceLogoDataManager.Instance.GetDatabase()[index];
    }

    #region Callback from Inputs
    private void OnFactionNameChanged(string text)
    {
        // The create button is enabled only while every name rule passes.
        this.createButton.interactable = RefreshFactionNameValidation(text);
    }

    /// <summary>
    /// Returning '\0' makes the InputField drop the typed character. A character is accepted only
    /// while the text is shorter than the limit: with 140, the 140th character is still accepted
    /// and the 141st is rejected. Surrogate halves and newlines are always rejected, which keeps
    /// the message on one line.
    /// </summary>
    private char OnValidateMessageOfTheDay(string text, int charIndex, char addedChar)
    {
        // Check if text size limit
        return (text.Length < maxMessageCharCount && !char.IsSurrogate(addedChar) && addedChar != '\n') ? addedChar : '\0';
    }

    private void OnMessageOfTheDayChanged(string text)
    {
        // At or over the limit the count is wrapped in red rich text, so 140 characters shows
        // "(140/140)" with the first 140 in red. Below the limit, 12 characters shows "(12/140)".
        string charCountColor = text.Length >= maxMessageCharCount ? "<color=red>" + text.Length + "</color>" : text.Length.ToString();
        this.messageOfTheDayCharCount.text = string.Format("({0}/{1})", charCountColor, maxMessageCharCount);
    }

    /// <summary>
    /// Same filter as the message of the day, applied to the recruiting message with the same
    /// limit.
    /// </summary>
    private char OnValidateRecruitingMessage(string text, int charIndex, char addedChar)
    {
        // Check if text size limit
        return (text.Length < maxMessageCharCount && !char.IsSurrogate(addedChar) && addedChar != '\n') ? addedChar : '\0';
    }


    private void OnRecruitingMessageChanged(string text)
    {
        string charCountColor = text.Length >= maxMessageCharCount ? "<color=red>" + text.Length + "</color>" : text.Length.ToString();
        this.recruitingMessageCharCount.text = string.Format("({0}/{1})", charCountColor, maxMessageCharCount);
    }
    #endregion

    #region Input Validation
    /// <summary>
    /// Shows each rule colorized to indicate if the input passes it; returns whether all rules pass
    /// </summary>
    private bool RefreshFactionNameValidation(string input)
    {
        // Every rule runs even after one fails, so each line of the feedback text shows its own
        // result; the text ends with a trailing newline.
        bool allValid = true;
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        foreach (var validator in factionNameValidators)
        {
            sb.Append(validator.Validate(input)).Append("\n");
            if (!validator.isValid)
            {
                allValid = false;
            }
        }
        factionNameValidation.text = sb.ToString();
        return allValid;
    }
    #endregion
    #region Callback from Multiplayer
    /// <summary>
    /// Only the two results below are handled; any other result is ignored here.
    /// </summary>
    private void OnProcessPlayerAlliance(ICMultiplayer.AllianceProcessResult result)
    {
        switch (result)
        {
            case ICMultiplayer.AllianceProcessResult.ErrorCreateAlreadyExists:
                string title_AllianceAlreadyExists = LORNETIALocalization.Get("!!CREATE_ALLIANCE_ALREADY_EXISTS_TITLE");
                string message_AllianceAlreadyExists = LORNETIALocalization.Get("!!CREATE_ALLIANCE_FAILED_ALREADY_EXISTS");
                Singleton<SimplePopupController>.Instance.ShowMessage(title_AllianceAlreadyExists, message_AllianceAlreadyExists);
                Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
                break;

            case ICMultiplayer.AllianceProcessResult.SuccessCreate:
                // After a successful create, player data is saved and the join-alliance
                // achievement is set.
                Singleton<PlayerInfoScript>.Instance.SaveWP();
                GameAchievementDataDataManager.Instance.SetAchievement(AchievementConditionType.Join_Alliance, 1);
                break;
        }
    }
    #endregion


    /// <summary>
    /// Cycles backward with wrap-around: with three statuses, index 0 becomes -1 and then 2.
    /// </summary>
    public void OnClickPrevRecruitmentStatus()
    {
        int index = currRecruitmentStatusIndex - 1;
        if (index < 0) index += RECRUITMENT_STATUSES.Length;
        currRecruitmentStatusIndex = index;
    }


    /// <summary>
    /// Cycles forward with wrap-around: with three statuses, index 2 becomes 3 and then 0.
    /// </summary>
    public void OnClickNextRecruitmentStatus()
    {
        int index = currRecruitmentStatusIndex + 1;
        if (RECRUITMENT_STATUSES.Length <= index) index -= RECRUITMENT_STATUSES.Length;
        currRecruitmentStatusIndex = index;
    }


    /// <summary>
    /// Opens the logo chooser with the current logo and a callback; the chosen logo comes back
    /// through OnSelectLogo.
    /// </summary>
    public void OnClickLogo()
    {
        ScreenInfo info = new ScreenInfo();
        info.Add("logoData", this.logoData);
        info.Add("chooseLogoCallback", new Action<AllianceLogoData>(OnSelectLogo));
        Singleton<UIManager>.Instance.QueuePush("frontEnd_allianceChooseLogo", info);
    }


    /// <summary>
    /// Creates a faction when Create button is clicked.
    /// </summary>
    public void OnClickCreate()
    {
        // The name is trimmed and written back into the field, which reruns the validation display
        // on the trimmed text. The trimmed value is passed as both name arguments of the create
        // request.
        string allianceName = this.factionName.text.Trim();
        this.factionName.text = allianceName;
		// Profanity in either message stops creation with a popup and the error sound, before the
		// currency check runs. When no filter manager exists, both checks are skipped.
		string headline = this.messageOfTheDay.text;

        // Filter Messages
        if (ProfanityFilterDataManager.Instance != null && ProfanityFilterDataManager.Instance.ContainsProfanity (headline))
        {
            string title = LORNETIALocalization.Get("!!CREATE_ALLIANCE_FAILED_TITLE");
            string message = LORNETIALocalization.Get("!!CREATE_ALLIANCE_FAILED_PROFANITY_MOTD");
            Singleton<SimplePopupController>.Instance.ShowMessage(title, message);
            Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
            return;
        }

        string description = recruitingMessage.text;
        if (ProfanityFilterDataManager.Instance != null && ProfanityFilterDataManager.Instance.ContainsProfanity(description)) 
        {
            string title = LORNETIALocalization.Get("!!CREATE_ALLIANCE_FAILED_TITLE");
            string message = LORNETIALocalization.Get("!!CREATE_ALLIANCE_FAILED_PROFANITY_RECRUIT_MSG");
            Singleton<SimplePopupController>.Instance.ShowMessage(title, message);
            Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
            return;
        }

        // Check player SC balance
        long playerSC = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SoftCurrency;
        // Creation needs at least AllianceCreateCost soft currency; having exactly the cost
        // passes.
        if (playerSC < MiscParams.AllianceCreateCost)
        {
            string title = LORNETIALocalization.Get("!!CREATE_ALLIANCE_NO_MONEY_TITLE");
            string message = LORNETIALocalization.Get("!!CREATE_ALLIANCE_FAILED_MONEY");
            Singleton<SimplePopupController>.Instance.ShowMessage(title, message);
            Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
            return;
        }

        string recruitmentStatus = RECRUITMENT_STATUSES[currRecruitmentStatusIndex].serverParam;

        // An empty headline is sent as a single space instead.
        if (string.IsNullOrEmpty(headline))
        {
            headline = " ";
        }

        // Send CREATE Alliance request to server
        TFServerOp op = Multiplayer.Multiplayer.CreateAlliance(Singleton<SessionManager>.Instance.theSession, allianceName, allianceName, description, headline, logoData.Name, "language", recruitmentStatus, "00000000", new MessageCallback (OnCreateAllianceCallBack));
        // The block on the ALLIANCE_CREATED message is registered before the operation executes;
        // OnCreateAllianceCallBack handles the reply.
        Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.ALLIANCE_CREATED, null, op);
        op.Execute();
    }


    /// <summary>
    /// Sends all values to the server to change on the the faction when Confirm button is clicked.
    /// </summary>
    public void OnClickConfirm()
    {
        // Runs the updates as a coroutine, so the screen can wait for each server reply across
        // frames.
        StartCoroutine(ConfirmFactionChanges());
    }


    /// <summary>
    /// Coroutine to send faction change update values to server.
    /// </summary>
    private IEnumerator ConfirmFactionChanges()
    {
        // Send update messages synchronously - but only if they have been altered

        AllianceData allianceData = Singleton<AllianceManager>.Instance.PlayerAlliance;

        // Check Symbol Changes - Send Symbol Update Message
        if (logoData.Name != allianceData.Symbol)
        {
        // Send UPDATE ALLIANCE SYMBOL request to server
            TFServerOp opSymbol = Multiplayer.Multiplayer.SetAllianceSymbol (Singleton<SessionManager>.Instance.theSession,
                                  Singleton<AllianceManager>.Instance.PlayerAlliance.ID,
                                  logoData.Name,
                                  null);
			// Each change goes out as its own request, and the coroutine yields while the
			// multiplayer singleton reports it is blocked. The updates therefore reach the server
			// one at a time, in the order symbol, headline, description, status. Every change is
			// judged against the alliance data read once at the start.
			Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.UPDATE_ALLIANCE_DATA, null, opSymbol);
			opSymbol.Execute();
			while (Singleton<ICMultiplayer>.Instance.IsBlocked())
			{
				yield return null;
			}
            // Analytics for this change are recorded only after its wait has ended.
            Singleton<WPAnalyticsManager>.Instance.TrackAllianceAttributeDataV2 ("edit_faction_logo");
        }

        // Check MOTD changes - Send MOTD Update Message
        if (messageOfTheDay.text != allianceData.Headline)
        {
            // An empty headline becomes a space both before and after profanity replacement, so
            // this request never carries an empty string.
            string newMOTD = !string.IsNullOrEmpty(messageOfTheDay.text) ? messageOfTheDay.text : " ";
            if (ProfanityFilterDataManager.Instance != null) {
                newMOTD = ProfanityFilterDataManager.Instance.ReplaceProfanity(newMOTD);
            }

            if (string.IsNullOrEmpty(newMOTD))
            {
                newMOTD = " ";
            }

            // Send UPDATE ALLIANCE HEADLINE request to server
            TFServerOp opMOTD = Multiplayer.Multiplayer.SetAllianceHeadline(Singleton<SessionManager>.Instance.theSession,
                                                                            Singleton<AllianceManager>.Instance.PlayerAlliance.ID,
                                                                            newMOTD,
                                                                            null);
			Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.UPDATE_ALLIANCE_DATA, null, opMOTD);
			opMOTD.Execute();
			while (Singleton<ICMultiplayer>.Instance.IsBlocked())
			{
				yield return null;
			}
            Singleton<WPAnalyticsManager>.Instance.TrackAllianceAttributeDataV2 ("edit_day_message");
        }

        // Check Recruiting Message changes - Send Recruiting Message Update Message
        if (recruitingMessage.text != allianceData.Description)
        {
            // The recruiting message is sent as it stands after profanity replacement, with no
            // space substitution, so it can be empty.
            string newRecruitingMessage = recruitingMessage.text;
            if (ProfanityFilterDataManager.Instance != null) {
                newRecruitingMessage = ProfanityFilterDataManager.Instance.ReplaceProfanity(newRecruitingMessage);
            }

            TFServerOp opRecruitingMessage = Multiplayer.Multiplayer.SetAllianceDescription (Singleton<SessionManager>.Instance.theSession,
                                            Singleton<AllianceManager>.Instance.PlayerAlliance.ID,
                                            newRecruitingMessage,
                                            null);
			Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.UPDATE_ALLIANCE_DATA, null, opRecruitingMessage);
			opRecruitingMessage.Execute();
			while (Singleton<ICMultiplayer>.Instance.IsBlocked())
			{
				yield return null;
			}
            Singleton<WPAnalyticsManager>.Instance.TrackAllianceAttributeDataV2 ("edit_recruiting _message");
        }

        // Check Recruiting Status changes - Send Recruiting Status Update Message
        if (RECRUITMENT_STATUSES[currRecruitmentStatusIndex].serverParam != allianceData.RecruitmentStatus)
        {
            // Sends the server string of the selected status only when it differs from the
            // alliance's current one.
            TFServerOp opRecruitingStatus = Multiplayer.Multiplayer.SetAllianceStatus (Singleton<SessionManager>.Instance.theSession,
                                            Singleton<AllianceManager>.Instance.PlayerAlliance.ID,
                                            RECRUITMENT_STATUSES[currRecruitmentStatusIndex].serverParam,
                                            null);
			Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.UPDATE_ALLIANCE_DATA, null, opRecruitingStatus);
			opRecruitingStatus.Execute();
			while (Singleton<ICMultiplayer>.Instance.IsBlocked())
			{
				yield return null;
			}
            Singleton<WPAnalyticsManager>.Instance.TrackAllianceAttributeDataV2 ("edit_joiner_policy");
        }

        // The screen is popped only after every needed update has finished waiting; if nothing
        // changed, it pops at once.
        Singleton<UIManager>.Instance.QueuePop();
    }

    /// <summary>
    /// Records the creation in analytics only when it succeeded; either way it switches to the alliance tab.
    /// </summary>
    void OnCreateAllianceCallBack(bool success, Dictionary<string, object> dict) {
        // Update Alliance Analytics info for Create
        if (success) { Singleton<WPAnalyticsManager>.Instance.TrackAllianceDataV2("Create"); }
        // Go back to in-game screen. (show newly created Alliance).
        Singleton<BottomMenuController>.Instance.OnClickButton (MenuType.Alliance);
    }

    void OnSelectLogo(AllianceLogoData logoData)
    {
        // Callback from the logo chooser; assigning through the property updates the displayed
        // sprite.
        this.logoData = logoData;
    }


}
