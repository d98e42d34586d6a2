/*
 * Keeps a queue of server requests that refresh notices and related data, and runs them one at a
 * time once the player is ready and the first-time tutorial is complete. RefreshQue fills the
 * queue, Update calls ProcessNoticeStatus every frame, and ProcessNoticeStatus starts the head
 * item through StartServerOp. Each request's callback ends in ServerOpDone, which drops the head
 * and starts the next request on success, or keeps the head and retries it after a delay on
 * failure. The active and commandFailedDontSpamRequest flags are shared by all of these steps.
 * Static helpers create, store and show notice nodes kept in the player's save data, and
 * coroutines wait for loading screens and deep links to finish before a notice is shown.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class GameNoticeManager : Singleton<GameNoticeManager>
{
    /// <summary>
    /// Items run in insertion order. While active is true, the item at index 0 is the request in
    /// flight, and items are only ever removed from the front, after a successful callback.
    /// </summary>
    protected List<ServerOpQueItem> que = new List<ServerOpQueItem>();

    /// <summary>
    /// True from the moment StartServerOp executes the head item until ServerOpDone runs, so at
    /// most one request is in flight at a time.
    /// </summary>
    private bool active = false;

    /// <summary>
    /// Set to true once the queue is empty, or while the first-time tutorial is still running;
    /// nothing here sets it back to false.
    /// </summary>
    private bool GameNoticeReceiveDone = false;

    /// <summary>
    /// Set after a failed request, so that ProcessNoticeStatus schedules a delayed retry instead of
    /// starting the request again on the next frame.
    /// </summary>
    private bool commandFailedDontSpamRequest = false;

    /// <summary>
    /// Set when a notice coroutine starts and cleared when its node stops being active;
    /// ShowPlayerRankUpPopup checks it so a rank-up popup does not start while another notice is
    /// showing.
    /// </summary>
    private bool mShowingNotification = false;

    /// <summary>
    /// Delay used by both Invoke calls that retry StartServerOp.
    /// </summary>
    private float RETRY_QUEUE_SECONDS = 5.0f;

    /// <summary>
    /// Makes the copy of the saved broadcast timestamp into ICMultiplayer happen only once for this
    /// manager, whichever of the two getters runs first.
    /// </summary>
    private bool isBroadcastTimestampRestored = false;

    void Start()
    {
        // Only builds the queue here; Update drives it once its gating checks pass.
        RefreshQue();
    }

    public void LoadFromPlayerDict(Dictionary<string, object> syn_data)
    {

    }

    public void DeserializeGameNotice(Dictionary<string, object> syn_data)
    {

    }

    public string SerializeGameNotice(PlayerSaveData usedSaveData)
    {
        return string.Empty;
    }

    /// <summary>
    /// The localized value for _loc_id is used as the base URL, and the player name is appended as
    /// a user_id query parameter. Nothing opens if the lookup is empty or the device is low-end.
    /// </summary>
    public void JumpToSurvey(string _loc_id)
    {
        string url = LORNETIALocalization.Get(_loc_id);
        if (!string.IsNullOrEmpty(url))
        {            
            url += "?user_id=" + Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.PlayerName;
            if (!KFFLODManager.IsLowEndDevice())
            {
                Application.OpenURL(url);
            }
        }
    }

    /// <summary>
    /// MyType is set to the runtime type of the node, and ShowNoticeIfSameType and the other
    /// lookups compare against it with ==, so a subclass instance never matches its base type.
    /// </summary>
    public static T CreateNoticeNode<T>(string _id, Dictionary<string, object> _dict) where T : GameNoticeNode, new()
    {
        T node = new T();
        node.ID = _id;
        node.MyType = node.GetType();
        node.mDataDict = _dict;
        node.WaitSec = 0f;
        return node;
    }

    /// <summary>
    /// Only adds the node to the save data's notice list; this method does not call SaveWP.
    /// </summary>
    public static void SaveNoticeNode(GameNoticeNode _node)
    {
        Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.AddNotice(_node);
    }

    /// <summary>
    /// Returns the first stored notice whose MyType equals _type exactly, after starting it and
    /// removing it from the list. Returns null when the player is not ready, when a
    /// TutorialController exists and the first-time tutorial is unfinished, or when no notice
    /// matches.
    /// </summary>
    public static GameNoticeNode ShowNoticeIfSameType(Type _type)
    {
        if (Singleton<PlayerInfoScript>.Instance.IsReady())
        {
            if(Singleton<TutorialController>.HasInstance && !Singleton<TutorialController>.Instance.IsFTUEComplete())
                return null;
               
            for (var i = 0; i < Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.Notices.Count; ++i)
            {
                GameNoticeNode node = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.Notices[i];
                if (node != null && node.MyType == _type)
                {
                    node.PopulateAndStart();
                    // The method returns right after this removal, so the shifted indices never
                    // affect the loop.
                    Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RemoveNotice(node);
                    return node;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Gates are checked in order: player ready, front-end preload screens done (only in the front
    /// end), tutorial controller present, first-time tutorial complete, and no deep-link jump
    /// active. During the tutorial the receive-done flag is raised so code waiting on it is
    /// released while the queue stays idle.
    /// </summary>
    public void Update()
    {
        if (Singleton<PlayerInfoScript>.Instance == null || !Singleton<PlayerInfoScript>.Instance.IsReady())
            return;

        if (LORNETIASingleton<SceneFlowManager>.Instance.InFrontEnd())
        {
            if(!Singleton<FrontEndWrestlerController>.HasInstance || !Singleton<FrontEndWrestlerController>.Instance.isPreloadScreensDone)
                return;
        }

        if (Singleton<TutorialController>.Instance == null)
            return;

        if(!Singleton<TutorialController>.Instance.IsFTUEComplete())
        {
            GameNoticeReceiveDone = true;
            return;
        }

        if (Singleton<DeepLinkManager>.Instance.JumpActive)
            return;

        ProcessNoticeStatus();
    }

    /// <summary>
    /// Appends to the end of the queue behind anything already waiting. The request only runs when
    /// ProcessNoticeStatus or ServerOpDone next starts the queue.
    /// </summary>
    public void ForceRefreshCashContract()
    {
        TFServerOp op = null;

        op = Singleton<MainMenuController>.Instance.CashContractCheck(OnCashContractCheckFinished);
        if (op != null)
        {
            que.Add(new ServerOpQueItem(op));
        }
    }

    public void RefreshQue()
    {
        TFServerOp op = null;

        // Rebuilding drops any pending requests except one still running, and clears the failure
        // back-off, so a refresh during a retry wait starts the queue from scratch.
        if (active && que.Count > 0)
        {
            // Index 0 is kept because its callback will still call ServerOpDone, and that call
            // removes whatever item is at index 0.
            que.RemoveRange(1, que.Count - 1);
        }
        else
        {
            que.Clear();

            // With no request in flight, clearing active lets the next StartServerOp run the first
            // newly queued item.
            active = false;
        }
        commandFailedDontSpamRequest = false;

        // In the Battle scene nothing is queued, so ProcessNoticeStatus sees an empty queue, or
        // only the running item, and marks receiving as done.
        if (LORNETIASingleton<SceneFlowManager>.Instance.GetCurrentScene() != SceneFlowManager.Scene.Battle)
        {
            // PVP notifications are fetched only after the PVPHub menu has been unlocked.
            if (Singleton<BottomMenuController>.Instance != null && Singleton<BottomMenuController>.Instance.IsMenuUnlocked(MenuType.PVPHub))
            {
                op = GetPVPNotifications();
                if (op != null)
                {
                    que.Add(new ServerOpQueItem(op));
                }
            }

            TutorialState activeState = TutorialController.GetActiveState();
            // Daily rewards are skipped only when the tutorial state is exactly block Backstage4
            // with ID Backstage4_MenuWait; with no state or any other state they are queued.
            if (activeState == null || activeState.Block != "Backstage4" || activeState.ID != "Backstage4_MenuWait")
            {
                op = GetDailyRewardNotifications();
                if (op != null)
                {
                    que.Add(new ServerOpQueItem(op));
                }
            }

            ForceRefreshCashContract();

            // The requests below run in the order they are added, each one waiting for the
            // previous request's callback.
            op = Singleton<MainMenuController>.Instance.GetRBEEvents(OnRBEUpdateFinished);
            if (op != null)
            {
                que.Add(new ServerOpQueItem(op));
            }

            op = Singleton<MainMenuController>.Instance.GetRBEEventProgress(GenericCallback);
            if (op != null)
            {
                que.Add(new ServerOpQueItem(op));
            }

            op = Singleton<MissionManager>.Instance.GetMissions(GenericCallback);
            if (op != null)
            {
                que.Add(new ServerOpQueItem(op));
            }

            op = Singleton<MailManager>.Instance.FetchMailbox("PVP", GenericCallback);
            if (op != null)
            {
                que.Add(new ServerOpQueItem(op));
            }

            op = Singleton<MailManager>.Instance.FetchMailbox("FACTIONFEUD", GenericCallback);
            if (op != null)
            {
                que.Add(new ServerOpQueItem(op));
            }

            op = Singleton<MailManager>.Instance.FetchMailbox("Inbox", GenericCallback);
            if (op != null)
            {
                que.Add(new ServerOpQueItem(op));
            }
        }
    }

    /// <summary>
    /// Invoke refers to this method by its name string, so renaming it breaks the retry. Blocking
    /// items first ask ICMultiplayer to block until a GET_NOTIFICATIONS message arrives for this
    /// op, and only then is the op executed.
    /// </summary>
    public void StartServerOp()
    {
        if (!active && que.Count > 0)
        {
            ServerOpQueItem queItem = que[0];
            if (queItem.block)
            {
                Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.GET_NOTIFICATIONS, null, queItem.op);
            }
            queItem.op.Execute();
            active = true;
        }
    }

    /// <summary>
    /// On success the head item is removed and the next one starts at once. On failure the head
    /// stays in place, so the same op runs again after RETRY_QUEUE_SECONDS; CancelInvoke first
    /// keeps delayed starts from stacking up.
    /// </summary>
    public void ServerOpDone(bool _success = true)
    {
        if (_success && que.Count > 0)
        {
            que.RemoveAt(0);
        }
        active = false;
        if (!_success)
        {
            commandFailedDontSpamRequest = true;
            CancelInvoke("StartServerOp");
            Invoke("StartServerOp", RETRY_QUEUE_SECONDS);
        }
        else
        {
            commandFailedDontSpamRequest = false;
            StartServerOp();
        }
    }

    /// <summary>
    /// Runs every frame once Update's gates pass. With an empty queue it only marks receiving as
    /// done. While a request is in flight it does nothing. After a failure it schedules a single
    /// delayed start if none is pending; otherwise it starts the head item immediately.
    /// </summary>
    private void ProcessNoticeStatus()
    {
        if (que.Count <= 0)
        {
            GameNoticeReceiveDone = true;
        }
        else if (!active)
        {
            if (commandFailedDontSpamRequest)
            {
                if (!IsInvoking("StartServerOp"))
                    Invoke("StartServerOp", RETRY_QUEUE_SECONDS);
            }
            else
            {
                StartServerOp();
            }
        }
    }

    /// <summary>
    /// This callback receives no status, so the cash contract check always counts as a success and
    /// is never retried.
    /// </summary>
    private void OnCashContractCheckFinished()
    {
        ServerOpDone();
    }

    private void OnRBEUpdateFinished(bool success, Dictionary<string, object> dict)
    {
        ServerOpDone(success);
    }

    private void GenericCallback(bool success, Dictionary<string, object> dict)
    {
        ServerOpDone(success);
    }

    public bool IsGameNoticeReceiveDone()
    {
        return GameNoticeReceiveDone;
    }

    /// <summary>
    /// Polls once per frame until no loading screen exists and no deep-link jump is active, then
    /// starts the node and polls until the node is no longer active before clearing
    /// mShowingNotification.
    /// </summary>
    private IEnumerator ShowNotification(GameNoticeNode _node)
    {
        while (Singleton<LoadingScreenController>.HasInstance || Singleton<DeepLinkManager>.Instance.JumpActive)
        {
            yield return null;
        }
        _node.PopulateAndStart();
        while (_node.IsActive())
        {
            yield return null;
        }
        mShowingNotification = false;
    }

    /// <summary>
    /// Follows the same wait, start and poll steps as ShowNotification; ShowPlayerRankUpPopup
    /// starts this one.
    /// </summary>
    private IEnumerator ShowNotificationWithNoticeIndex(GameNoticeNode _node)
    {
        while (Singleton<LoadingScreenController>.HasInstance || Singleton<DeepLinkManager>.Instance.JumpActive)
        {
            yield return null;
        }
        _node.PopulateAndStart();
        while (_node.IsActive())
        {
            yield return null;
        }
        mShowingNotification = false;
    }

    /// <summary>
    /// Starts only the first RankupRewardNoticeNode in the list, because temp blocks any later
    /// match. Does nothing when there is no save data, no notices, or a notice already showing. The
    /// node stays in the list.
    /// </summary>
    public void ShowPlayerRankUpPopup()
    {
        PlayerSaveData saveData = Singleton<PlayerInfoScript>.Instance != null ? Singleton<PlayerInfoScript>.Instance.SaveData : null;
        List<GameNoticeNode> notices = saveData == null || saveData.PlayerData == null ? null : saveData.PlayerData.Notices;
        if (notices != null && notices.Count > 0 && !mShowingNotification)
        {
            bool temp = false;
            for (int i = 0; i < notices.Count; ++i)
            {
                if (!temp && notices[i].MyType == typeof(RankupRewardNoticeNode))
                {
                    temp = true;
                    mShowingNotification = true;
                    StartCoroutine(ShowNotificationWithNoticeIndex(notices[i]));
                }
            }
        }
    }

    /// <summary>
    /// On success, saves ICMultiplayer's latest broadcast timestamp so the next fetch resumes from
    /// it. If new notifications arrived, it drops every stored notice except daily-reward and
    /// rank-up notices, collecting them first so the list is not changed while it is being scanned.
    /// ServerOpDone is called without a status, so a failed fetch is still removed from the queue.
    /// </summary>
    public void GetPVPNotificationsCallback(bool success, Dictionary<string, object> dict)
    {
        if (success)
        {
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.MultiplayerBroadcastTimeLast = Singleton<ICMultiplayer>.Instance.broadcastLastTimestamp;
            if (Singleton<ICMultiplayer>.Instance.notifications.Count > 0)
            {
                List<GameNoticeNode> temp = new List<GameNoticeNode>();
                for (int i = 0; i < Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.Notices.Count; ++i)
                {
                    Type type = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.Notices[i].MyType;
                    if (type != typeof(DailyRewardNoticeNode) && type != typeof(RankupRewardNoticeNode))
                        temp.Add(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.Notices[i]);
                }

                foreach(GameNoticeNode node in temp)
                {
                    Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.Notices.Remove(node);
                }
            }

            Singleton<PlayerInfoScript>.Instance.SaveWP(null);
        }
        ServerOpDone();
    }

    /// <summary>
    /// On the first call of either getter, ICMultiplayer's timestamp is restored from save data
    /// before the request is built.
    /// </summary>
    public TFServerOp GetPVPNotifications()
    {
        if (!isBroadcastTimestampRestored)
        {
            isBroadcastTimestampRestored = true;
            Singleton<ICMultiplayer>.Instance.broadcastLastTimestamp = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.MultiplayerBroadcastTimeLast;
        }
        return Singleton<ICMultiplayer>.Instance.RetrieveNotifications(GetPVPNotificationsCallback);
    }

    /// <summary>
    /// Restores the same timestamp as GetPVPNotifications, so the restore happens whichever of the
    /// two builds its op first.
    /// </summary>
    public TFServerOp GetDailyRewardNotifications()
    {
        if (!isBroadcastTimestampRestored)
        {
            isBroadcastTimestampRestored = true;
            Singleton<ICMultiplayer>.Instance.broadcastLastTimestamp = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.MultiplayerBroadcastTimeLast;
        }
        return Singleton<CurrencyManager>.Instance.GetDailyRewards(DailyRewardMessageCallback);
    }

    /// <summary>
    /// Starts the daily reward sequence whatever success says, and always reports success to the
    /// queue.
    /// </summary>
    private void DailyRewardMessageCallback(bool success, Dictionary<string, object> dict)
    {
        Singleton<MainMenuController>.Instance.StartDailyRewardSequence();
        
        ServerOpDone();
    }

    /// <summary>
    /// Acts only on the first daily-reward notice: it shows the notice, clears limited-time league
    /// progress and daily achievements, records one Login achievement, and saves. The notice itself
    /// stays in the list.
    /// </summary>
    public void ProcessDailyRewardNotices()
    {
        for (int i = 0; i < Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.Notices.Count; ++i)
        {
            if (Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.Notices[i].MyType == typeof(DailyRewardNoticeNode))
            {
                mShowingNotification = true;
                StartCoroutine(ShowNotification(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.Notices[i]));

                Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.ClearLimitedTimeLeagueProgress();
                GameAchievementDataDataManager.Instance.ClearDailyAchievements();

                GameAchievementDataDataManager.Instance.SetAchievement(AchievementConditionType.Login, 1);
                Singleton<PlayerInfoScript>.Instance.SaveWP(null);
                return;
            }
        }
    }
}
