/*
 * Drives the front-end title bar as screens change: HideTitleBar and ShowTitleBar read the
 * UIManager's top screen, decide whether the bar should animate, pick a localized title, and
 * toggle the difficulty and fight card panels. Hides and shows are serialized through
 * HideScreenName and ShowScreenName. A show requested while a hide is pending starts from the hide
 * tween's callback, and a deferred hide starts from the show tween's callback. CurrentScreenName
 * records where the bar last settled, and moves to or from the home screen also play the whole-bar
 * tween. A StackCountManager count is mirrored in a notice badge, and a coroutine refreshes the
 * fight card timer each second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TopMenuTitleBarController : Singleton<TopMenuTitleBarController>
{
    public UITweenController ShowTween;
    public UITweenController HideTween;

    public UITweenController ShowTitleTween;
    public UITweenController HideTitleTween;

    public UITweenController ShowDifficultyTween;
    public UITweenController HideDifficultyTween;
    public UITweenController ShowLockedCircuitTween;
    public UITweenController HideLockedCircuitTween;
    public Text DifficultyLabel;
    public Image[] MapStars;
    public Text StarTallyText;
    public GameObject StarTallyObject;
    public GameObject MatchStarsObject;

    public UITweenController ShowFightCardInfoTween;
    public UITweenController HideFightCardInfoTween;
    public GameObject FightCardDisplay;
    public Image FightCardBG;
    public Image FightCardBGGradient;
    public Text FightCardTimer;
    public Text FightCardMatchesWon;
    public GameObject BackButton;
    public Text TitleBar;
    [SerializeField] private Transform TitleBarTransform;

    [SerializeField] private GameObject NoticeStack;
    [SerializeField] private Text NoticeNum;

    [SerializeField] private ScrollTextObject ScrollText;
    public GameObject specialRulesInfoTrigger;

    /// <summary>
    /// Top screen captured by the last HideTitleBar call; it is compared with the next destination
    /// to decide whether the bar stays.
    /// </summary>
    private UIScreen mHidingScreen = null;
    /// <summary>
    /// Top screen captured by the last ShowTitleBar call; OnClickHome, OnClickBack and the
    /// cylinder-to-cylinder check in HideTitleBar act on it.
    /// </summary>
    private UIScreen mShowingScreen = null;
    /// <summary>
    /// Set while the difficulty panel is shown, so the hide tween plays only once per show.
    /// </summary>
    private bool IsShowingDifficulty = false;
    /// <summary>
    /// Set while the fight card panel is shown; CheckCylinderFightCard clears it when it resets the
    /// panel without a tween.
    /// </summary>
    private bool IsShowingFightCard = false;
    private bool bShowingQuestLocked = false;
    public FightCard currentFightCard = null;

    public const string HomeScreenName = "frontEnd_main_menu_root";
    /// <summary>
    /// Name of a screen whose hide is pending; while it is non-null, ShowTitleBar queues its show
    /// instead of starting it.
    /// </summary>
    private string HideScreenName = null;
    /// <summary>
    /// Name of the screen whose show is pending or playing; ShowTweenCallback clears it, and the
    /// hide callbacks start a show while it is set.
    /// </summary>
    private string ShowScreenName = null;
    /// <summary>
    /// Where the bar last settled: the shown screen's name, an empty string after a title-only
    /// hide, or HomeScreenName after a hide toward home.
    /// </summary>
    private string CurrentScreenName = HomeScreenName;
    /// <summary>
    /// Captured when a show is requested, so a show that was queued still knows whether it started
    /// from home and needs the whole-bar tween.
    /// </summary>
    private bool mLeavingHomeMenu = false;
    /// <summary>
    /// The same mask is passed when subscribing in Start and unsubscribing in OnDestroy, so the
    /// handler is removed.
    /// </summary>
    private const int NOTICE_FLAGS = 1023;

    public GameObject GemInfoRoot;
    public GameObject[] ListGemIconInfo;
    public CanvasGroup difficultDisplayCanvas;

    /// <summary>
    /// When true, ShowDifficulty also activates GemInfoRoot and makes difficultDisplayCanvas
    /// interactable; OnHideStipulation undoes both.
    /// </summary>
    public bool isShowGemInfoRoot;

    private Coroutine ShowTweenCoroutine;
    /// <summary>
    /// False until the first SetQuestLockedTile call, which makes that call play a tween even when
    /// the lock state matches the default.
    /// </summary>
    private bool QuestLockInitialized;
    /// <summary>
    /// Handle of the running DoTimeUpdate, kept so it can be stopped before a restart or when the
    /// panel hides.
    /// </summary>
    private Coroutine TimeUpdateCoroutine;
    

    /// <summary>
    /// No state is consulted; the bar reports itself enabled in every case.
    /// </summary>
    public bool IsTitlebarEnabled()
    {
        return true;
    }

    private void	SetCurrentScreenName(string _name)
    {
        CurrentScreenName = _name;
    }
    
    private void Start()
    {
        // UpdateNoticeStack receives the new count whenever the subscribed counts change.
        Singleton<StackCountManager>.Instance.SubscribeToChanged(NOTICE_FLAGS, UpdateNoticeStack);
    }

    protected override void OnDestroy()
    {
        // Skipped when the manager has no instance, so the order in which the two singletons are
        // destroyed does not matter.
        if (Singleton<StackCountManager>.HasInstance)
        {
            Singleton<StackCountManager>.Instance.UnsubscribeFromChanged(NOTICE_FLAGS, UpdateNoticeStack);
        }

        base.OnDestroy();
    }

    void UpdateNoticeStack(int count)
    {
        if (NoticeStack != null)
        {
            // The badge is visible only for positive counts; the number text is still written when
            // the count is 0.
            NoticeStack.SetActive(count > 0);
        }
        NoticeNum.text = count.ToString();
    }

    /// <summary>
    /// Called as the top screen leaves. nextShowingShortName names the incoming screen; when it is
    /// empty, the screen under the top decides whether the destination is home. Transitions to or
    /// from many modal screens return early, leaving the bar as it is.
    /// </summary>
    public void HideTitleBar(bool goBackward = true, string nextShowingShortName = "")
    {
        mHidingScreen = Singleton<UIManager>.Instance.TopScreen();
        if (mHidingScreen != null)
        {
            // Refreshes currentFightCard before the panels are toggled below.
            CheckCylinderFightCard();

            // The panels close only when the screen really changes; a repeated call for the same
            // screen leaves them open.
            if (mHidingScreen.m_PrefabShortName != nextShowingShortName)
            {
                ShowDifficulty(false);
                ShowFightCardInfo(false);
            }

            // A forward move from one cylinder screen to another keeps the bar in place.
            if (!goBackward && mShowingScreen != null && mShowingScreen.m_PrefabShortName == "frontEnd_cylinder" && mHidingScreen.m_PrefabShortName == "frontEnd_cylinder")
                return;

            if (mHidingScreen.m_PrefabShortName == nextShowingShortName) return;
            if (mHidingScreen.m_PrefabShortName == HomeScreenName) return;

            // && binds tighter than ||, so this returns when leaving roster_move_default for any
            // screen but home, or when entering it from anywhere.
            if (mHidingScreen.m_PrefabShortName == "frontEnd_roster_move_default" && nextShowingShortName != HomeScreenName ||
                nextShowingShortName == "frontEnd_roster_move_default") return;

            // A transition to or from any screen in this list leaves the title bar and its pending
            // state untouched.
            if (mHidingScreen.m_PrefabShortName == "frontEnd_faction_perks" || nextShowingShortName == "frontEnd_faction_perks") return;
            if (mHidingScreen.m_PrefabShortName == "frontEnd_more_menu" || nextShowingShortName == "frontEnd_more_menu") return;
            if (mHidingScreen.m_PrefabShortName == "frontEnd_roster_move_upgrade" || nextShowingShortName == "frontEnd_roster_move_upgrade") return;
            if (mHidingScreen.m_PrefabShortName == "frontEnd_credits" || nextShowingShortName == "frontEnd_credits") return;
            if (mHidingScreen.m_PrefabShortName == "frontEnd_blocked_user" || nextShowingShortName == "frontEnd_blocked_user") return;
            if (mHidingScreen.m_PrefabShortName == "frontEnd_pvp_tournament_rules" || nextShowingShortName == "frontEnd_pvp_tournament_rules") return;
            if (mHidingScreen.m_PrefabShortName == "frontEnd_pvp_milestone_rewards" || nextShowingShortName == "frontEnd_pvp_milestone_rewards") return;
            if (mHidingScreen.m_PrefabShortName == "frontEnd_gacha_table" || nextShowingShortName == "frontEnd_gacha_table") return;
            if (mHidingScreen.m_PrefabShortName == "frontEnd_inventory_modal" || nextShowingShortName == "frontEnd_inventory_modal") return;
            if (mHidingScreen.m_PrefabShortName == "all_rps_popup" || nextShowingShortName == "all_rps_popup") return;
            if (mHidingScreen.m_PrefabShortName == "frontEnd_poster_detail" || nextShowingShortName == "frontEnd_poster_detail") return;
            if (mHidingScreen.m_PrefabShortName == "frontEnd_grabBag" || nextShowingShortName == "frontEnd_grabBag") return;
            if (mHidingScreen.m_PrefabShortName == "frontEnd_daily_reward" || nextShowingShortName == "frontEnd_daily_reward") return;
            if (mHidingScreen.m_PrefabShortName == "frontEnd_store_pack_popup" || nextShowingShortName == "frontEnd_store_pack_popup") return;
            if (mHidingScreen.m_PrefabShortName == "frontEnd_roster_move_equip" || nextShowingShortName == "frontEnd_roster_move_equip") return;
            
            // These modals keep the bar in place, except when TopMenuController is heading home,
            // in which case the normal hide runs.
            if (mHidingScreen.m_PrefabShortName == "frontEnd_fight_card_modals" || nextShowingShortName == "frontEnd_fight_card_modals")
            {
                if (!Singleton<TopMenuController>.Instance.isHeadingHome)
                    return;
            }

            if (mHidingScreen.m_PrefabShortName == "frontEnd_factionfeud_modals" || nextShowingShortName == "frontEnd_factionfeud_modals")
            {
                if (!Singleton<TopMenuController>.Instance.isHeadingHome)
                    return;
            }

            if (mHidingScreen.m_PrefabShortName == "frontEnd_fight_card_rules" || nextShowingShortName == "frontEnd_fight_card_rules") return;
            if (mHidingScreen.m_PrefabShortName == "frontEnd_fight_card_rewards" || nextShowingShortName == "frontEnd_fight_card_rewards") return;
            if (mHidingScreen.m_PrefabShortName == "frontEnd_fight_card_lose_match" || nextShowingShortName == "frontEnd_fight_card_lose_match") return;
            if (mHidingScreen.m_PrefabShortName == "frontEnd_fight_card_results" || nextShowingShortName == "frontEnd_fight_card_results") return;
            // Entering event_info never hides the bar; ShowTitleBar updates the panels in place
            // for that screen.
            if (nextShowingShortName == "frontEnd_event_info") return;
            // A hide already pending for this screen is not queued a second time, unless the move
            // is toward home.
            if (HideScreenName == mHidingScreen.m_PrefabShortName && !Singleton<TopMenuController>.Instance.isHeadingHome) return;
            
            // Records the pending hide; StartHideTween clears it once a tween starts, and
            // ShowTitleBar checks it before starting a show.
            HideScreenName = mHidingScreen.m_PrefabShortName;

            bool bEnteringHome = false;
            // bEnteringHome chooses between the whole-bar hide that settles on home and the
            // title-only hide.
            if (string.IsNullOrEmpty(nextShowingShortName))
            {
                UIScreen screen_behind = Singleton<UIManager>.Instance.UnderTopScreen();
                bEnteringHome = screen_behind.m_PrefabShortName == HomeScreenName;
            }
            else
            {
                bEnteringHome = nextShowingShortName == HomeScreenName;
            }

            // With no show in progress, the hide plays at once. Otherwise it waits for
            // ShowTweenCallback, except a hide toward home, which plays right away.
            if (ShowScreenName == null)
            {
                StartHideTween(bEnteringHome);
            }
            else
            {
                if (bEnteringHome)
                    StartHideTween(bEnteringHome);

                // If the pending show is for the screen being hidden, the deferred hide is
                // dropped. For example, with both names "frontEnd_cylinder", HideScreenName
                // becomes null, so ShowTweenCallback does not hide the bar again.
                if (ShowScreenName == HideScreenName)
                    HideScreenName = null;
            }
        }
    }

    /// <summary>
    /// Runs when the title-only hide finishes; the empty CurrentScreenName makes the next show
    /// compare against no screen, and a show queued meanwhile starts now.
    /// </summary>
    public void HideTweenCallback()
    {
		SetCurrentScreenName(string.Empty);

        if (ShowScreenName != null)
        {
            StartShowTween(mLeavingHomeMenu);
        }
    }

    /// <summary>
    /// Runs when the whole-bar hide toward home finishes; a queued show uses the mLeavingHomeMenu
    /// value recorded when it was requested.
    /// </summary>
    public void HideTweenToHomeCallback()
    {
		SetCurrentScreenName(HomeScreenName);

        if (ShowScreenName != null)
        {
            StartShowTween(mLeavingHomeMenu);
        }
    }

    /// <summary>
    /// The parameterless call from ShowTweenCallback takes the home branch, so a deferred hide
    /// plays the whole-bar tween and settles on HomeScreenName.
    /// </summary>
    private void StartHideTween(bool enteringMain = true)
    {
        // Clearing the pending name lets a ShowTitleBar call made during the tween start its show
        // directly.
        HideScreenName = null;

        if (enteringMain)
        {
            // The callback hangs on the whole-bar tween, and the title tween plays alongside it.
            HideTween.PlayWithCallback(HideTweenToHomeCallback, true);
            HideTitleTween.Play();
        }
        else
        {
            HideTitleTween.PlayWithCallback (HideTweenCallback, true);
        }
    }

    /// <summary>
    /// Called as a screen arrives, with its short name. The title starts as UIPrefabs.GetTitle for
    /// the top screen and is overridden per screen by the helpers below, which also set the info
    /// panels. The method then starts the show tween, or queues it behind a pending hide.
    /// </summary>
    public void ShowTitleBar(string ShowingShortName = "")
    {
        // While heading home, screens passed through on the way are ignored; only the home
        // screen's show is handled.
        if (Singleton<TopMenuController>.Instance.isHeadingHome && ShowingShortName != HomeScreenName)
            return;

        mShowingScreen = Singleton<UIManager>.Instance.TopScreen();
        if (mShowingScreen != null)
        {
            string title = UIPrefabs.GetTitle(mShowingScreen.m_PrefabShortName);
            CheckCylinderFightCard();

            // A repeated request for the screen already being shown does nothing.
            if (ShowScreenName == mShowingScreen.m_PrefabShortName)
                return;

            // Reaching home ends the heading-home state, and no title is shown there.
            if (mShowingScreen.m_PrefabShortName == HomeScreenName)
            {
                Singleton<TopMenuController>.Instance.isHeadingHome = false;
                return;
            }

            if (mShowingScreen.m_PrefabShortName == string.Empty)
            {
                return;
            }

            if (mShowingScreen.m_PrefabShortName == "frontEnd_faction_perks") return;
            if (mShowingScreen.m_PrefabShortName == "frontEnd_more_menu") return;
            if (mShowingScreen.m_PrefabShortName == "frontEnd_blocked_user") return;
            if (mShowingScreen.m_PrefabShortName == "frontEnd_roster_move_upgrade") return;

            // Arriving at event_info from event_info or the cylinder only refreshes the panels,
            // with no title tween; from any other screen it falls through to the general path.
            if (mShowingScreen.m_PrefabShortName == "frontEnd_event_info")
            {
                if (CurrentScreenName == "frontEnd_event_info" || CurrentScreenName == "frontEnd_cylinder")
                {
                    SetCurrentScreenName(mShowingScreen.m_PrefabShortName);

                    if (CheckCylinderFightCard())
                    {
                        ShowFightCardInfo(true);
                    }
                    else
                    {
                        ShowDifficulty(true, false, true);
                    }
                    return;
                }
            }

            // Returning to the cylinder from event_info or fight_card_hub shows the fight card
            // panel if a card is active; only when there is no card does CurrentScreenName move to
            // the cylinder.
            if (mShowingScreen.m_PrefabShortName == "frontEnd_cylinder")
            {
                if (CurrentScreenName == "frontEnd_event_info" || CurrentScreenName == "frontEnd_fight_card_hub")
                {
                    if (CheckCylinderFightCard())
                    {
                        ShowFightCardInfo(true);
                    }
                    else
                    {
                        SetCurrentScreenName(mShowingScreen.m_PrefabShortName);
                    }
                    return;
                }
            }

            if (mShowingScreen.m_PrefabShortName == "frontEnd_factionfeud_fightcard" &&
                mShowingScreen as FightClubController)
            {
                FightClubController fc = mShowingScreen as FightClubController;
                title = fc.GetCardTitle();
            }

            if (mShowingScreen.m_PrefabShortName == "frontEnd_inventory_grid")
            {
                title = GetInventoryPanelState();
            }
            if (mShowingScreen.m_PrefabShortName == "frontEnd_allianceMain")
            {
                title = GetAlliancePanelState();
            }

            if (mShowingScreen.m_PrefabShortName == "frontEnd_pvp_offensive")
            {
                title = GetLastSelectedPVPPrematch();
            }
            if (mShowingScreen.m_PrefabShortName == "frontEnd_roster_default")
            {
                // The roster helper is non-empty only in wrestler select mode; in every other mode
                // the prefab title stays.
                title = GetRosterInventoryPanel() != string.Empty ? GetRosterInventoryPanel() : title;
            }

            // The circuit screen and the tour select screen close both info panels.
            if (mShowingScreen.m_PrefabShortName == "frontEnd_circuit")
            {
                title = GetLastSelectedBattleMode();
                ShowDifficulty(false);
                ShowFightCardInfo(false);
            }
            if (mShowingScreen.m_PrefabShortName == "frontEnd_gacha_details")
            {
                title = GetLastSelectedGacha();
            }
            if (mShowingScreen.m_PrefabShortName == "frontEnd_tour_select")
            {
                title = GetLastSelectedBook();
                ShowDifficulty(false);
                ShowFightCardInfo(false);
            }
            
            // On the general path, an active fight card titles these screens with its league name.
            // Without one, the tour name is used, and the difficulty label and star tally are
            // shown without the per-match stars.
            if (mShowingScreen.m_PrefabShortName == "frontEnd_cylinder" ||
                mShowingScreen.m_PrefabShortName == "frontEnd_event_info")
            {
                if (CheckCylinderFightCard())
                {
                    ShowFightCardInfo(true);
                    title = currentFightCard.League.Name;
                }
                else
                {
                    title = GetLastSelectedTour();
                    ShowDifficulty(true, false, true);
                }
            }

            // The event screen takes its title from the selected quest. With a fight card, the
            // fight card panel is hidden. A faction feud hides difficulty and uses a fixed title.
            // Otherwise difficulty shows per-match stars but no tally.
            if (mShowingScreen.m_PrefabShortName == "frontEnd_event")
            {
                bool isFactionFeud = false;
                isFactionFeud = Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud;

                title = GetLastSelectedQuest();
                if (CheckCylinderFightCard())
                {
                    ShowFightCardInfo(false);
                    PVEQuestInfoTileScript questscreen = Singleton<UIManager>.Instance.TryGetScreen<PVEQuestInfoTileScript>();
                    if(questscreen != null)
                    {
                        QuestData quest = questscreen.GetLastSelectedQuest();
                        // With no quest selected yet, the league name is used instead.
                        title = quest != null ? quest.LevelNo +" - "+ LORNETIALocalization.Get(quest.LevelName) : currentFightCard.League.Name;
                    }
                    else
                    {
                        title = currentFightCard.League.Name;
                    }
                        
                }
                else {
                    if (isFactionFeud)
                    {
                        ShowDifficulty(false);
                        title = LORNETIALocalization.Get("!!NAV_TITLE_FACTION_FEUD");
                    }
                    else
                    {
                        ShowDifficulty(true, true, false);
                    }
                }
            }

            if (mShowingScreen.m_PrefabShortName == "frontEnd_pvp_hub")
            {
                title = GetPVPSeasonTitle();
            }
            if (mShowingScreen.m_PrefabShortName == "frontEnd_allianceCreate" &&
                Singleton<UIManager>.Instance.DevFactionV2_Active)
            {
                title = GetFactionEditTitle();
            }
            // Each link in the chain is checked before Name is read; while brawling, a fixed key
            // replaces the feud name.
            if (mShowingScreen.m_PrefabShortName == "frontEnd_factionFeud" &&
                Singleton<FactionFeudManager>.Instance != null &&
                Singleton<FactionFeudManager>.Instance.curFactionFeud != null &&
                Singleton<FactionFeudManager>.Instance.curFactionFeud.Name != null)
            {
                if (Singleton<FactionFeudManager>.Instance.curState == FactionFeudManager.State.Brawling)
                {
                    title = LORNETIALocalization.Get("!!FF_BRAWL2");
                }
                else
                {
                    title = Singleton<FactionFeudManager>.Instance.curFactionFeud.Name;
                }
            }

            if (mShowingScreen.m_PrefabShortName == "frontEnd_rbe_event_details")
            {
                title = GetRBEEventTitle();
            }

            // With no title, the bar keeps its previous text and no tween starts.
            if (string.IsNullOrEmpty(title))
            {
                return;
            }

            // The title is treated as a localization key and shown upper-cased.
            TitleBar.text = LORNETIALocalization.Get(title).ToUpper();

            // The tween starts only when neither the settled nor the pending name already matches.
            // For example, with CurrentScreenName equal to HomeScreenName, mLeavingHomeMenu
            // becomes true and the whole-bar show plays.
            if (CurrentScreenName != ShowingShortName && ShowScreenName != ShowingShortName)
            {
                ShowScreenName = ShowingShortName;
                mLeavingHomeMenu = CurrentScreenName == HomeScreenName;
                
                // While a hide is pending, the show waits; the hide tween's callback starts it.
                if(HideScreenName == null)
                {
                    StartShowTween(mLeavingHomeMenu);
                }
            }
        }
    }

    public void ActiveTitleBarSpecialRulesTrigger(bool active)
    {
        specialRulesInfoTrigger.SetActive(active);
    }

    /// <summary>
    /// The show has finished: the bar settles on the shown screen, the pending show clears, and any
    /// hide queued meanwhile starts.
    /// </summary>
    public void ShowTweenCallback()
    {
        SetCurrentScreenName(ShowScreenName);
        ShowScreenName = null;

        if (HideScreenName != null)
        {
            StartHideTween();
        }
    }

    /// <summary>
    /// Leaving home plays the whole-bar tween, with the callback on it, plus the title tween;
    /// otherwise only the title tween plays, carrying the callback.
    /// </summary>
    private void StartShowTween(bool leavingMain = true)
    {
        if (leavingMain)
        {
            ShowTween.PlayWithCallback(ShowTweenCallback, true);
            ShowTitleTween.Play();
        }
        else
        {
            ShowTitleTween.PlayWithCallback (ShowTweenCallback, true);
        }
    }

    public void OnClickStipulationRulePopup()
    {
        Singleton<UIManager>.Instance.QueuePush("frontEnd_popup_stipulation_rules", null);
    }

    /// <summary>
    /// The shown screen handles Home itself; TopMenuController handles it only when no screen has
    /// been shown.
    /// </summary>
    public void OnClickHome()
    {
        if (mShowingScreen != null)
        {
            mShowingScreen.Home();
        }
        else
        {
            Singleton<TopMenuController>.Instance.OnClickHome();
        }
    }

    /// <summary>
    /// Steps the shown screen back and hides the gem info. For event_info and the pve sidebar, the
    /// cylinder stack screen, if open, also steps back.
    /// </summary>
    public void OnClickBack()
    {
        mShowingScreen.Back();
        OnHideStipulation();

        if (mShowingScreen.m_PrefabShortName == "frontEnd_event_info" || mShowingScreen.m_PrefabShortName == "frontEnd_pve_sidebar")
        {
            MapCylinderStackController screen = Singleton<UIManager>.Instance.TryGetScreen<MapCylinderStackController>();
            if (screen != null)
            {
                screen.Back();
            }
        }
    }
    
    public void OnHideStipulation()
    {
        GemInfoRoot.SetActive(false);
        difficultDisplayCanvas.interactable = false;
    }

    /// <summary>
    /// Reads the card from MapCylinderController directly rather than the cached currentFightCard.
    /// </summary>
    public void OnClickFightCardRewards()
    {
        FightCard fightCard = MapCylinderController.Instance.currentFightCard;
        FightCardManager.Instance.DisplayRewardsScreen(fightCard);
    }

    /// <summary>
    /// The scroll text is always reset, but a tween plays only when the lock state changes or on
    /// the first call. For example, a first call with _lock false plays the hide tween although
    /// bShowingQuestLocked was already false.
    /// </summary>
    public void SetQuestLockedTile(bool _lock, string _desc)
    {
        ScrollText.ResetText(_desc);

        if (bShowingQuestLocked != _lock || !QuestLockInitialized)
        {
            QuestLockInitialized = true;
            if (_lock)
            {
                ShowLockedCircuitTween.Play();
                bShowingQuestLocked = true;
            }
            else
            {
                HideLockedCircuitTween.Play();
                bShowingQuestLocked = false;
            }
        }
    }

    /// <summary>
    /// When show is true, the sub-objects, label and tallies are set, and the show tween plays on
    /// every call. When show is false, the hide tween plays only if the panel is currently shown.
    /// </summary>
    private void ShowDifficulty(bool show, bool showStars = false, bool showStarTally = false)
    {
        if (show)
        {
            MatchStarsObject.SetActive(showStars);
            StarTallyObject.SetActive(showStarTally);

            int mode = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.GetGameDifficulty();
            string modeText = string.Empty;
            // Modes 0, 1 and 2 map to labels; any other value leaves the label empty.
            switch (mode)
            {
                case 0:
                    modeText = LORNETIALocalization.Get("!!MODE_NORMAL");
                    break;
                case 1:
                    modeText = LORNETIALocalization.Get("!!MODE_HARD");
                    break;
                case 2:
                    modeText = LORNETIALocalization.Get("!!MODE_HELL");
                    break;
            }
            DifficultyLabel.text = modeText;

            if (showStarTally)
            {
                WPPVEProgressionData data = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;
                int starCount = 0;
                int totalStars = 0;

                // The tour select screen's focus tour is preferred, then the circuit select's
                // focus league; with neither open, the tally reads "0/0".
                TourSelectController tsc = Singleton<UIManager>.Instance.TryGetScreen<TourSelectController>();
                PVECircuitSelectController circc = Singleton<UIManager>.Instance.TryGetScreen<PVECircuitSelectController>();

                LeagueData league = null;
                if (tsc != null)
                {
                    league = LeagueDataManager.Instance.GetData(tsc.FocusTour, true);
                }
                else if (circc != null)
                {
                    league = circc.FocusLeague;
                }

                if (league != null)
                {
                    // Each quest at this difficulty adds its earned stars and 3 to the total, with
                    // negative counts raised to 0. Quests with 3, 1 and -1 stars give "4/9"; in
                    // League_FTUE the total drops by 3, giving "4/6".
                    foreach (QuestData current in league.QuestsWithDifficulty[mode])
                    {
                        int stars = 0;
                        data.GetQuestStarCount(mode, current, out stars);
                        stars = Mathf.Max(stars, 0);
                        starCount += stars;
                        totalStars += 3;
                    }

                    if (league.ID == "League_FTUE")
                    {
                        totalStars -= 3;
                    }
                }

                StarTallyText.text = starCount.ToString() + "/" + totalStars.ToString();
            }

            if (showStars)
            {
                WPPVEProgressionData data = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;
                int starCount = 0;
                QuestData quest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
                data.GetQuestStarCount(mode, quest, out starCount);

                // The first starCount images turn white and the rest black; with 2 stars and 3
                // images, that gives white, white, black.
                int i = 0;
                for (; i < starCount; i++)
                {
                    MapStars[i].color = Color.white;
                }
                for (; i < MapStars.Length; i++)
                {
                    MapStars[i].color = Color.black;
                }
            }

            ShowDifficultyTween.Play();
            IsShowingDifficulty = true;

            if (isShowGemInfoRoot)
            {
                GemInfoRoot.SetActive(true);
                difficultDisplayCanvas.interactable = true;
            }
        }
        else
        {
            if (IsShowingDifficulty)
            {
                HideDifficultyTween.Play();
                IsShowingDifficulty = false;
            }
        }
    }

    /// <summary>
    /// Returns whether a fight card is active, and caches it in currentFightCard. The missions and
    /// PVE circuit modes report no card and leave the panel as it is. When the cylinder has no
    /// card, the panel is reset without a tween to local position (0,70,0) and alpha 0. Many
    /// methods call this just to refresh the cache.
    /// </summary>
    public bool CheckCylinderFightCard()
    {
        currentFightCard = null;
        PVECircuitSelectController circSel = Singleton<UIManager>.Instance.TryGetScreen<PVECircuitSelectController>();
        if (circSel != null)
        {
            MenuType circuitType = circSel.GetCurrentBattleMode();
            if (circuitType == MenuType.PVECircuitSelect_Missions || circuitType == MenuType.PVECircuitSelect)
            {
                return false;
            }
        }

        currentFightCard = MapCylinderController.Instance.currentFightCard;
        if (currentFightCard == null)
        {
            IsShowingFightCard = false;
            FightCardDisplay.transform.localPosition = new Vector3(0, 70, 0);
            FightCardDisplay.GetComponent<CanvasGroup>().alpha = 0;
        }
        return currentFightCard != null;
    }

    /// <summary>
    /// The show path fills the texts and colours, restarts the timer, and tweens only if the panel
    /// is hidden; a show request with no card falls through to hiding. The hide path tweens out
    /// only while a card still exists and the panel is shown, and otherwise snaps the panel away.
    /// Both hide cases stop the timer.
    /// </summary>
    public void ShowFightCardInfo(bool show)
    {
        if (show && !Singleton<TopMenuController>.Instance.isHeadingHome)
        {
            if (currentFightCard != null)
            {
                TitleBar.text = LORNETIALocalization.Get(currentFightCard.League.Name).ToUpper();

                // Stopping the previous coroutine keeps a single timer writing FightCardTimer.
                if (TimeUpdateCoroutine != null)
                    StopCoroutine(TimeUpdateCoroutine);
                TimeUpdateCoroutine = StartCoroutine(DoTimeUpdate());

                string wonMatches = LORNETIALocalization.Get("!!FC_MATCHES_WON");
                FightCardMatchesWon.text = wonMatches + ": " + currentFightCard.GetNextUnlockedQuestIndex();

                FightCardBG.color = currentFightCard.Data.SecondaryColor_1;
                FightCardBGGradient.color = currentFightCard.Data.PrimaryColor_2;
                if (!IsShowingFightCard)
                {
                    IsShowingFightCard = true;
                    ShowFightCardInfoTween.Play();
                    ShowTitleTween.Play();
                }
            }
            else {
                ShowFightCardInfo(false);
            }
        }
        else
        {
            if (CheckCylinderFightCard())
            {
                if (IsShowingFightCard)
                {
                    IsShowingFightCard = false;
                    HideFightCardInfoTween.Play();
                    HideTitleTween.Play();
                }
            }
            else
            {
                IsShowingFightCard = false;
                FightCardDisplay.transform.localPosition = new Vector3(0, 70, 0);
                FightCardDisplay.GetComponent<CanvasGroup>().alpha = 0;
            }

            if (TimeUpdateCoroutine != null)
            {
                StopCoroutine(TimeUpdateCoroutine);
                TimeUpdateCoroutine = null;
            }
        }
    }

    /// <summary>
    /// Rereads currentFightCard each second and writes its remaining time. A remaining time of 0 is
    /// still displayed, and the loop ends after one more wait; a null card ends it at once.
    /// </summary>
    private IEnumerator DoTimeUpdate()
    {
        // One wait object is reused for every one-second step.
        WaitForSeconds wait = new WaitForSeconds(1);
        uint time;

        do
        {
            if (currentFightCard == null)
            {
                StopCoroutine(DoTimeUpdate());
                yield break;
            }
            else
            {
                time = currentFightCard.GetTimeRemaining();
                FightCardTimer.text = PlayerInfoScript.BuildSeasonDaysString((int)time);

                yield return wait;
            }
        }
        while (time > 0);
    }

    /// <summary>
    /// Gives "LevelNo - name", for example "3 - " followed by the localized name, or the name alone
    /// when LevelNo is empty; without a quest screen or selection it gives an empty string.
    /// </summary>
    private string GetLastSelectedQuest()
    {
        string title = string.Empty;

        PVEQuestInfoTileScript questScreen = Singleton<UIManager>.Instance.TryGetScreen<PVEQuestInfoTileScript>();
        if (questScreen != null)
        {
            QuestData quest = questScreen.GetLastSelectedQuest();
            if (quest != null)
            {
                title = !string.IsNullOrEmpty(quest.LevelNo) ? quest.LevelNo + " - " + LORNETIALocalization.Get(quest.LevelName) : LORNETIALocalization.Get(quest.LevelName);
            }
        }
        
        return title;
    }
    
    /// <summary>
    /// With the tour select screen open, gives "book - league" for its focus tour, or an empty
    /// string if there is no focus or no data; otherwise it falls back to the circuit select's book
    /// name.
    /// </summary>
    private string GetLastSelectedTour()
    {
        string title = string.Empty;

        TourSelectController questScreen = Singleton<UIManager>.Instance.TryGetScreen<TourSelectController>();
        if (questScreen != null)
        {

            if (!string.IsNullOrEmpty(questScreen.FocusTour))
            {
                LeagueData book = LeagueDataManager.Instance.GetData(questScreen.FocusTour, true);

                if (book != null)
                    title = LORNETIALocalization.Get(book.BookName) + " - " + LORNETIALocalization.Get(book.Name);
            }
        }else{
            title = GetLastSelectedBook();
        }

        return title;
    }

    private string GetLastSelectedBook()
    {
        string title = string.Empty;

        PVECircuitSelectController circuitScreen = Singleton<UIManager>.Instance.TryGetScreen<PVECircuitSelectController>();
        if (circuitScreen != null)
        {
            LeagueData league = circuitScreen.FocusLeague;
            
            if (league != null)
            {
                title = league.BookName;
            }
        }

        return title;
    }

    /// <summary>
    /// Maps the three known battle modes to keys; any other mode gives an empty title, and
    /// ShowTitleBar then skips the update.
    /// </summary>
    private string GetLastSelectedBattleMode()
    {
        string title = string.Empty;

        PVECircuitSelectController circuitScreen = Singleton<UIManager>.Instance.TryGetScreen<PVECircuitSelectController>();
        if (circuitScreen != null)
        {
            MenuType circuitType = circuitScreen.GetCurrentBattleMode();
            if (circuitType == MenuType.PVECircuitSelect_Missions)
            {
                title = "!!MODE_LIMITED_TIME";
            }
            if (circuitType == MenuType.PVECircuitSelect)
            {
                title = "!!MODE_PVE";
            }
            if (circuitType == MenuType.PVPHub)
            {
                title = "!!MODE_PVP_R7";
            }
            
        }
        return title;
    }

    private string GetRosterInventoryPanel()
    {
        string title = string.Empty;

        RosterInventoryController rosterscreen = Singleton<UIManager>.Instance.TryGetScreen<RosterInventoryController>();
        if (rosterscreen != null)
        {
            RosterInventoryController.MenuMode mode = rosterscreen.GetCurrentInventoryMode();
            if (mode == RosterInventoryController.MenuMode.WrestlerSelect)
            {
                title = "!!PVP_SELECT_SUPERSTAR";
            }
        }
        return title;
    }

    /// <summary>
    /// Revenge takes precedence over defensive, and neither gives the opponent-select key.
    /// </summary>
    private string GetLastSelectedPVPPrematch()
    {
        string title = string.Empty;

        PVPOffensiveSSController pvpPrematch = Singleton<UIManager>.Instance.TryGetScreen<PVPOffensiveSSController>();
        if(pvpPrematch != null)
        {
            if (pvpPrematch.IsRevenge)
            {
                title = "!!BUTTON_GET_REVENGE";
            }
            else if(pvpPrematch.IsDefensive)
            {
                title = "!!PVP_DEFENSESET_SCREENNAME";
            }
            else
            {
                title = "!!OPPONENT_SELECT_TITLE";
            }
        }
        return title;
    }

    /// <summary>
    /// The key depends on whether the player's alliance has a real name.
    /// </summary>
    private string GetAlliancePanelState()
    {
        AllianceData allData = Singleton<AllianceManager>.Instance.PlayerAlliance;
        string title = string.Empty;

        if (!Singleton<AllianceManager>.Instance.PlayerAlliance.hasRealAllianceName())
        {
            title = "!!ALLIANCE_JOINTHISFACTION";
            
        }
        else
        {
            title = "!!ALLIANCE_YOURFACTION";
        }

        return title;
    }

    private string GetInventoryPanelState()
    {
        string title = string.Empty;

        InventoryController invControl = Singleton<UIManager>.Instance.TryGetScreen<InventoryController>();
        if (invControl != null)
        {
            title = invControl.InventoryTitle;
        }

        return title;
    }

    

    private string GetLastSelectedGacha()
    {
        string title = string.Empty;

        GachaDetailController_r7 gachaDetailsScreen = Singleton<UIManager>.Instance.TryGetScreen<GachaDetailController_r7>();
        if (gachaDetailsScreen != null)
        {
            GachaEventStatus gachaEvent = gachaDetailsScreen.GetSelectedGacha();
            if (gachaEvent != null)
            {
                title = gachaEvent.Event.Name;
            }

        }
        return title;
    }
    
    /// <summary>
    /// Falls back to the no-tournament title when there is no active tournament or its localized
    /// name is empty.
    /// </summary>
    private string GetPVPSeasonTitle()
    {
        string title = string.Empty;
        string name = string.Empty;

        if (PVPHubController.Instance.ActiveTournament != null)
        {
            name = LORNETIALocalization.Get(PVPHubController.Instance.ActiveTournament.SeasonName);
        }

        if (name != string.Empty && name != null)
        {
            title = name;
        }
        else
        {
            title = LORNETIALocalization.Get("!!NO_ACTIVE_TOURN_TITLE");
        }

        return title;

    }

    /// <summary>
    /// Edit or create, depending on whether the player's alliance already has a real name.
    /// </summary>
    private string GetFactionEditTitle()
    {
        string title = string.Empty;

        if (AllianceManager.Instance.PlayerAlliance.hasRealAllianceName())
        {
            title = LORNETIALocalization.Get("!!NAV_TITLE_ALLIANCE_EDIT");
        }
        else
        {
            title = LORNETIALocalization.Get("!!NAV_TITLE_ALLIANCE_CREATE");
        }
        
        return title;
    }
    
    /// <summary>
    /// Empty unless the event details screen is open.
    /// </summary>
    private string GetRBEEventTitle()
    {
        string title = string.Empty;

        RBEEventDetailsController details = Singleton<UIManager>.Instance.TryGetScreen<RBEEventDetailsController>();
        if (details != null)
        {
            title = details.SelectedEvent.EventName;
        }

        return title;
    }
}
