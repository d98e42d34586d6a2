/*
 * Runs the faction home screen, which shows the player's faction tile, the message of the day, an
 * injured-wrestler help counter, an optional feud tray and the faction chat. Activate subscribes
 * to chat channel, multiplayer, alliance and block-list events, and Deactivate removes them; the
 * push, pop and focus hooks call these two in pairs. Chat entries from the faction channel are
 * filtered into factionMessageTileList, and RefreshChatScroller copies that list into the chat
 * scroller after each change. A one-second coroutine keeps the injured counter current while the
 * screen is active, and scrolling updates the two jump buttons.
 */
using System.Collections;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class FactionHomeController : UIScreen
{
    #region EDITOR_VARIABLES
    [Header("Faction Home")]
    [SerializeField] private GameObject factionTile_Prefab;
    [SerializeField] private Transform factionTile_Root;

    [SerializeField] private LORNETIAText messageOfTheDay;
    [SerializeField] private Button messageOfTheDayButton;

    [SerializeField] private ChatScrollerController chatScrollerController;

    [SerializeField] private GameObject HelpStack_Root;
    [SerializeField] private LORNETIAText HelpStack_Text;

    [SerializeField] private LORNETIAText helpAvailable;

    [SerializeField] private GameObject Spinner_Root;

    [SerializeField] private InputField chatInput;
    #endregion

    #region MEMBERS
    /// <summary>
    /// Data behind the chat scroller. Index 0 is the top of the scroller, and new entries are
    /// appended at the end unless they arrive with a negative position.
    /// </summary>
    private List<FactionMessageTileData> factionMessageTileList = new List<FactionMessageTileData>();
    /// <summary>
    /// Only the first ReloadFactionMessageTileList jumps the scroller to the end; later reloads
    /// keep the current scroll position.
    /// </summary>
    private bool firstChatRefresh = true;

    [SerializeField] public AllianceFactionFeudTrayScript FactionFeudTray;
    /// <summary>
    /// Both feud values are read from FactionFeudManager in Populate, and OnFocus repopulates the
    /// tray when either one is set.
    /// </summary>
    private FactionFeudData currentFeud;
    private FactionFeudData prevFeud;

    [SerializeField]
    private UnityEngine.UI.LayoutElement FeudTraySpacer;

    [SerializeField] private GameObject FeudButton;
    [SerializeField] private GameObject JumpToButton;
    [SerializeField] private GameObject JumpBackButton;

    /// <summary>
    /// Cached visibility of the jump buttons: 1 shown, 0 hidden, -1 unknown. Because -1 matches
    /// neither 0 nor 1, the first UpdateJumpButtons after a push always sets both buttons.
    /// </summary>
    private int jumpUpShown = -1;
    private int jumpDownShown = -1;

    private FactionTileController factionTile;
    private FactionTileData factionTileData;

    /// <summary>
    /// Set in PushRoutine when a popup is already open, so that Populate does not show the feud
    /// tray again.
    /// </summary>
    private bool hideTrayForTutorial = false;

    /// <summary>
    /// Handle of the running injured-counter coroutine, kept so that it can be stopped; null when
    /// none is running.
    /// </summary>
    private Coroutine InjuredSSUpdateCoroutine;

    /// <summary>
    /// Tutorial block name that UpdateHealRequestDataCallback checks for completion and
    /// HealTutorialCheckSequence starts.
    /// </summary>
    public const string sHealRequestTutorialBlockName = "FactionHeal";
    #endregion

    #region PUBLIC_METHODS
    private void Activate()
    {
        // Removing the handlers first keeps them from being added twice when Activate runs again
        // without a Deactivate in between, as PushRoutine and OnFocus can cause. C# events would
        // otherwise call each handler once per subscription.
        this.Deactivate();
        // The cast throws InvalidCastException if the faction channel is not a FactionChatChannel.
        FactionChatChannel channel = (FactionChatChannel)ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION);
        channel.OnMessagesClear += OnAllianceChatClear;
        channel.OnMessageAdd += OnAllianceChatAdd;
        channel.OnMessageRemove += OnAllianceChatRemove;
        channel.OnAllianceHelpUpdate += UpdateAllianceHelp;
        ICMultiplayer.Instance.onProcessRemoveAllianceMember += OnFactionMemberRemove;
        ICMultiplayer.Instance.onProcessAddAllianceMember += OnFactionMemberAdd;
        ICMultiplayer.Instance.onProcessUpdateAllianceData += OnProcessUpdateAllianceData;
        AllianceManager.Instance.onAllianceForceUpdate += OnAllianceForceUpdate;
        PlayerInfoScript.Instance.SaveData.PlayerData.onUnblockUser += OnUnblockUser;
        chatScrollerController.OnLoadStatusChanged += SetLoadingSpinnerActive;
        chatScrollerController.myScroller.scrollerScrolled += OnScrollerScrolled;
        // Hands the faction channel to the scroller as its loadMore source.
        chatScrollerController.loadMore = ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION);
        // Restarts the injured-counter coroutine, which Deactivate stops.
        StartInjuredSSUpdate();
    }

    private void Deactivate()
    {
        // The HasInstance checks let Deactivate run during teardown, after these singletons may
        // already be gone.
        if (ChatChannelManager.HasInstance)
        {
            FactionChatChannel channel = (FactionChatChannel)ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION);
            channel.OnMessagesClear -= OnAllianceChatClear;
            channel.OnMessageAdd -= OnAllianceChatAdd;
            channel.OnMessageRemove -= OnAllianceChatRemove;
            channel.OnAllianceHelpUpdate -= UpdateAllianceHelp;
        }

        if (ICMultiplayer.HasInstance)
        {
            ICMultiplayer.Instance.onProcessUpdateAllianceData -= OnProcessUpdateAllianceData;
            ICMultiplayer.Instance.onProcessRemoveAllianceMember -= OnFactionMemberRemove;
            ICMultiplayer.Instance.onProcessAddAllianceMember -= OnFactionMemberAdd;
        }

        AllianceManager.Instance.onAllianceForceUpdate -= OnAllianceForceUpdate;
        chatScrollerController.OnLoadStatusChanged -= SetLoadingSpinnerActive;
        chatScrollerController.myScroller.scrollerScrolled -= OnScrollerScrolled;
        if (PlayerInfoScript.HasInstance && PlayerInfoScript.Instance.SaveData != null && PlayerInfoScript.Instance.SaveData.PlayerData != null)
        {
            PlayerInfoScript.Instance.SaveData.PlayerData.onUnblockUser -= OnUnblockUser;
        }
        StopInjuredSSUpdate();
    }

    public override void Setup()
    {
        // Replaces the serialized prefab reference with the one returned by the prefab manager
        // before any faction tile is instantiated from it.
        factionTile_Prefab = LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(this.factionTile_Prefab, false) as GameObject;
        // Hooked once here instead of in Activate, so it stays in place across focus changes until
        // OnDestroy removes it.
        this.chatInput.onValidateInput += ValidateChatInput;
    }

    private void OnDestroy()
    {
        this.chatInput.onValidateInput -= ValidateChatInput;
        // Each tile data gets its own OnDestroy call before the list is emptied.
        this.ClearFactionMessageTileList();
        this.DestroyFactionTile();
        this.StopAllCoroutines();
    }

    private void DestroyFactionTile()
    {
        if (factionTileData != null)
        {
            // The click handler is removed before the data reference is dropped, so the old data
            // no longer pushes the detail screen.
            factionTileData.onClick -= FactionTileOnClickCallback;
            factionTileData = null;
        }
        if (factionTile != null)
        {
            Destroy(factionTile.gameObject);
            factionTile = null;
        }

    }

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        if (JumpToButton != null)
        {
            JumpToButton.SetActive(false);
        }

        if (JumpBackButton != null)
        {
            JumpBackButton.SetActive(false);
        }

        // Resetting the caches to -1 keeps them in step with the buttons hidden just above.
        jumpUpShown = -1;
        jumpDownShown = -1;
        this.Activate();
        this.Populate();

        // The feud tutorials start only when no popup is open. If a popup is open, the tray is
        // hidden instead and the flag keeps Populate from showing it again.
        if (UIManager.Instance.FactionWars_r14_Active && !SimplePopupController.Instance.IsActive)
        {
            if (FactionFeudManager.Instance.curState == FactionFeudManager.State.Upcoming)
            {
                FactionFeudManager.Instance.StartFactionFeudPrepTutorial();
            }
            else if (FactionFeudManager.Instance.curState == FactionFeudManager.State.Active)
            {
                FactionFeudManager.Instance.StartFactionFeudOpenTutorial();
            }
        }
        else if (UIManager.Instance.FactionWars_r14_Active && SimplePopupController.Instance.IsActive && FactionFeudTray != null)
        {
            hideTrayForTutorial = true;
            FactionFeudTray.gameObject.SetActive(false);
        }


        return base.PushRoutine(info);
    }

    public override void PostTween()
    {
        // Rebuilds the tile list from every entry the channel already holds before deciding
        // whether the initial history still has to be fetched.
        this.ReloadFactionMessageTileList();
        FactionChatChannel channel = (FactionChatChannel)ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION);
        if (!channel.isInitialMessagesLoaded)
        {
            // Until the initial messages arrive, the scroller shows what is in the list now,
            // pinned to the end, and the channel is given the scroller to load into.
            this.chatScrollerController.SetData(this.factionMessageTileList.ToArray());
            this.chatScrollerController.Reset();
            this.chatScrollerController.myScroller.JumpToEnd();
            channel.LoadIntialMessages(this.chatScrollerController);
        }
    }

    public override IEnumerator PopRoutine()
    {
        this.Deactivate();
        return base.PopRoutine();
    }

    public override void OnFocus()
    {
        this.Activate();
        this.Populate();
        // Populate has just refreshed the feud values, so the tray is only repopulated when a
        // current or previous feud exists.
        if (currentFeud != null || prevFeud != null)
        {
            if (FactionFeudTray != null)
            {
                FactionFeudTray.Populate(true, false);
            }
        }
        base.OnFocus();
        // PreventTweens is set by OnClickHelpRequestOpen before it pushes the heal request screen.
        // On return, the chat list is reloaded here directly, and the flag is then cleared.
        if (PreventTweens)
        {
            ReloadFactionMessageTileList();
        }
        PreventTweens = false;
    }

    public override void OnLostFocus()
    {
        this.Deactivate();
        base.OnLostFocus();
    }


    public void OnClickEditMessageOfTheDay()
    {
        // Opens an input popup limited to 140 characters and prefilled with the current headline;
        // EditMOTDDoneCallback reads the result.
        SimplePopupController.Instance.ShowInput(LORNETIALocalization.Get("!!FACTION_MOTD"),
                                                            this.EditMOTDDoneCallback,
                                                            null,
                                                            SimplePopupController.PopupPriority.Normal,
                                                            LORNETIALocalization.Get("!!BUTTON_CONFIRM"),
                                                            null,
                                                            new SimplePopupController.InputFieldConfig(140, AllianceManager.Instance.PlayerAlliance.Headline), null, null, null);
    }

    public void onClickGoToFeud(string routing = "")
    {
        // An empty routing string is passed through to the converter like any other value.
        FactionFeudManager.UnifiedUpdateCallbackFlag routingFlag = FactionFeudManager.Instance.ConvertRoutingStringToFlag(routing);
        StartCoroutine(ICMultiplayer.Instance.QueueUnifiedUpdate(routingFlag));
    }

    private void EditMOTDDoneCallback()
    {
        // The headline goes through the profanity filter, when one exists, before the empty check,
        // so a headline made empty by the filter is also sent as a space.
        string newHeadline = SimplePopupController.Instance.GetInputValue();
        if (ProfanityFilterDataManager.Instance != null)
        {
            newHeadline = ProfanityFilterDataManager.Instance.ReplaceProfanity(newHeadline);
        }

        if (string.IsNullOrEmpty(newHeadline))
        {   // TF-41935 send a space to prevent it reverting to the mandatory helpTextPlaceholder
            newHeadline = " ";
        }

        TFServerOp op = Multiplayer.Multiplayer.SetAllianceHeadline(SessionManager.Instance.theSession, AllianceManager.Instance.PlayerAlliance.ID, newHeadline);
        // The wait for UPDATE_ALLIANCE_DATA is registered before the operation executes, so the
        // reply cannot arrive before the block is in place.
        ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.UPDATE_ALLIANCE_DATA, null, op);
        op.Execute();
        WPAnalyticsManager.Instance.TrackAllianceAttributeDataV2("edit_day_message");
    }

    public void OnClickRequestHelp()
    {

    }

    public void OnClickHelpRequestOpen()
    {
        // Blocks new requests once every slot is used. For example, with 3 slots and 3 requested
        // wrestlers, the toast shows the text with "<max>" replaced by "3".
        if (MiscParams.HealRequestSlotCount <= PlayerInfoScript.Instance.SaveData.PlayerData.HealRequestedSS.Count)
        {
            ToastController.ShowSimpleText(LORNETIALocalization.Get("!!FACTION_TOAST_MAX_HELP_REQUEST").Replace("<max>", MiscParams.HealRequestSlotCount.ToString()));
        }
        else
        {
            // Tells OnFocus to reload the chat itself when this screen regains focus after the
            // heal request screen is popped.
            this.PreventTweens = true;
            var info = new UIScreen.ScreenInfo();
            UIManager.Instance.QueuePush("frontEnd_faction_ss_heal_request", info);
        }
    }

    public void OnClickStore()
    {
        var info = new UIScreen.ScreenInfo();
        UIManager.Instance.QueuePush(string.Empty, info);
    }

    public void OnClickSend()
    {
        // Refuses to send while chat access is blocked, while there is no input widget, or while
        // the alliance has no real name.
        if (UserSuspensionManager.Instance.BlockChatAccessIfRequested() ||
            chatInput == null || // TF-138657 don't even try if we don't have an input widget yet
            !AllianceManager.Instance.PlayerAlliance.hasRealAllianceName())   // ALLY-861
        {
            return;
        }

        string text = chatInput.text;
        if (ProfanityFilterDataManager.Instance != null)
        {
            text = ProfanityFilterDataManager.Instance.ReplaceProfanity(text);
        }
        // Trimming happens after profanity replacement. Input of only spaces becomes empty, so
        // nothing is sent and the field keeps its text.
        text = text.Trim();

        if (!string.IsNullOrEmpty(text))
        {
            chatInput.text = string.Empty;
            SendChat(text);
        }
    }

    public void SendChat(string text)
    {
        // The same guards as OnClickSend are repeated because SendChat is public and can be called
        // without going through OnClickSend.
        if (UserSuspensionManager.Instance.BlockChatAccessIfRequested() ||
            chatInput == null || // TF-138657 don't even try if we don't have an input widget yet
            !AllianceManager.Instance.PlayerAlliance.hasRealAllianceName())   // ALLY-861
        {
            return;
        }

        var player = SessionManager.Instance.theSession.ThePlayer;
        string name = PlayerInfoScript.Instance.SaveData.PlayerData.MultiplayerPlayerName;
        string playerId = player.playerId;
        // Builds the entry from the session player's id, the saved multiplayer name, the alliance
        // name and the server UTC time. It is serialized and published on the channel, and no tile
        // is added here; tiles only enter the list through OnAllianceChatAdd or a reload.
        ChatEntryInfo info = new ChatEntryInfo();
        info.UDID = playerId;
        info.UserName = name;
        info.Message = text;
        info.TargetAlliance = AllianceManager.Instance.PlayerAlliance.Name;
        info.TimeOfSubmission = TFUtils.ServerTimeUtc;
        var msgString = info.Serialize();
        var allianceId = AllianceManager.Instance.PlayerAlliance.ID;
        WPAnalyticsManager.Instance.TrackChatEvent(allianceId, info.Message);
        ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION).Publish(msgString);

    }

    public void OnClickConfirm()
    {

    }

    #endregion

    #region PRIVATE_METHODS

    private void FactionTileOnClickCallback(FactionTileData _p)
    {
        var info = new UIScreen.ScreenInfo();
        // The detail screen receives the player's own alliance under the "faction" key, whatever
        // tile data triggered the click.
        info.Add("faction", AllianceManager.Instance.PlayerAlliance);
        UIManager.Instance.QueuePush("frontEnd_allianceDetail", info);
    }

    private void StartInjuredSSUpdate()
    {
        // Stopping first keeps at most one counter coroutine running.
        StopInjuredSSUpdate();
        InjuredSSUpdateCoroutine = StartCoroutine(InjuredSSStackCoroutine());
    }

    private void StopInjuredSSUpdate()
    {
        if (InjuredSSUpdateCoroutine != null)
        {
            StopCoroutine(InjuredSSUpdateCoroutine);
            InjuredSSUpdateCoroutine = null;
        }
    }

    private void Populate()
    {
        AllianceData info = AllianceManager.Instance.PlayerAlliance;

        // Feud state is read only while the faction wars feature is active; otherwise the feud
        // fields keep their previous values.
        if (UIManager.Instance.FactionWars_r14_Active)
        {
            currentFeud = FactionFeudManager.Instance.curFactionFeud;
            prevFeud = FactionFeudManager.Instance.prevFactionFeud;

            if (FactionFeudTray != null && !hideTrayForTutorial)
            {
                // The tray is shown when either a current or a previous feud exists. With neither,
                // the spacer width drops to 0 so the chat takes the room.
                FactionFeudTray.gameObject.SetActive(currentFeud != null || prevFeud != null);
                if (currentFeud == null && prevFeud == null)
                {
                    SetMessageTraySpacer(0);
                }
            }
        }

        // The faction tile is destroyed and rebuilt on every Populate, including each OnFocus and
        // each forced alliance update.
        PopulateFactionTile(info);

        // Starts the asynchronous heal request data update; the help text and tutorial check
        // happen later, in UpdateHealRequestDataCallback.
        UpdatePIP();
        SetChannelChangeAlliance();

        this.messageOfTheDay.text = info.Headline;
        FactionPermissionData permData = AllianceManager.Instance.GetPermissionData(SessionManager.Instance.PlayerID);
        if (this.messageOfTheDayButton != null)
        {
            // The button stays disabled when no permission data exists for the player, and follows
            // EditFactionDetails otherwise.
            this.messageOfTheDayButton.interactable = false;
            if (permData != null)
            {
                this.messageOfTheDayButton.interactable = permData.EditFactionDetails;
            }
        }

        // Looked up only when none is cached yet.
        if (AllianceManager.Instance.LastPVEQuest == null)
        {
            AllianceManager.Instance.LastPVEQuest = PlayerInfoScript.Instance.SaveData.PVEProgressionData.FindLastQuest(0);
        }

        // TF-140376
        PlayerInfoScript.Instance.SaveData.PlayerData.ResetAllianceChatStackCounter();
    }

    /// <summary>
    /// Waits frame by frame while any popup is open, then checks the conditions once.
    /// </summary>
    private IEnumerator HealTutorialCheckSequence()
    {
        if (SimplePopupController.Instance.IsActive)
        {
            while (SimplePopupController.Instance.IsActive)
            {
                yield return null;
            }
        }

        int current_count = PlayerInfoScript.Instance.SaveData.PlayerData.HealRequestedSS.Count;
        int max_count = MiscParams.HealRequestSlotCount;
        int available_count = max_count - current_count;

        // For example, with 3 slots, 1 request and 2 eligible injured wrestlers, 2 - 1 = 1
        // unrequested and 3 - 1 = 2 free slots, so the block starts, unless the player is in a
        // faction feud or another tutorial is running.
        if (GetInjuredSSCount() - current_count > 0 && available_count > 0 &&
            !PlayerInfoScript.Instance.StateData.IsFactionFeud &&
            !TutorialController.Instance.IsAnyTutorialActive())
        {
            TutorialController.Instance.StartTutorialBlock(sHealRequestTutorialBlockName);
        }
    }


    private void PopulateFactionTile(AllianceData _data)
    {
        DestroyFactionTile();

        GameObject go = factionTile_Root.InstantiateAsChild(factionTile_Prefab);
        // If the prefab has no FactionTileController, factionTile stays null and no tile data or
        // click handler is created.
        factionTile = go.GetComponent(typeof(FactionTileController)) as FactionTileController;
        if (factionTile != null)
        {
            factionTileData = new FactionTileData(_data);
            factionTileData.onClick += FactionTileOnClickCallback;
            factionTile.Populate(factionTileData, true);
        }

    }

    private IEnumerator InjuredSSStackCoroutine()
    {
        // Runs until StopInjuredSSUpdate or StopAllCoroutines ends it, refreshing once per second.
        for (; ; )
        {
            // Injured wrestlers without a heal request. For example, 4 injured and 1 requested
            // shows "3" and the stack; 1 injured and 2 requested gives -1, which is written to the
            // text while the stack is hidden.
            int ss_count = GetInjuredSSCount() - PlayerInfoScript.Instance.SaveData.PlayerData.HealRequestedSS.Count;

            HelpStack_Text.text = ss_count.ToString();

            if (ss_count > 0)
            {
                HelpStack_Root.SetActive(true);
            }
            else
            {
                HelpStack_Root.SetActive(false);
            }

            yield return new WaitForSeconds(1.0f);
        }
    }

    private int GetInjuredSSCount()
    {
        int count = 0;
        // Wrestlers on a fight card or in a faction feud are skipped before the injury check, so
        // they never count toward the total.
        foreach (WrestlerItem item in PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers)
        {
            if (item.InFightCard)
            {   // TF-91432 skip if in fight card because it makes no sense for them to go somewhere to heal
                continue;
            }
            // TF-124293 no sense healing if user is already in faction feud as this potentially takes them away
            if (item.InFactionFeud)
            {
                continue;
            }
            if (item.IsInjured())
            {
                ++count;
            }
        }
        return count;
    }

    private char ValidateChatInput(string text, int charIndex, char addedChar)
    {
        // Unity's InputField drops a character when the validator returns '\0'. Rejecting both
        // surrogate halves blocks every character outside the Basic Multilingual Plane, such as
        // most emoji.
        if (char.IsSurrogate(addedChar))
        {
            return (char)0;
        }
        return addedChar;
    }

    public void SetLoadingSpinnerActive(bool _tf)
    {
        if (Spinner_Root != null)
        {
            Spinner_Root.SetActive(_tf);
        }
    }

    void UpdateHealRequestDataCallback(bool success, Dictionary<string, object> dict)
    {
        // On failure, all three values stay 0 and the help text shows 0 of 0.
        int current_count = 0;
        int max_count = 0;
        int available_count = 0;

        if (success)
        {
            current_count = PlayerInfoScript.Instance.SaveData.PlayerData.HealRequestedSS.Count;
            max_count = MiscParams.HealRequestSlotCount;
            available_count = max_count - current_count;
        }

        helpAvailable.text = string.Format(LORNETIALocalization.Get("!!ALLIANCE_HELP_REMAINING"), available_count, max_count);

        // StartCoroutine needs an active GameObject, hence the activeInHierarchy check. The deep
        // link skip flag is cleared right after, so it suppresses only one check.
        if (!TutorialController.Instance.IsBlockComplete(sHealRequestTutorialBlockName) && !DeepLinkManager.Instance.mShouldSkipFactionHealTutorial && gameObject.activeInHierarchy)
        {
            StartCoroutine(HealTutorialCheckSequence());
        }
        DeepLinkManager.Instance.mShouldSkipFactionHealTutorial = false;

        // Queues a unified update and refresh only while the faction wars feature is active.
        if (ICMultiplayer.HasInstance && UIManager.Instance.FactionWars_r14_Active)
        {
            StartCoroutine(ICMultiplayer.Instance.QueueUnifiedUpdateAndRefresh());
        }
    }

    protected void UpdatePIP()
    {

        // The callback receives a success flag, and the dictionary it gets is not read.
        AllianceManager.Instance.UpdateHealRequestData(UpdateHealRequestDataCallback);
    }

    void ClearFactionMessageTileList()
    {
        foreach (var info in factionMessageTileList)
        {
            info.OnDestroy();
        }
        factionMessageTileList.Clear();
    }

    void ReloadFactionMessageTileList()
    {
        // Rebuilds from scratch: every channel entry goes back through AddFactionMessageTile's
        // filters, appended in channel order.
        ClearFactionMessageTileList();
        foreach (var chatInfo in ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION).chatEntries)
        {
            if (chatInfo == null)
            {
                return;
            }

            AddFactionMessageTile(chatInfo, 1);
        }

        this.RefreshChatScroller(this.firstChatRefresh);
        this.firstChatRefresh = false;
    }

    /// <summary>
    /// Returns true when a tile was added. The one exception is RequestRevoked, which returns
    /// whether a matching request tile was removed. OnAllianceChatAdd refreshes the scroller only
    /// when this returns true.
    /// </summary>
    bool AddFactionMessageTile(ChatEntryInfo chatInfo, int where = 1)
    {
        // Entries from blocked users are never shown; OnUnblockUser reloads the list so they can
        // appear again.
        if (PlayerInfoScript.Instance.SaveData.PlayerData.IsUserBlocked(chatInfo.UDID))
        {
            return false;
        }

        FactionChatChannel channel = (FactionChatChannel)ChatChannelManager.Instance.GetChannel(ChatChannelType.FACTION);
        // TF-125409
        switch (chatInfo.Type)
        {
            case ChatEntryInfo.EType.AllianceHelp:
                AllianceHelpChat help = chatInfo as AllianceHelpChat;
                // Help requests that are already finished or expired are not shown.
                if (help.IsComplete || help.IsExpired)
                {
                    return false;
                }
                break;

            case ChatEntryInfo.EType.AllianceHelpRemove:
            // These types only change other entries and never get a tile of their own.
            case ChatEntryInfo.EType.AllianceHelpUpdate:
                return false;

            case ChatEntryInfo.EType.RequestAccepted:
            case ChatEntryInfo.EType.RequestRejected:
                // TF-125723 remove the corresponding warning message from any visible tiles
                this.RemoveFactionMessageTile(ChatEntryInfo.EType.Request, chatInfo.UDID);
                break;

            case ChatEntryInfo.EType.RequestRevoked:
                // A revoked request only removes the pending request tile and adds nothing.
                return this.RemoveFactionMessageTile(ChatEntryInfo.EType.Request, chatInfo.UDID);

            case ChatEntryInfo.EType.Request:
                // A request the channel already holds an answer for is skipped, which matters when
                // a reload replays old entries in order.
                if (channel.ContainsRequestAcceptedOrRejectedOrRevoked(chatInfo))
                {   // TF-148415 don't bother with requests which are already responded to
                    return false;
                }
                break;
        }

        FactionMessageTileData data = new FactionMessageTileData(chatInfo);
        // A negative position puts the entry at the top, for older history; any other value
        // appends it at the bottom.
        if (where < 0)
        {
            factionMessageTileList.Insert(0, data);
        }
        else
        {
            factionMessageTileList.Add(data);
        }
        return true;
    }

    bool RemoveFactionMessageTile(ChatEntryInfo.EType type, string UDID)
    {
        // TF-148905 attempt to respond to other client-side state change events
        // specifically helps wear off and so the warning about additional healing should be replaced in chat with an actual help message
        GameObject[] cells = this.chatScrollerController.GetActiveCells();
        // A visible matching tile plays its remove tween first. Only when the tween finishes is
        // the data removed and the scroller refreshed, yet true is returned at once, before the
        // tween ends.
        foreach (GameObject cell in cells)
        {
            if (cell == null)
            {
                continue;
            }
            FactionMessageTileController tile = cell.GetComponent(typeof(FactionMessageTileController)) as FactionMessageTileController;
            if (tile != null &&
                tile.data.chatInfo.Type == type &&
                tile.data.chatInfo.UDID == UDID)
            {

                tile.PlayRemoveTween(() =>
                {
                    RemoveFactionMessageTile(tile.data.chatInfo);
                    this.RefreshChatScroller(false, 1);
                });

                return true;
            }
        }
        // Used only when no visible cell matched.
        for (int i = 0; i < factionMessageTileList.Count; ++i)
        {
            FactionMessageTileData d = factionMessageTileList[i];
            if (d != null &&
                d.chatInfo.Type == type &&
                d.chatInfo.UDID == UDID)
            {

                RemoveFactionMessageTile(i);

                return true;
            }
        }
        return false;
    }

    bool RemoveFactionMessageTile(ChatEntryInfo chatEntryInfo)
    {   // ALLY-1189 remove a particular chat entry
        // Finds the first entry whose chatInfo Equals the given one and removes only that data;
        // the caller must refresh the scroller. Returns false when nothing matches.
        int i = this.factionMessageTileList.FindIndex(delegate (FactionMessageTileData tile) { return tile.chatInfo.Equals(chatEntryInfo) ; });
        if (i >= 0)
        {
            this.factionMessageTileList.RemoveAt(i);
            return true;
        }
        return false;
    }

    void RemoveFactionMessageTile(int where)
    {
        if (factionMessageTileList.Count > 0)
        {
            // Any position of 0 or more removes the last entry, and a negative one removes the
            // first. For example, 1 removes the newest. An empty list is left alone.
            factionMessageTileList.RemoveAt(where >= 0 ? factionMessageTileList.Count - 1 : 0);
        }
    }

    public void RefreshChatScroller(bool jumpToEnd = false, int where = 1)
    {
        // The scroller gets an array copy, so later changes to the list are not shown until the
        // next refresh.
        this.chatScrollerController.SetData(this.factionMessageTileList.ToArray());
        this.chatScrollerController.Reset();
        // The position only matters when a jump is asked for: positive jumps to the end, negative
        // to the top, and 0 keeps the reset position.
        if (jumpToEnd)
        {
            if (where > 0)
            {
                this.chatScrollerController.myScroller.JumpToEnd();
            }
            else if (where < 0)
            {
                this.chatScrollerController.myScroller.ScrollPosition = 0;
            }
        }
        // Padding is set after every refresh because ScrollSize changes with the content.
        AdjustPadding(this.chatScrollerController);
    }

    public void SetChannelChangeAlliance()
    {
        // Subscribes once; later calls do nothing while a faction subscription exists.
        if (!ChatChannelManager.Instance.IsSubscribedToFaction())
        {
            ChatChannelManager.Instance.SubscribeToFactionChannels(AllianceManager.Instance.PlayerAlliance.ID);
        }
    }

    public void AdjustPadding(ScrollerController control)
    {
        // A negative ScrollSize becomes top padding of the same size, and zero or positive gives
        // none. For example, -200 gives 200 padding, which pushes short chats down to the bottom
        // of the view.
        control.myScroller.SetPaddingTop((control.myScroller.ScrollSize < 0) ? (int)(-control.myScroller.ScrollSize) : 0);
    }

    #endregion

    #region EVENTS
    public void OnFactionMemberAdd(AllianceUserData _user)
    {
        UpdateFactionInfo();
    }

    public void OnFactionMemberRemove(string _faction_id, string _user_id, bool _kicked)
    {
        UpdateFactionInfo();
    }

    private void UpdateFactionInfo()
    {
        // Skipped when there is no tile or the alliance has no real name.
        if (factionTile != null && AllianceManager.Instance.PlayerAlliance.hasRealAllianceName())
        {
            factionTile.UpdateFactionPower((int)AllianceManager.Instance.PlayerAlliance.Power);
            factionTile.UpdateMemberCount();
        }
    }

    private void OnAllianceChatClear()
    {
        this.ClearFactionMessageTileList();
        this.RefreshChatScroller(false);
    }

    public void OnAllianceChatAdd(ChatEntryInfo chatInfo, int where)
    {
        bool chatAdded = AddFactionMessageTile(chatInfo, where);
        if (chatAdded)
        {
            // Jumps when the player's own message is appended at the bottom, or when the view was
            // already at the bottom. Someone else's message arriving while the player reads older
            // history keeps the scroll position.
            this.RefreshChatScroller(chatInfo.isUser && where == 1 || this.IsScrollerAtBottom(), where);
        }
    }

    public void OnAllianceChatRemove(int where)
    {
        this.RemoveFactionMessageTile(where);
        this.RefreshChatScroller(false);
    }

    private void UpdateAllianceHelp(AllianceHelpChat entry)
    {
        GameObject[] cells = this.chatScrollerController.GetActiveCells();
        foreach (GameObject cell in cells)
        {
            FactionMessageTileController tile = cell.GetComponent(typeof(FactionMessageTileController)) as FactionMessageTileController;
            // Only the first visible tile whose entry Equals this one is repopulated, and the
            // method returns after it.
            if (tile != null && tile.data.chatInfo.Equals(entry)) // TF-129656 don't mark the wrong one it gets this notification
            {
                tile.Populate(tile.data);

                // A finished or expired entry plays the tile's remove tween first; the data is
                // removed and the scroller refreshed when the tween ends.
                if (entry.IsExpired || entry.IsComplete)
                {
                    void RemoveMessage()
                    {
                        this.RemoveFactionMessageTile(entry);
                        this.RefreshChatScroller(false);
                    }

                    tile.PlayRemoveTween(RemoveMessage);
                }
                return;
            }
        }

        // Reached only when no visible tile showed the entry, so it can be removed at once without
        // a tween.
        if (entry.IsExpired || entry.IsComplete)
        {   // ALLY-933 also remove if it's not even currently visible
            this.RemoveFactionMessageTile(entry);
            this.RefreshChatScroller(false);
        }
    }

    public static bool CanChangeRole(AllianceUserData _user, AllianceUserData _mydata)
    {
        if (_user == null || _mydata == null)
            return false;
        // True only when my rank value is strictly lower than the target's; equal values return
        // false. For example, ranks 1 and 2 give true, and 2 and 2 give false.
        if (AllianceUserData.RoleToRank(_mydata.Role) < AllianceUserData.RoleToRank(_user.Role))
        {
            return true;
        }
        return false;
    }

    private bool IsScrollerAtBottom()
    {
        ChatScrollerController controller = chatScrollerController;
        if (controller != null && controller.myScroller != null && controller.myScroller.GetContainer != null && controller.myScroller.scrollRect != null)
        {
            // Counts as the bottom when the content fits the view, or when the position is within
            // 5 units of ScrollSize.
            return controller.myScroller.ScrollSize <= 0 || (controller.myScroller.ScrollSize - controller.GetScrollerPos() <= 5);
        }
        return false;
    }

    private void OnProcessUpdateAllianceData()
    {
        if (AllianceManager.Instance.PlayerAlliance.hasRealAllianceName() && factionTile != null)
        {
            // UpdateFactionInfo then sets the power again and also updates the member count.
            factionTile.UpdateFactionLevel();
            factionTile.UpdateFactionPower((int)AllianceManager.Instance.PlayerAlliance.Power);
            UpdateFactionInfo();
        }
    }

    private void OnAllianceForceUpdate()
    {
        // A forced update repeats the whole Populate, including rebuilding the faction tile and
        // requesting heal data.
        Populate();
    }

    public bool AnyMessageTileTweenPlaying()
    {
        GameObject[] cells = this.chatScrollerController.GetActiveCells();
        foreach (GameObject cell in cells)
        {
            FactionMessageTileController tile = cell.GetComponent(typeof(FactionMessageTileController)) as FactionMessageTileController;
            if (tile != null && tile.AnyTweenPlaying())
            {
                return true;
            }
        }
        return false;
    }

    public void SetMessageTraySpacer(float newWidth)
    {
        if (FeudTraySpacer != null)
        {
            FeudTraySpacer.minWidth = newWidth;
        }
    }

    public void JumpUp()
    {
        GameObject[] cells = this.chatScrollerController.GetActiveCells();
        if (cells != null && cells.Length > 0)
        {
            // find the index of the currently visible card
            FactionMessageTileController tile = cells[0].GetComponent(typeof(FactionMessageTileController)) as FactionMessageTileController;
            if (tile != null && tile.data != null && tile.data.chatInfo != null)
            {
                int currentVisibleIndex = -1;
                for (int i = 0; i < factionMessageTileList.Count; ++i)
                {
                    ChatEntryInfo info = factionMessageTileList[i].chatInfo;
                    if (info != null && object.ReferenceEquals(info, tile.data.chatInfo))
                    {
                        currentVisibleIndex = i;
                        break;
                    }
                }

                if (currentVisibleIndex >= 0)
                {
                    EnhancedScroller scroller = this.chatScrollerController.myScroller;
                    float pos = scroller.ScrollPosition;
                    float posInt = scroller.GetScrollPositionForCell(currentVisibleIndex, EnhancedScroller.CellViewPositionEnum.Before);
                    // If the view has scrolled past the start of that tile by more than 0.1, the
                    // index is raised by one. The search below then starts at the tile itself. For
                    // example, with the tile at 5 starting at 100 and the view at 120, the index
                    // becomes 6, and tile 5 can itself be the target.
                    bool notInPos = pos > posInt + 0.1f;
                    if (notInPos)
                    {
                        currentVisibleIndex += 1;
                    }

                    // Scrolls so that the target tile starts at the top of the view; a result of 0
                    // goes to the first tile.
                    int nextIndex = FindNextIndexToJumpTo(currentVisibleIndex);
                    if (nextIndex >= 0)
                    {
                        float targetScrollPosition = scroller.GetScrollPositionForCell(nextIndex, EnhancedScroller.CellViewPositionEnum.Before);
                        chatScrollerController.ScrollToPosition(targetScrollPosition);
                    }
                }
            }
        }
    }

    public void JumpBack()
    {
        // Scrolling to ScrollSize moves the view to the newest message.
        chatScrollerController.ScrollToPosition(chatScrollerController.myScroller.ScrollSize);
    }

    /// <summary>
    /// Walks upward from the entry just above the given index and returns the first Request or
    /// AllianceHelp entry. If none is found, it returns 0, the first entry.
    /// </summary>
    private int FindNextIndexToJumpTo(int firstVisibleIndex)
    {
        for (int i = firstVisibleIndex - 1; i >= 0; --i)
        {
            ChatEntryInfo info = factionMessageTileList[i].chatInfo;
            if (info != null)
            {
                switch (info.Type)
                {
                    case ChatEntryInfo.EType.Request:
                    case ChatEntryInfo.EType.AllianceHelp:
                        return i;
                }
            }
        }

        return 0;
    }

    void OnScrollerScrolled(EnhancedScroller scroller, Vector2 val, float scrollPosition)
    {
        UpdateJumpButtons();
    }

    void UpdateJumpButtons()
    {
        EnhancedScroller scroller = this.chatScrollerController.myScroller;
        if (scroller != null && scroller.GetContainer != null)
        {
            // Both buttons stay hidden while the scroller auto-scrolls. The up button shows once
            // the view is more than 1 unit from the top.
            int showUp = chatScrollerController.autoScrolling == false && scroller.ScrollPosition > 1 ? 1 : 0;
            if (jumpUpShown != showUp)
            {
                jumpUpShown = showUp;
                if (JumpToButton != null)
                {
                    JumpToButton.SetActive(jumpUpShown != 0);
                }
            }

            // The down button shows when the view is more than 1 unit short of ScrollSize. For
            // example, with a ScrollSize of 500 at position 0, down shows and up stays hidden.
            int showDown = chatScrollerController.autoScrolling == false && scroller.ScrollPosition < scroller.ScrollSize - 1 ? 1 : 0;
            // The button is touched only when its cached state changes.
            if (jumpDownShown != showDown)
            {
                jumpDownShown = showDown;
                if (JumpBackButton != null)
                {
                    JumpBackButton.SetActive(jumpDownShown != 0);
                }
            }
        }
    }
    
    private void OnUnblockUser(string uuid)
    {
        // A full reload is needed because AddFactionMessageTile skipped the unblocked user's
        // entries when they were first added.
        this.ReloadFactionMessageTileList();
    }
    #endregion
}
