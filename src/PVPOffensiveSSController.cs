/*
 * Runs the PVP pre-match screen in one of two modes: choosing an attacking pair to face a matched
 * opponent, or editing the saved defensive pair. PushRoutine reads the screen info for a locked
 * opponent, a defensive flag and a revenge entry. DoPopulate then switches header and button
 * objects and fills the player's slots through Populate, which reads its lists from
 * GetWrestlers(slotMode). In offensive mode a server request fills opponent tiles placed side by
 * side, and coroutines scroll them as a wrapping carousel. UpdateCurrentOpponentTile turns the
 * grid position into the current opponent index. Defensive edits stay in a working copy until
 * OnClickSetDefense writes them to save data, and a match starts only after tournament, injury and
 * warning checks, PVPPrep state setup and a server call.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine.UI;

public class PVPOffensiveSSController : UIScreen {
    /// <summary>
    /// Keys read from the ScreenInfo in PushRoutine. When an opponent is supplied, the isDefensive
    /// value is ignored and the screen opens in offensive mode against that opponent.
    /// </summary>
    public const string infoIsDefensive = "isDefensive";
    public const string infoOpponent = "opponent";
    public const string infoRevenge = "revenge";

    [Header("Offensive SS Controller")]
    public UITweenController TapToChangeTween;
    public UITweenController ShowBoostsTween;
    public UITweenController HideBoostsTween;
    /// <summary>
    /// One-based slot number set by OnBookButtonPressed. SetSelectedDefensiveSS, GetCurrentSSID and
    /// GetCurrentExcludedSS read it later, once the roster screen has returned, and subtract 1
    /// where they need a list index.
    /// </summary>
    public int SelectedSlot;
    public Text TotalTalentValue;
    public Text Username;
    /// <summary>
    /// Speed of the ScrollRect below which DoScrollGridCenter stops waiting and starts snapping to
    /// the nearest tile.
    /// </summary>
    public float ScrollGridVelocityThreshold = 10f;
    /// <summary>
    /// Local units per second used while snapping. A snap lasts distance / speed, so a tile 289
    /// units off centre takes 289 / 300, about 0.96 s.
    /// </summary>
    public float ScrollSnapSpeed = 300f;
    /// <summary>
    /// Speed used by the intro auto-scroll and by arrow scrolling. One 578-unit cell at 1000 takes
    /// 0.578 s.
    /// </summary>
    public float ScrollAutoSpeed = 1000f;
    /// <summary>
    /// DoScrollAuto waits this long after the intro tween ends, then pauses for
    /// ScrollAutoPauseDelay on each opponent it passes.
    /// </summary>
    public float ScrollAutoStartDelay = 0.5f;
    public float ScrollAutoPauseDelay = 1.5f;
    public GameObject PlayerSSGroup;
    public PVEPrepScreenWrestlerSlot WrestlerSlot1;
    public PVEPrepScreenWrestlerSlot WrestlerSlot2;
    public Image LinkArt;
    public GameObject VSGraphic;
    public GameObject BoostVFX;
    public Text Val_BoostCounter;
    
    [Header("Opponent Matchmaking Group")]
    public GameObject RevengeHeaderObject;
    public GameObject NewMatchesButton;
    public GameObject OpponentMatchPrefab;
    public ScrollRect OpponentMatchScroller;
    public GameObject OpponentMatchParent;
    public AnimationCurve ScrollSnapCurve;
    public RectTransform DotRoot;
    public GameObject DotGameObject;
    public Text PlayerEloLabel;
    public Text NewMatchesCostLabel;
    public Text OpponentNumLabel;
    public Button matchButton;

    [Header("Set Defense Group")]
    public GameObject PreMatchHeaderObject;
    public GameObject SetDefenseHeaderObject;
    public GameObject PreMatchMatchmakeObject;
    public GameObject PreMatchBattleButtonObject;
    public GameObject SetDefenseSetButtonObject;
    public GameObject SetDefenseUnsetButtonObject;
    public UITweenController ShowSetTeamTimerTween;
    public UITweenController HideSetTeamTimerTween;
    public GameObject RPSAdvantagePrefab;
    public GameObject RPSAdvantagePrefab_lowres;
    public GameObject[] MultipleOppDisplays;

    /// <summary>
    /// Gates the per-frame slot refresh in Update. PushRoutine sets it and PopRoutine clears it.
    /// </summary>
    private bool IsActive;
    /// <summary>
    /// Match tiles indexed by opponent order. The array only grows, so it can be longer than
    /// mOpponentCount; tiles past the count are deactivated rather than destroyed.
    /// </summary>
    private PVPOpponentMatchTileScript[] mOpponents;
    /// <summary>
    /// The same tiles ordered by their on-screen x from left to right. UpdateCurrentOpponentTile
    /// moves a tile from one end to the other, so the list order keeps matching positions as the
    /// carousel wraps.
    /// </summary>
    private LinkedList<PVPOpponentMatchTileScript> mOpponentsCarousel;
    private int mOpponentCount;
    /// <summary>
    /// Wrapped opponent index, always in 0..mOpponentCount-1 once opponents exist. It picks the
    /// tile used for selection, link data, dots and the label.
    /// </summary>
    private int mCurOpponentIndex;
    /// <summary>
    /// Unwrapped slot index taken from the grid position. It can be negative or at least
    /// mOpponentCount, and DoScrollGridCenter snaps to it.
    /// </summary>
    private int mCurOpponentIndexCarousel;
    private List<Button> mDotList;
    private Coroutine mScrollRout;
    private Coroutine mScrollCarouselRout;
    /// <summary>
    /// True from PopulateMatches until OnReceivedOpponents runs. OpponentsReceiveSequence polls it.
    /// </summary>
    private bool mIsRequestMatches;
    /// <summary>
    /// Set when the intro tween finishes. DoScrollAuto will not start moving tiles before then.
    /// </summary>
    private bool mIsIntroFinish;
    /// <summary>
    /// True while DoScrollAuto runs. During that time centre-snapping and the superstar info popups
    /// ignore input.
    /// </summary>
    private bool mIsAutoEnabled;
    private bool mIsDefensive;
    private Vector2 mScrollCellSize;
    /// <summary>
    /// Working copy of the defensive pair, null until the defensive view is populated or a
    /// defensive pick is made. GetCurrentExcludedSS, SwapSSOrder, GetCurrentSSID and OnClickManage
    /// choose between this list and the saved offensive list by whether it is null, not by
    /// mIsDefensive.
    /// </summary>
    private List<WrestlerItem> mDefensiveWrestlers;
    public GameObject PopupParent3;
    public GameObject PopupParent4;
    private PVEPrepScreenWrestlerSlot[] mSlotScripts;
    private WPOpponentData opp;
    private WPBattleLogEntry revengeEntry;
    /// <summary>
    /// Holds the OpponentsReceiveSequence coroutine while a request is outstanding, so GetOpponents
    /// cannot start a second request.
    /// </summary>
    private Coroutine mOpponentRequest;
    private BoostController mBoostController;

    ///////////////////////////////////
    // PUBLIC

    public bool IsDefensive { get { return mIsDefensive; } }
    /// <summary>
    /// True when the screen was opened with a battle log entry under infoRevenge.
    /// </summary>
    public bool IsRevenge { get { return revengeEntry != null; } }

    public List<WrestlerItem> GetWrestlers() {
        // Returns the list itself, not a copy. In defensive mode it can be null until the working
        // copy has been built.
        return mIsDefensive ? mDefensiveWrestlers : Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.OffensiveSS;
    }

    /// <summary>
    /// Copies the current tile's opponentItems into a new array, so callers can change the array
    /// without touching the tile. Returns null before any tiles exist.
    /// </summary>
    public WrestlerItem[] GetPVPOpponentWrestlers(){
        List<WrestlerItem> retVal = new List<WrestlerItem>();
        if(mOpponents == null){
            return null;
        }
            
        for(int i = 0; i < mOpponents[mCurOpponentIndex].opponentItems.Count; i++){
            retVal.Add(mOpponents[mCurOpponentIndex].opponentItems[i]);
        }

        WrestlerItem[] final = new WrestlerItem[retVal.Count];
        for (int i = 0; i < retVal.Count; i++) { 
            final[i] = retVal[i];
        }

        return final;
    }

    /// <summary>
    /// Null when there are no tiles or the last request produced none. Otherwise it is the data of
    /// the tile at mCurOpponentIndex.
    /// </summary>
    public WPOpponentData selectedOpponent { get { return (mOpponents == null || mOpponentCount <= 0) ? null : mOpponents[mCurOpponentIndex].data; } }
    
    public PVEPrepScreenWrestlerSlot[] slotScripts {
        get {
            // Lazy cache of every slot under PlayerSSGroup, inactive ones included. An empty
            // result is queried again on the next access.
            if(mSlotScripts == null || mSlotScripts.Length == 0) {
                mSlotScripts = PlayerSSGroup.GetComponentsInChildren<PVEPrepScreenWrestlerSlot>(true);
            }

            return mSlotScripts;
        }
    }
    //////////////////////////////////////////

    
    ///////////////////////////////////
    // PRIVATE

    ///////////////////////////

    void Awake() {
        // Swaps the serialized RPS prefab references for whatever FixPrefab returns. The 'as' cast
        // makes a non-GameObject result null.
        RPSAdvantagePrefab = LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(RPSAdvantagePrefab, false) as GameObject;
        RPSAdvantagePrefab_lowres = LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(RPSAdvantagePrefab_lowres, false) as GameObject;
    }

    ///////////////////////////
    
    // Use this for initialization
    public override void Setup() {
        // The x size is the horizontal spacing of opponent tiles. Tile placement, grid positions
        // and the index rounding in UpdateCurrentOpponentTile all depend on it.
        mScrollCellSize = new Vector2(578f, 246f);
        if(DotGameObject) { DotGameObject.SetActive(false); }

        // Lets DoScrollAuto know when the intro animation has ended.
        if(IntroTween) { IntroTween.OnFinished.Add(new EventDelegate(_IntroFinish)); }
    }

    ///////////////////////////

    void _IntroFinish() {
        mIsIntroFinish = true;
    }

    
    ///////////////////////////
    
    public override IEnumerator PushRoutine(ScreenInfo info) {
        UpdateMultipleOpponentDisplays();

        if(info != null) {
            // When the screen is reached by a deep link to the VS screen, the dark panel is hidden
            // without releasing the input lock.
            MenuType deepLinkJump = info.TryGet<MenuType>("DeepLinkJump");
            if(deepLinkJump == MenuType.PVPVSScreen) {
                Singleton<ICWaitIndicator>.Instance.HideDarkPanelWithoutInputlock(false);
            }
            // A supplied opponent locks the match to that opponent and forces offensive mode.
            opp = info.TryGet<WPOpponentData>(infoOpponent);
            if(opp == null) {
                mIsDefensive = info.TryGet<bool>(infoIsDefensive);
            }
            else {
                mIsDefensive = false;
            }

            // With null info, opp, mIsDefensive and revengeEntry keep whatever values they had
            // from an earlier push.
            revengeEntry = info.TryGet<WPBattleLogEntry>(infoRevenge);
        }

        IsActive = true;



        // These flags are set before populating, so code that reads StateData during population
        // sees a PVP, non-fight-card context.
        Singleton<PlayerInfoScript>.Instance.StateData.IsFightCard = false;
        Singleton<PlayerInfoScript>.Instance.StateData.IsPVP = true;
        
        // populate SS's
        DoPopulate(true);

        yield return base.PushRoutine(info);
    }

    /////////////////////////////////////////
    
    public void DoPopulate(bool fetchOpponents){
        // fetchOpponents is true only from PushRoutine. OnFocus passes false, so coming back from
        // the roster screen refreshes the slots without asking the server for new matches.
        if(mIsDefensive){
            if(PreMatchHeaderObject){ PreMatchHeaderObject.SetActive(false); }
            if(SetDefenseHeaderObject){ SetDefenseHeaderObject.SetActive(true); }
            if(PreMatchMatchmakeObject){ PreMatchMatchmakeObject.SetActive(false); }
            if(PreMatchBattleButtonObject){ PreMatchBattleButtonObject.SetActive(false); }
            if(SetDefenseSetButtonObject){ SetDefenseSetButtonObject.SetActive(true); }
            if(VSGraphic){ VSGraphic.SetActive(false); }

            // Defensive mode hides the matchmaking, battle and VS objects and shows the
            // set-defense button and header.
            Populate(WrestlerSlotMode.DefensiveSS);
        } else{
            if(PreMatchHeaderObject){ PreMatchHeaderObject.SetActive(true); }
            if(SetDefenseHeaderObject){ SetDefenseHeaderObject.SetActive(false); }
            if(PreMatchMatchmakeObject){ PreMatchMatchmakeObject.SetActive(true); }
            if(PreMatchBattleButtonObject){ PreMatchBattleButtonObject.SetActive(true); }
            if(SetDefenseSetButtonObject){ SetDefenseSetButtonObject.SetActive(false); }
            if(VSGraphic){ VSGraphic.SetActive(true); }
            if(Username) { Username.text = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.Name; }
            if(TapToChangeTween != null) { TapToChangeTween.Play(); }

            Populate(WrestlerSlotMode.OffensiveSS);
            // A locked opponent takes the place of the matchmaking request, so no carousel is
            // built.
            if(opp != null) {
                PopulateLockedOpponent(opp);
            }
            else if(fetchOpponents) {
                GetOpponents();
            }
        }

        // Must run after Populate: in defensive mode Populate builds mDefensiveWrestlers, which
        // the talent sum reads.
        UpdateTotalTalent();
    }

    ////////////////////////////
    public void GetOpponents() {
        if(mOpponentRequest == null) {
            // Passing showBusy blocks input until the server reply arrives. The flag that
            // OpponentsReceiveSequence watches is set inside PopulateMatches.
            PopulateMatches(false, true);
            mOpponentRequest = StartCoroutine(OpponentsReceiveSequence());
        }
    }
    
    ////////////////////////////

    IEnumerator OpponentsReceiveSequence() {
        // Polls once per frame until OnReceivedOpponents clears the flag. It then frees the guard
        // so a later GetOpponents can request again.
        while(mIsRequestMatches) {
            yield return null;
        }

        mOpponentRequest = null;
    }

    ////////////////////////////

    public override void OnFocus() {
        // Runs when the screen regains focus, for example after a roster pick, so links, slots and
        // the boost badge reflect changes made elsewhere.
        base.OnFocus();
        UpdateLinkData();
        DoPopulate(false);
        UpdateBoostCount();
    }

    public void PopulateMatches(bool forceRefresh, bool showBusy) {
        // The flag is raised before the request executes, so a callback that arrives at once still
        // clears it afterwards.
        mIsRequestMatches = true;

        // block with response at the node level, since we want to handle the response here
        TFServerOp op = Multiplayer.Multiplayer.RequestOpponents(Singleton<SessionManager>.Instance.theSession, forceRefresh, OnReceivedOpponents);
        if(showBusy) {
            // Blocks the UI until a REQUEST_OPPONENTS message arrives for this operation.
            Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.REQUEST_OPPONENTS, null, op);
        }
        
        op.Execute();
    }

    public void PopulateLockedOpponent(WPOpponentData opp) {
        // Builds one tile at the origin for the given opponent and makes it current. Dots, the
        // scroll coroutine, the carousel tracker and ScrollRect input are all stopped, so the tile
        // cannot be dragged.
        mOpponents = new PVPOpponentMatchTileScript[1];
        mOpponentCount = 1;

        if(OpponentMatchPrefab == null) {
            OpponentMatchPrefab = UIPrefabs.GetPrefab("frontEnd_pvp_offensive_match_tile");
        }
        GameObject matchGo = OpponentMatchParent.InstantiateAsChild(OpponentMatchPrefab);
        matchGo.SetActive(true);
        mOpponents[0] = matchGo.GetComponent<PVPOpponentMatchTileScript>();
        mOpponents[0].Populate(opp);
        mOpponents[0].transform.localPosition = Vector3.zero;
        mOpponents[0].gameObject.SetActive(true);
        mOpponents[0].onClickTalent = OnClickOpponentTalentButton;

        mCurOpponentIndexCarousel = 0;
        mCurOpponentIndex = 0;

        // Destroys the dot buttons outright instead of hiding them, since a single opponent needs
        // no pager. GenerateDots recreates them if matchmaking runs later.
        if(mDotList != null) {
            for(int i = 0; i < mDotList.Count; i++) {
                if(mDotList[i]) { GameObject.Destroy(mDotList[i].gameObject); }
            }
            mDotList = null;
        }

        if(mScrollRout != null) {
            StopCoroutine(mScrollRout);
            mScrollRout = null;
        }

        ScrollGridSetCarouselActive(false);
        if(OpponentMatchScroller) {
            OpponentMatchScroller.enabled = false;
            OpponentMatchScroller.velocity = Vector2.zero;
        }

        // Disables the match button when any player slot is empty. Populate has already set the
        // button state, so this only reapplies the disabled case.
        bool didFindEmptySlot = false;
        foreach(PVEPrepScreenWrestlerSlot slot in slotScripts) {
            if(slot.Wrestler == null) { didFindEmptySlot = true; }
        }
        if(matchButton && didFindEmptySlot) { matchButton.interactable = false; }

        UpdateLinkData();
        UpdateMultipleOpponentDisplays();
    }

    private void OnReceivedOpponents(bool success, Dictionary<string, object> dict) {
        // Cleared before anything else, even on failure, so OpponentsReceiveSequence always ends.
        mIsRequestMatches = false;

        // Reset first so that on failure selectedOpponent is null and the scroll and tile methods
        // do nothing.
        mOpponentCount = 0;

        List<WPOpponentData> opponents = Singleton<PVPHubController>.Instance.RequestedOpponents;

        string x = string.Empty;
        int aw = 0;
        foreach(WPOpponentData inst in opponents ?? new List<WPOpponentData>()) {
            aw++;
            x = x + aw + ":" + inst.playerName + "\n";
        }

        if(!success || opponents == null) { return; }
        // Everything from here on runs only when the request succeeded and the hub holds a list.
        mOpponentCount = opponents.Count;

        // update list
        if(mOpponents == null) {
            mOpponents = new PVPOpponentMatchTileScript[mOpponentCount];
        }
        else if(mOpponents.Length < mOpponentCount) {
            System.Array.Resize<PVPOpponentMatchTileScript>(ref mOpponents, mOpponentCount);
        }

        for(int i = 0; i < mOpponentCount; i++) {
            // An existing tile is repopulated in place. Only missing entries instantiate a new
            // tile from the prefab, which is loaded on first need.
            if(mOpponents[i]) {
                mOpponents[i].Populate(opponents[i]);
            }
            // create new
            else {
                if(OpponentMatchPrefab == null) {
                    OpponentMatchPrefab = UIPrefabs.GetPrefab("frontEnd_pvp_offensive_match_tile");
                }
                GameObject matchGo = OpponentMatchParent.InstantiateAsChild(OpponentMatchPrefab);
                matchGo.SetActive(true);
                mOpponents[i] = matchGo.GetComponent<PVPOpponentMatchTileScript>();
                mOpponents[i].Populate(opponents[i], true);
                mOpponents[i].onClickTalent = OnClickOpponentTalentButton;
            }
            // Lays tiles out one cell apart, so opponent 2 sits at x = 2 * 578 = 1156. This also
            // undoes any wrapping moves from an earlier carousel.
            mOpponents[i].transform.localPosition = new Vector3(i * mScrollCellSize.x, 0f, 0f); // define position
        }

        // disable rest
        for(int i = mOpponentCount; i < mOpponents.Length; i++) {
            if(mOpponents[i]) { mOpponents[i].gameObject.SetActive(false); }
        }

        // The carousel is rebuilt from every entry of mOpponents in array order, matching the
        // positions just assigned. The unwrapped index restarts at the current wrapped index.
        mOpponentsCarousel = new LinkedList<PVPOpponentMatchTileScript>(mOpponents);
        mCurOpponentIndexCarousel = mCurOpponentIndex;

        GenerateDots();
        // Starts the intro auto-scroll, which also disables the match button until it finishes.
        ScrollAuto();
        UpdateLinkData();
        UpdateMultipleOpponentDisplays();
    }

    public void ForceRefreshOpponents() {
        PopulateMatches(true, true);
    }

    /// <summary>
    /// Destroys every tile and drops the array, so the next OnReceivedOpponents instantiates fresh
    /// ones. Every entry must be non-null when it runs.
    /// </summary>
    void ResetOpponentTiles() {
        for (int i = 0; i < mOpponents.Length; i++) {
            GameObject parentObject = mOpponents[i].gameObject;
            GameObject.Destroy(mOpponents[i].gameObject);
            mOpponents[i] = null;
        }
        mOpponents = null;
    }

    /// <summary>
    /// Resolves a saved wrestler to the roster object with the same Form.ID and returns the first
    /// match. With no match it returns the argument unchanged, so a non-null input never yields
    /// null.
    /// </summary>
    private WrestlerItem GetActualWrestler(WrestlerItem wrestler) {
        // figure out which wrestler is this
        List<WrestlerItem> wrestlerItems = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers;
        for (int i = 0; i < wrestlerItems.Count; i++) {
            if (wrestlerItems[i].Form.ID == wrestler.Form.ID) {
                return wrestlerItems[i];
            }
        }
        return wrestler;
    }

    /// <summary>
    /// Builds a new list in which null entries are dropped, so indices can shift: [null, B] becomes
    /// [B]. An entry that is a duplicate, injured (unless ignoreInjured), in a fight card or in a
    /// faction feud is replaced by the first roster wrestler that is neither injured nor in a fight
    /// card and not already in the result. If no candidate passes, that slot is dropped. For
    /// example, [A, A] with healthy A becomes [A, C], where C is the first eligible roster wrestler
    /// other than A.
    /// </summary>
    private List<WrestlerItem> ReplaceInvalidWrestlers(List<WrestlerItem> wrestlins, bool ignoreInjured) {
        List<WrestlerItem> ret = new List<WrestlerItem>();
        for (int i = 0; i < wrestlins.Count; i++) {
            if (wrestlins[i] == null) {
                continue;
            }
            WrestlerItem wrestlerItem = GetActualWrestler(wrestlins[i]);

            // if no valid ss
            if (wrestlerItem == null) {
                continue;
            }
            
            // if injured SS, replace it
            bool isInjured = !ignoreInjured && wrestlerItem.IsInjured();
            
            // duplicate ss, replace it
            bool isDuplicate = false;
            // ignore first slot, will always be unique
            if (i > 0) {
                for (int j = 0; j < ret.Count; j++) {
                    if (ret[j].Form.ID == wrestlerItem.Form.ID) {
                        isDuplicate = true;
                        break;
                    }
                }
            }

            if (isDuplicate || isInjured || wrestlerItem.InFightCard || wrestlerItem.InFactionFeud) {
                List<WrestlerItem> candidates = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers;
                for (int j = 0; j < candidates.Count; j++) {
                    // Candidates are filtered on injury and fight card membership only.
                    bool candidateIsInjured = !ignoreInjured && candidates[j].IsInjured();
                    
                    if (!candidateIsInjured && !candidates[j].InFightCard) {
                        // check if duplicate
                        isDuplicate = false;
                        for (int k = 0; k < ret.Count; k++) {
                            if (ret[k].Form.ID == candidates[j].Form.ID) {
                                isDuplicate = true;
                                break;
                            }
                        }

                        if (!isDuplicate) {
                            ret.Add(candidates[j]);
                            break;
                        }
                    }
                }
            }
            else {
                ret.Add(wrestlerItem);
            }
        }
        return ret;

    }
    private List<WrestlerItem> GetWrestlers(WrestlerSlotMode slotMode) {
        // Refreshes multiplayer data before either list is read.
        Singleton<PlayerInfoScript>.Instance.UpdateMultiplayerData();
        switch(slotMode) {
            case WrestlerSlotMode.OffensiveSS: 
            {
                // Returns a validated new list, not the saved list. Populate then writes the shown
                // wrestlers back into the saved offensive slots.
                return ReplaceInvalidWrestlers(Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.OffensiveSS, true);
            }
            
            case WrestlerSlotMode.DefensiveSS: 
            {
                // A working copy that holds a null entry is returned unchanged, so an emptied slot
                // stays empty while the player is editing.
                if(mDefensiveWrestlers != null){
                    foreach(WrestlerItem item in mDefensiveWrestlers){
                        if(item == null){
                            return mDefensiveWrestlers;
                        }
                    }
                }

                // The working copy is rebuilt when it does not exist yet or names a wrestler whose
                // Form.ID is no longer in the roster. Under the V2 hub the saved defense is copied
                // unvalidated; otherwise it is validated with injuries counted.
                if(mDefensiveWrestlers == null || mDefensiveWrestlers.Exists(d =>
                    !Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers.Exists(w => w.Form.ID == d.Form.ID)
                )) {
                    if (Singleton<UIManager>.Instance.PVP_Hub_V2_Active) {
                        mDefensiveWrestlers = new List<WrestlerItem>(Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.DefensiveSS);
                    }
                    else {
                        mDefensiveWrestlers = ReplaceInvalidWrestlers(Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.DefensiveSS, false);
                    }
                    
                }
                return mDefensiveWrestlers;
            }            
        };

        // Slot modes other than offensive and defensive get an empty list.
        return new List<WrestlerItem>();
    }

    public void Populate(WrestlerSlotMode slotMode, bool playShowTween = true) {
        List<WrestlerItem> wrestlers = GetWrestlers(slotMode);

        // Slots past the end of the list are shown empty.
        for(int i = 0; i < slotScripts.Length; i++) {
            if(i < wrestlers.Count) {
                WrestlerItem wrestler = wrestlers[i];

                // remove if wrestler is in storyline
                switch(slotMode) {
                    case WrestlerSlotMode.OffensiveSS:
                    {
                        // A wrestler busy in a faction feud is shown as an empty slot. Any other
                        // wrestler is written into saved offensive slot i, so save data follows
                        // the validated list.
                        if(wrestler.InFactionFeud) {
                            wrestler = null;
                        } else {
                            Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.SetOffensiveSS(wrestler, i, false);
                        }
                        break;
                    }
                }
                slotScripts[i].SlotMode = slotMode;
                slotScripts[i].Populate(wrestler, false);
            }
            else {
                slotScripts[i].SlotMode = slotMode;
                slotScripts[i].Populate(null, false);
            }
        }

        // The match button is interactable only when every player slot holds a wrestler.
        bool didFindEmptySlot = false;
        foreach(PVEPrepScreenWrestlerSlot slot in slotScripts) {
            if(slot.Wrestler == null) { didFindEmptySlot = true; }
        }
        if(matchButton) {
            if(didFindEmptySlot) { matchButton.interactable = false; }
            else { matchButton.interactable = true; }
        }

        UpdateLinkData();
        UpdateTotalTalent();

        // Shows 0 when no tournament player data has been received.
        if(PlayerEloLabel) { PlayerEloLabel.text = ICMultiplayer.lastTournamentPlayerData == null ? "0" : ICMultiplayer.lastTournamentPlayerData.rankpoint.ToString(); }
        if(NewMatchesCostLabel) { NewMatchesCostLabel.text = MiscParams.PVPCostToFindNewMatch.ToString(); }
    }

    private void UpdateLinkData() {
        // Collects the player's list for the current mode and up to two wrestlers from the current
        // tile's opponent slots. A missing opponent is passed as null, so link bonuses can be
        // computed before any match arrives.
        List<WrestlerItem> wrestlers = GetWrestlers(mIsDefensive ? WrestlerSlotMode.DefensiveSS : WrestlerSlotMode.OffensiveSS);

        WrestlerItem[] oppWrestlers = new WrestlerItem[2]{ null, null };
        if(mOpponents != null && mCurOpponentIndex < mOpponents.Length) {
            if(mOpponents[mCurOpponentIndex].OpponentSlot1.Wrestler != null) { oppWrestlers[0] = mOpponents[mCurOpponentIndex].OpponentSlot1.Wrestler; }
            if(mOpponents[mCurOpponentIndex].OpponentSlot2.Wrestler != null) { oppWrestlers[1] = mOpponents[mCurOpponentIndex].OpponentSlot2.Wrestler; }
        }
        Singleton<LinkBonusController>.Instance.UpdateLinkBonuses(wrestlers.ToArray(), oppWrestlers);

        // With the dev trainer flag on, preview boosts and link and trainer icons are also
        // refreshed for both sides.
        if(Singleton<UIManager>.Instance.DevTrainer_Active)
        {
            Singleton<BoostController>.Instance.UpdatePreviewBoosts(wrestlers.ToArray(), oppWrestlers);
            PVEPrepScreenController.UpdateLinkAndTrainerIcons(slotScripts, false, wrestlers.ToArray());
            if(mOpponents != null && mCurOpponentIndex < mOpponents.Length) {
                PVEPrepScreenController.UpdateLinkAndTrainerIcons(mOpponents[mCurOpponentIndex].slotScripts, true, oppWrestlers);
            }
        }

        UpdateLinks();
    }

    /// <summary>
    /// Sums Talent over the first slotScripts.Length entries of the mode's list, skipping nulls.
    /// Two slots with 120 and 95 show "215". In defensive mode the working copy must already exist.
    /// </summary>
    private void UpdateTotalTalent() {
        List<WrestlerItem> wrestlers = mIsDefensive ? mDefensiveWrestlers : Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.OffensiveSS;

        int totalTalentValue = 0;
        for(int i = 0; i < slotScripts.Length; i++) {
            if(i < wrestlers.Count) {
                WrestlerItem item =  wrestlers[i];
                if(item != null){
                    totalTalentValue += item.Talent;
                }
            }
        }

        TotalTalentValue.text = totalTalentValue.ToString();
    }

    /// <summary>
    /// Maps a match type to the number of wrestlers it needs; types not listed need 1.
    /// </summary>
    private int GetRequiredWrestlerCount(SpecialMatchType matchType) {
        switch(matchType) {
            case SpecialMatchType.Single: return 1;
            case SpecialMatchType.TagTeam: return 2;
            case SpecialMatchType.SixMenTagMatch: return 3;
            default: return 1;
        }
    }

    public void OnBookButtonPressed(int slot) {
        // The defensive flag decides both the mode string and the list choice, so the offensive
        // view never reads the defensive working copy.
        List<WrestlerItem> wrestlers = GetWrestlers();
        // Stored for the roster screen's return path, which routes the chosen wrestler back
        // through SetSelectedDefensiveSS.
        SelectedSlot = slot;
        // The wrestler in the other slot is passed as ExcludeSS, so the roster screen can keep the
        // partner out of the choice.
        WrestlerItem wrestlerExclude = GetWrestlerGroupToExclude(wrestlers, slot);

        var screenInfo = new UIScreen.ScreenInfo();
        screenInfo.Add("Mode", (!mIsDefensive ? RosterInventoryController.MenuMode.PVP_Offensive : RosterInventoryController.MenuMode.PVP_Defensive).ToString());
        screenInfo.Add("ExcludeSS", wrestlerExclude);
        // Turns the one-based slot into a list index, so slot 1 reads index 0. "Current" is sent
        // only when that slot holds a wrestler.
        int tmpSlot = slot - 1;
        if(wrestlers.Count > tmpSlot && wrestlers[tmpSlot] != null) { screenInfo.Add("Current", wrestlers[tmpSlot].Form.ID); }
        Singleton<UIManager>.Instance.QueuePush("frontEnd_roster_default", screenInfo);
    }

    /// <summary>
    /// Returns the partner of SelectedSlot, using the defensive working copy when it exists and
    /// otherwise the saved offensive list.
    /// </summary>
    public WrestlerItem GetCurrentExcludedSS() {
        List<WrestlerItem> wrestlers = mDefensiveWrestlers == null ? Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.OffensiveSS : mDefensiveWrestlers;
        WrestlerItem wrestlerExclude = GetWrestlerGroupToExclude(wrestlers, SelectedSlot);
        return wrestlerExclude;
    }

    public string[] GetCurrentRequirement() {
        return null;
    }

    /// <summary>
    /// Swaps the first two entries of the defensive working copy when it exists, otherwise of the
    /// saved offensive list. The saved list is changed in place with no save call. Fewer than two
    /// entries returns false and changes nothing.
    /// </summary>
    public bool SwapSSOrder(){
        WrestlerItem temp = null;
        if(mDefensiveWrestlers != null){
            if(mDefensiveWrestlers.Count < 2){
                return false;
            }
            temp = mDefensiveWrestlers[1];
            mDefensiveWrestlers[1] = mDefensiveWrestlers[0];
            mDefensiveWrestlers[0] = temp;
        }
        else{
            if(Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.OffensiveSS.Count < 2){
                return false;
            }
            temp = Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.OffensiveSS[1];
            Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.OffensiveSS[1] = Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.OffensiveSS[0];
            Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.OffensiveSS[0] = temp;
        }

        return true;
    }

    /// <summary>
    /// Returns the Form.ID in the selected slot, or null when that slot is past the end of the list
    /// or empty.
    /// </summary>
    public string GetCurrentSSID() {
        List<WrestlerItem> wrestlers = mDefensiveWrestlers == null ? Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.OffensiveSS : mDefensiveWrestlers;
        int slot = this.SelectedSlot - 1; // SelectedSlot is base1, input should be base0
        if(wrestlers.Count > slot && wrestlers[slot] != null) { return wrestlers[slot].Form.ID; }
        return null;
    }

    /// <summary>
    /// Slot 1 excludes the wrestler at index 1 and slot 2 excludes index 0. Any other slot number
    /// excludes nobody, as does a missing or null partner.
    /// </summary>
    public WrestlerItem GetWrestlerGroupToExclude(List<WrestlerItem> wrestlers, int _slot) {
        switch(_slot) {
            case 1: return (wrestlers.Count >= 2 && wrestlers[1] != null) ? wrestlers[1] : null;
            case 2: return (wrestlers.Count >= 1 && wrestlers[0] != null) ? wrestlers[0] : null;
            default: return null;
        }
    }

    /// <summary>
    /// Every frame while the screen is active, each player slot refreshes itself.
    /// </summary>
    void Update() {
        if(IsActive) {
            for(int i = 0; i < slotScripts.Length; i++) {
                if(slotScripts[i] != null) { slotScripts[i].Refresh(); }
            }
        }
    }

    /// <summary>
    /// Here slot is a zero-based index, unlike SelectedSlot, and it must be within the list's
    /// length.
    /// </summary>
    public void OnClickManage(int slot) {
        WrestlerItem[] wrestlers = mDefensiveWrestlers == null ? Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.OffensiveSS.ToArray() : mDefensiveWrestlers.ToArray();
        if(wrestlers[slot] == null) { return; }
        // The current wrestler and ManagingSlot are set before the push, so the full-view screen
        // knows which wrestler and slot it edits.
        Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SetCurrentWrestler(wrestlers[slot], 0);
        RosterSuperstarFullViewController.ManagingSlot = slot;

        ScreenInfo newInfo = new ScreenInfo();
        newInfo.Add("wrestler", wrestlers[slot]);
        // The panel source is chosen by whether a defensive working copy exists.
        if(mDefensiveWrestlers != null) {
            newInfo.Add("panelFrom", PanelFromEnum.PVP_DefensiveSS);
        }
        else {
            newInfo.Add("panelFrom", PanelFromEnum.PVP_OffensiveSS);
        }
        
        
        Singleton<UIManager>.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_roster_ss"), newInfo);
    }

    /// <summary>
    /// Sends the player back to the fight menu through a deep link jump.
    /// </summary>
    private void TournamentEndCallback() {
        LORNETIASingleton<SceneFlowManager>.Instance.SetDeepLinkJumpLocation(SceneFlowManager.ReturnLocation.FightMenu);
        Singleton<DeepLinkManager>.Instance.StartDeepLinkJump(false);
    }

    /// <summary>
    /// Checks run in order, and each failure returns before any state changes: tournament time
    /// left, enough attackers, no injured attacker, and an opponent selected. Then the match state
    /// is prepared, and a warning popup may stop here and resume later through
    /// MatchStartWithFinalUpdates.
    /// </summary>
    public void OnClickMatchMake() {
        PVPTournamentEntry entry = ICMultiplayer.lastActiveTournamentEntry;
        double tournamentEnd = 0;
        if (entry != null) {
            tournamentEnd = entry.GetSecondsUntilTournamentEnd();
        }
        // A missing tournament entry leaves the time at 0, so it is treated as ended.
        if (tournamentEnd <= 0) {
            string title = LORNETIALocalization.Get("!!TOURNAMENT_END");
            string msg = LORNETIALocalization.Get("!!TOURNAMENT_END_BODY");
            Singleton<SimplePopupController>.Instance.ShowMessage(title, msg, TournamentEndCallback);
            return;
        }

        List<WrestlerItem> wrestlers = Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.OffensiveSS;

        // The entry is non-null here, because a null entry left tournamentEnd at 0 and returned
        // above. A null quest needs 1 wrestler.
        QuestData matchQuest = ICMultiplayer.lastActiveTournamentEntry.Quest;
        int numWrestlersRequired = matchQuest == null ? 1 : matchQuest.MatchType.GetOpponentCount();

        if(wrestlers.Count < numWrestlersRequired) { return; }

        bool injuredWrestlerFound = false;
        foreach (var wrestlerItem in wrestlers)
        {
            var cHp = wrestlerItem.GetCurrentHP();
            var hp = wrestlerItem.HP;
            // Uses the saved offensive list as is. A wrestler that is flagged injured or has 0
            // current HP blocks the match.
            var injured = wrestlerItem.IsInjured() || cHp == 0;
            if (injured)
            {
                injuredWrestlerFound = true;
                break;
            }
        }
        if (injuredWrestlerFound) {
            Singleton<SimplePopupController>.Instance.ShowMessage(LORNETIALocalization.Get("!!PVP_INJURED_WRESTLER"), LORNETIALocalization.Get("!!PVP_INJURED_WRESTLER_DESC"));
            return;
        }

        if (this.selectedOpponent == null) { return; }

        // setup data
        Singleton<PVPHubController>.Instance.SelectedOpponent = this.selectedOpponent;

        WrestlerItem oppBoss = null;
        WrestlerItem oppMenace = null;

        //############### Plot Boss and Menace - START ###############//
        if (this.selectedOpponent != null && selectedOpponent.wrestlerData.Count() > 0 && selectedOpponent.wrestlerData.ElementAt(0) != null)
        {
            oppBoss = new WrestlerItem(selectedOpponent.wrestlerData.ElementAt(0));
        }

        if (this.selectedOpponent != null && selectedOpponent.wrestlerData.Count() > 1 && selectedOpponent.wrestlerData.ElementAt(1) != null)
        {
            oppMenace = new WrestlerItem(selectedOpponent.wrestlerData.ElementAt(1));
        }
        //############### Plot Boss and Menace - END ###############//

        PVPPrep();

        // A true result means a warning popup is shown, and MatchStartWithFinalUpdates runs from
        // that popup's callback instead of here.
        if (PVEPrepScreenController.CheckForWarningMessage(wrestlers[0], wrestlers[1], oppBoss, oppMenace, MatchStartWithFinalUpdates))
        {
            return;
        }
        
        MatchStartWithFinalUpdates();
    }

    /// <summary>
    /// When the defense had to be changed, the save finishes first and MatchStart runs from its
    /// callback. Otherwise the match starts at once.
    /// </summary>
    void MatchStartWithFinalUpdates() {
        if(ReplaceInvalidDefense()) {
            Singleton<PlayerInfoScript>.Instance.SaveWP(MatchStart);
        }
        else {
            MatchStart();
        }
    }

    /// <summary>
    /// Makes sure the saved defense is usable and returns true when it changed it. If the defense
    /// is missing or shorter than the required count, it becomes the first n attackers: with 2
    /// required and 1 defender, defense slots 0 and 1 become attackers 0 and 1. Outside the V2 hub,
    /// each injured or fight-card defender is replaced by the next healthy attacker and then by a
    /// free roster wrestler. Under the V2 hub a full defense returns false.
    /// </summary>
    bool ReplaceInvalidDefense() {
        List<WrestlerItem> wrestlers = Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.OffensiveSS;

        QuestData matchQuest = ICMultiplayer.lastActiveTournamentEntry.Quest;
        int numWrestlersRequired = matchQuest == null ? 1 : matchQuest.MatchType.GetOpponentCount();


        List<WrestlerItem> defenseWrestlers = Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.DefensiveSS;
        if (defenseWrestlers == null || defenseWrestlers.Count < numWrestlersRequired) {

            for(int i = 0; i < numWrestlersRequired; i++) {
                // OnClickMatchMake has already returned when fewer attackers exist than this
                // count, so wrestlers[i] is in range on that path.
                Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.SetDefensiveSS(wrestlers[i], i);
            }
            return true;
        }
        else if (!Singleton<UIManager>.Instance.PVP_Hub_V2_Active) {
            // wrestlerIndex only moves forward, so each attacker fills at most one defensive slot.
            int wrestlerIndex = 0;
            bool isAnyInjured = false;
            for (int i = 0; i < defenseWrestlers.Count; i++) {
                bool shouldReplace = true;
                WrestlerItem defenseWrestler = GetActualWrestler(defenseWrestlers[i]);
                bool isInjured = defenseWrestler.IsInjured();
                bool inFightCard = defenseWrestler.InFightCard;
                if (isInjured || inFightCard) {
                    // find a replacement
                    while (wrestlerIndex < wrestlers.Count) {
                        // Attacker candidates are checked only for injury.
                        if (!wrestlers[wrestlerIndex].IsInjured()) {
                            Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.SetDefensiveSS(wrestlers[wrestlerIndex],
                                i);
                            wrestlerIndex = wrestlerIndex + 1;
                            shouldReplace = false;
                            break;
                        }
                        else {
                            ++wrestlerIndex;
                        }
                    }
                    // Set whenever a defender needed replacing, even if no replacement is found,
                    // so the caller still saves.
                    isAnyInjured = true;

                    if (!shouldReplace) {
                        continue;
                    }

                    // find any non-injured
                    List<WrestlerItem> allWrestlers = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers;
                    for (int j = 0; j < allWrestlers.Count; j++) {
                        // The fallback takes the first roster wrestler that is not injured, not in
                        // a fight card, and whose Form.ID is not already in the defense list.
                        if (!allWrestlers[j].IsInjured() && !allWrestlers[j].InFightCard) {
                            // check if duplicate
                            bool isDuplicate = false;
                            for (int k = 0; k < defenseWrestlers.Count; k++) {
                                if (defenseWrestlers[k].Form.ID == allWrestlers[j].Form.ID) {
                                    isDuplicate = true;
                                    break;
                                }
                            }

                            if (!isDuplicate) {
                                Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.SetDefensiveSS(allWrestlers[j], i);
                                break;
                            }
                        }
                    }
                }
            }
            return isAnyInjured;
        }
        return false;
    }

    void MatchStart() {
        // Starts the match against the selected opponent's ID and blocks the UI until a
        // MATCH_START message arrives. OnMatchStart then loads the battle.
        TFServerOp op = Multiplayer.Multiplayer.MatchStart(Singleton<SessionManager>.Instance.theSession, selectedOpponent.ID, OnMatchStart);
        Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.MATCH_START, null, op);
        op.Execute();
    }

    public void OnClickNewMatches() {
        // A player who cannot afford the cost gets a warning and an error sound. Otherwise a
        // confirm prompt is shown, and only confirming requests a forced refresh with the busy
        // overlay.
        int cost = MiscParams.PVPCostToFindNewMatch;

        if (Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SoftCurrency < cost) {
            string title = LORNETIALocalization.Get("!!WARNING_NOTENOUGH_SOFTCURRENCY");
            // The message is the localized text, a newline, the cost, a space and the currency
            // name.
            string msg = LORNETIALocalization.Get("!!PVP_WARNING_YOUNEED") + "\n" + (cost) + ' ' +
                         LORNETIALocalization.Get("!!CURRENCY_SOFT");
            Singleton<SimplePopupController>.Instance.ShowMessage(title, msg);
            Singleton<LORNETIASoundPlayer>.Instance.PlayErrorSound();
        }
        else {
            string title = LORNETIALocalization.Get("!!PVP_FINDNEWMATCHES");
            string msg = LORNETIALocalization.Get("!!PVP_FINDNEWMATCHES_DESC") + "\n" + (cost) + ' ' +
                         LORNETIALocalization.Get("!!CURRENCY_SOFT");
            Singleton<SimplePopupController>.Instance.ShowPrompt(title, msg, () => { PopulateMatches(true, true); } );
        }        
    }

    public void OnClickBack() {
        CloseScreen();
    }

    public override IEnumerator PopRoutine() {
        // Clears IsActive so Update stops refreshing slots, and lets the hub panel repopulate
        // before the screen closes.
        IsActive = false;
        
        var hub = Singleton<UIManager>.Instance.TryGetScreen<PVPHubPanel>();
        if (hub != null) {
            hub.PopulateHubPanel();
        }
        
        ScrollGridSetCarouselActive(false);
        return base.PopRoutine();
    }

    /// <summary>
    /// Each press starts its own ScrollNow coroutine, which moves the grid one cell.
    /// </summary>
    public void OnClickOpponentScrollArrow(bool forward) { StartCoroutine(ScrollNow(forward)); }
    /// <summary>
    /// Ignored during the auto-scroll. Otherwise any running snap is replaced by a new one, started
    /// only when tiles exist.
    /// </summary>
    public void ScrollGridCenterStart() {
        if(mIsAutoEnabled) { return; }
        if(mScrollRout != null) { StopCoroutine(mScrollRout); }

        if(OpponentMatchParent && mOpponents != null && mOpponentCount > 0) {
            mScrollRout = StartCoroutine(DoScrollGridCenter());
        }
    }

    public void ScrollGridCenterStop() {
        if(mIsAutoEnabled) { return; }
        if(mScrollRout != null) {
            StopCoroutine(mScrollRout);
            mScrollRout = null;
        }
    }

    /// <summary>
    /// Starts or stops the per-frame tracker that updates the current tile and wraps the carousel
    /// while the grid moves freely.
    /// </summary>
    void ScrollGridSetCarouselActive(bool bActive) {
        if(bActive) {
            if(mScrollCarouselRout == null) { mScrollCarouselRout = StartCoroutine(DoScrollCarousel()); }
        }
        else {
            if(mScrollCarouselRout != null) {
                StopCoroutine(mScrollCarouselRout);
                mScrollCarouselRout = null;
            }
        }
    }

    /// <summary>
    /// Stops any running snap and the free tracker, then starts the intro auto-scroll when tiles
    /// exist.
    /// </summary>
    public void ScrollAuto() {
        if(mScrollRout != null) { StopCoroutine(mScrollRout); }
        ScrollGridSetCarouselActive(false);

        if(OpponentMatchParent && mOpponents != null && mOpponentCount > 0) {
            mScrollRout = StartCoroutine(DoScrollAuto());
        }
    }

    public void ScrollReset() {
        if(mScrollRout != null) { StopCoroutine(mScrollRout); }
        mScrollRout = StartCoroutine(DoScrollReset());
    }

    /// <summary>
    /// While a drag is in progress the tracker wraps tiles every frame and snapping is suspended.
    /// Releasing the drag starts a snap again.
    /// </summary>
    public void OnScrollBeginDrag(UnityEngine.EventSystems.BaseEventData e) {
        ScrollGridSetCarouselActive(true);
        ScrollGridCenterStop();
    }

    public void OnScrollEndDrag(UnityEngine.EventSystems.BaseEventData e) {
        ScrollGridCenterStart();
    }

    IEnumerator DoScrollCarousel() {
        while(true) {
            UpdateCurrentOpponentTile();
            yield return null;
        }
    }

    /// <summary>
    /// Waits one frame, stops the scroll's motion and puts the grid back at index 0.
    /// OnOpponentChanged is fired only when the index actually changes.
    /// </summary>
    IEnumerator DoScrollReset() {
        yield return null;

        OpponentMatchScroller.velocity = Vector2.zero;
        Vector3 lpos = OpponentMatchParent.transform.localPosition;
        lpos.x = GetGridPositionByIndex(0);
        OpponentMatchParent.transform.localPosition = lpos;

        if(mCurOpponentIndex != 0) {
            mCurOpponentIndex = 0;
            OnOpponentChanged();
        }

        GenerateDots();
        UpdateDots();
        UpdateOpponentText();
        UpdateLinkData();

        mScrollRout = null;
    }

    /// <summary>
    /// Stops the free tracker because this coroutine updates the tile itself. It waits until the
    /// ScrollRect has slowed below the threshold or the current tile has changed. Then it eases the
    /// grid to -mCurOpponentIndexCarousel * 578: at carousel slot 2 from x = -1000 the end is
    /// -1156, the distance 156 and the ease 156 / 300 = 0.52 s.
    /// </summary>
    IEnumerator DoScrollGridCenter() {
        ScrollGridSetCarouselActive(false);

        // wait till we've slowed to remain stopped
        int lastOpponentInd = mCurOpponentIndex;
        while(OpponentMatchScroller.velocity.magnitude > ScrollGridVelocityThreshold) {
            yield return null;

            UpdateCurrentOpponentTile();
            if(lastOpponentInd != mCurOpponentIndex) {
                break;
            }
        }

        Transform gridTrans = OpponentMatchParent.transform;
        float start = gridTrans.localPosition.x;
        float end = -mCurOpponentIndexCarousel * mScrollCellSize.x;
        OpponentMatchScroller.velocity = Vector2.zero;

        float dist = Mathf.Abs(end - start);
        // At zero distance the delay is 0 and the easing loop is skipped.
        float delay = dist > 0 ? dist / ScrollSnapSpeed : 0f;
        float t = 0f;

        while(t < delay) {
            t = t + Time.deltaTime;
            // On the last frame t / delay can pass 1. The exact end value is written after the
            // loop, so the grid always lands on the cell.
            float x = Mathf.Lerp(start, end, ScrollSnapCurve.Evaluate(t / delay));
            Vector3 p = gridTrans.localPosition;
            p.x = x;
            gridTrans.localPosition = p;

            yield return null;
        }

        Vector3 pos = gridTrans.localPosition;
        pos.x = end;
        gridTrans.localPosition = pos;
        OpponentMatchScroller.velocity = Vector2.zero;

        UpdateCurrentOpponentTile();
        OnOpponentChanged();

        mScrollRout = null;
    }

    IEnumerator DoScrollAuto() {
        // While this runs, the match button and ScrollRect input are off and centre-snapping
        // requests are ignored.
        mIsAutoEnabled = true;
        if(matchButton) { matchButton.interactable = false; }
        OpponentMatchScroller.enabled = false;
        OpponentMatchScroller.velocity = Vector2.zero;

        yield return null;

        Vector3 lpos = OpponentMatchParent.transform.localPosition;
        // Starts the grid one cell past the last tile: with 3 opponents at x = -1734. It then
        // eases to -1156, -578 and 0, pausing at each, so the view ends on opponent 0.
        lpos.x = GetGridPositionByIndex(mOpponentCount);
        OpponentMatchParent.transform.localPosition = lpos;

        while(!mIsIntroFinish) {
            yield return null;
        }

        yield return new WaitForSeconds(ScrollAutoStartDelay);

        // coroutine vars
        var wait = new WaitForSeconds(ScrollAutoPauseDelay);
        Transform gridTrans = OpponentMatchParent.transform;

        for(int i = mOpponentCount - 1; i >= 0; i--) {
            float start = gridTrans.localPosition.x;
            float end = GetGridPositionByIndex(i);
            float dist = Mathf.Abs(end - start);
            float delay = dist > 0 ? dist / ScrollAutoSpeed : 0f;
            float t = 0f;
            
            while(t < delay) {
                t = t + Time.deltaTime;
                float x = Mathf.Lerp(start, end, ScrollSnapCurve.Evaluate(t / delay));
                Vector3 p = gridTrans.localPosition;
                p.x = x;
                gridTrans.localPosition = p;

                yield return null;
            }

            Vector3 pos = gridTrans.localPosition;
            pos.x = end;
            gridTrans.localPosition = pos;

            UpdateCurrentOpponentTile();
            yield return wait;
        }

        // Input comes back and the match button again depends only on whether every player slot is
        // filled.
        OpponentMatchScroller.enabled = true;

        bool didFindEmptySlot = false;
        foreach(PVEPrepScreenWrestlerSlot slot in slotScripts) {
            if(slot.Wrestler == null) { didFindEmptySlot = true; }
        }
        if(matchButton) {
            if(didFindEmptySlot) { matchButton.interactable = false; }
            else { matchButton.interactable = true; }
        }

        mIsAutoEnabled = false;
        mScrollRout = null;
        OnOpponentChanged();
    }

    IEnumerator ScrollNow(bool isForward) {
        // Does nothing without opponents. The input lock prevents overlapping presses until the
        // move ends.
        if(mOpponentCount <= 0) { yield break; }
        InputLock.Lock();

        // Forward moves the grid one cell to the left, showing the next opponent.
        int direction = isForward ? -1 : 1;
        Transform gridTrans = OpponentMatchParent.transform;
        float start = gridTrans.localPosition.x;
        float end = start + mScrollCellSize.x * direction;
        float dist = Mathf.Abs(end - start);
        float delay = dist > 0 ? dist / ScrollAutoSpeed : 0f;
        float t = 0f;

        while(t < delay) {
            t = t + Time.deltaTime;
            float x = Mathf.Lerp(start, end, ScrollSnapCurve.Evaluate(t / delay));
            Vector3 p = gridTrans.localPosition;
            p.x = x;
            gridTrans.localPosition = p;
            // The tile tracker runs every frame, so the carousel wraps during the move.
            UpdateCurrentOpponentTile();

            yield return null;
        }

        Vector3 pos = gridTrans.localPosition;
        pos.x = end;
        gridTrans.localPosition = pos;

        InputLock.Unlock();
        OnOpponentChanged();

        // Ends with a snap, which settles the grid on an exact cell.
        ScrollGridCenterStart();
    }

    void UpdateCurrentOpponentTile() {
        if(mOpponentCount <= 0) { return; }
        Transform gridTrans = OpponentMatchParent.transform;
        float gridX = -gridTrans.localPosition.x;
        // Rounds to the nearest cell, so the current tile changes halfway between cells: at x =
        // -290 it gives 290 / 578 ≈ 0.50, which rounds to slot 1.
        int curOpponentIndex = Mathf.RoundToInt(gridX / mScrollCellSize.x);
        // Wraps the unbounded carousel slot into a real opponent index. C# % keeps the sign of the
        // left operand, so -1 % 3 is -1, and the next line adds the count to give 2. With no
        // opponents the method has already returned, so the count is never zero here.
        int tempOpponentIndex = curOpponentIndex % mOpponentCount;
        if(tempOpponentIndex < 0) { tempOpponentIndex += mOpponentCount; }

        if(mCurOpponentIndex != tempOpponentIndex) {

            // Moving right past the last unwrapped slot moves the leftmost tile to one cell after
            // the rightmost. Moving left moves the rightmost tile before the leftmost. Each change
            // moves exactly one tile, which keeps a tile ahead of the view in the direction of
            // travel.
            if(curOpponentIndex > mCurOpponentIndexCarousel) {
                PVPOpponentMatchTileScript first = mOpponentsCarousel.First.Value;
                Vector3 firstPos = first.transform.localPosition;
                Vector3 lastPos = mOpponentsCarousel.Last.Value.transform.localPosition;
                firstPos.x = lastPos.x + mScrollCellSize.x;
                first.transform.localPosition = firstPos;

                mOpponentsCarousel.RemoveFirst();
                mOpponentsCarousel.AddLast(first);
            }
            else {
                PVPOpponentMatchTileScript last = mOpponentsCarousel.Last.Value;
                Vector3 lastPos = last.transform.localPosition;
                Vector3 firstPos = mOpponentsCarousel.First.Value.transform.localPosition;
                lastPos.x = firstPos.x - mScrollCellSize.x;
                last.transform.localPosition = lastPos;

                mOpponentsCarousel.RemoveLast();
                mOpponentsCarousel.AddFirst(last);
            }

            // Both indices are updated together, and the dots, label and link data follow the new
            // tile.
            mCurOpponentIndex = tempOpponentIndex;
            mCurOpponentIndexCarousel = curOpponentIndex;
            UpdateDots();
            UpdateOpponentText();
            UpdateLinkData();
        }
    }

    /// <summary>
    /// Grows the dot pool to the opponent count and never destroys dots here. Extra dots are
    /// hidden, so 5 dots with 3 opponents leaves dots 3 and 4 inactive.
    /// </summary>
    void GenerateDots() {
        if(mDotList == null) { mDotList = new List<Button>(); }

        if(mOpponentCount > mDotList.Count) {
            for(int i = mDotList.Count; i < mOpponentCount; i++) {
                GameObject go = GameObject.Instantiate(DotGameObject) as GameObject;
                go.SetActive(true);
                go.transform.SetParent(DotRoot, false);
                Button dotButton = go.GetComponent<Button>();
                mDotList.Add(dotButton);
            }
        }

        for(int i = 0; i < mDotList.Count; i++) {
            if(i >= mOpponentCount) {
                mDotList[i].gameObject.SetActive(false);
            }
            else {
                mDotList[i].gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// The dot at the current index is made non-interactable and every other dot is made
    /// interactable.
    /// </summary>
    void UpdateDots() {
        for(int i = 0; i < mDotList.Count; i++) {
            if(i == mCurOpponentIndex) {
                mDotList[i].interactable = false;
            }
            else {
                mDotList[i].interactable = true;
            }
        }
    }

    /// <summary>
    /// Builds the localized label, a space, the one-based index, a slash and the count: index 1 of
    /// 3 reads "&lt;label&gt; 2/3".
    /// </summary>
    void UpdateOpponentText() {
        if(OpponentNumLabel != null) {
            StringBuilder text = new StringBuilder();
            text.Append(LORNETIALocalization.Get("!!OPPOSITION"));
            text.Append(" ");
            text.Append((mCurOpponentIndex + 1).ToString());
            text.Append("/");
            text.Append(mOpponentCount.ToString());
            OpponentNumLabel.text = text.ToString();
        }
    }

    void UpdateMultipleOpponentDisplays(){
        // The extra displays show only when more than one opponent exists.
        bool bShowMultipleDisplays = mOpponentCount > 1;

        foreach(var _go in MultipleOppDisplays){
            _go.SetActive(bShowMultipleDisplays);
        }
    }

    /// <summary>
    /// Converts an opponent index to the grid x that centres it: index 2 gives -1156. Without a
    /// grid parent it returns 0.
    /// </summary>
    float GetGridPositionByIndex(int _index) {
        if(!OpponentMatchParent) { return 0f; }

        float gridX = -(_index * mScrollCellSize.x);
        return gridX;
    }

    /// <summary>
    /// Copies everything the battle reads into StateData: the active quest, mode flags, the
    /// player's attackers, the opponent data and up to five opponent wrestlers. The entry must be
    /// non-null; OnClickMatchMake guarantees this.
    /// </summary>
    private void PVPPrep() {
        PVPTournamentEntry entry = ICMultiplayer.lastActiveTournamentEntry;
        if (entry.Quest != null) { Singleton<PlayerInfoScript>.Instance.StateData.SetActiveQuest(entry.Quest, entry.Quest.League); }

        Singleton<PlayerInfoScript>.Instance.StateData.IsPVP = true;
        Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud = false;
        Singleton<PlayerInfoScript>.Instance.StateData.IsFightCard = false;

        List<WrestlerItem> wrestlers = Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.OffensiveSS;
        // PlayerWrestlers must have at least as many positions as the saved offensive list has
        // entries.
        for (var i = 0; i < wrestlers.Count; i++)
        {
            Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[i] = wrestlers[i];
        }
        Singleton<FrontEndWrestlerController>.Instance.UnloadWrestlerModel(1);

        Singleton<PlayerInfoScript>.Instance.StateData.PVPOpponent = this.selectedOpponent;
        Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers.Initialize();

        QuestData matchQuest = ICMultiplayer.lastActiveTournamentEntry.Quest;
        if (matchQuest != null) {
            // Match types not listed keep one opponent wrestler.
            int oppCount = 1;
            SpecialMatchType entryMatchType = matchQuest.MatchType;
            switch (entryMatchType) {
                case SpecialMatchType.TagTeam:
                    oppCount = 2;
                    break;
                case SpecialMatchType.TripleThreat:
                    oppCount = 2;
                    break;
                case SpecialMatchType.FatalFourWay:
                    oppCount = 3;
                    break;
                case SpecialMatchType.SixMenTagMatch:
                    oppCount = 3;
                    break;
            }
            // Fills five positions. Those past the match's count or past the opponent's data are
            // null: TagTeam with 3 entries fills 0 and 1 and nulls 2 to 4. Without a quest the
            // positions are not filled here.
            for (int i = 0; i < 5; i++) {
                if (i < oppCount && selectedOpponent.wrestlerData.Length > i) {
                    // Opponent wrestlers are built at the fixed PVP AI level.
                    Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[i] = new WrestlerItem(selectedOpponent.wrestlerData[i], MiscParams.PVPAILevel);
                }
                else {
                    Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[i] = null;
                }
            }
        }
    }

    private void OnMatchStart(bool success, Dictionary<string, object> dict) {
        // On failure nothing happens here; the battle scene loads only on success.
        if(success) {
            Singleton<WPAnalyticsManager>.Instance.SetParametersForBattleDataTrack(-1);
            PVEPrepScreenController.sLoadBattleScene(ICMultiplayer.lastActiveTournamentEntry.Quest);
        }
    }

    public void SetSelectedDefensiveSS(WrestlerItem wrestler) {
        // An attack pick fills the saved offensive slot; the defensive working copy is left alone.
        if(!mIsDefensive) {
            Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.SetOffensiveSS(wrestler, SelectedSlot - 1);
            Populate(WrestlerSlotMode.OffensiveSS);
            return;
        }
        // Created on first defensive pick from a copy of the saved defense, so save data stays
        // unchanged until OnClickSetDefense.
        if(mDefensiveWrestlers == null) { mDefensiveWrestlers = new List<WrestlerItem>(Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.DefensiveSS); }

        // An index past the end is appended only while fewer than two entries exist. The new entry
        // can land below the chosen slot: with an empty copy, slot 2 adds at index 0.
        int index = SelectedSlot - 1;
        if(index < mDefensiveWrestlers.Count) {
            mDefensiveWrestlers[index] = wrestler;
        }
        else if(mDefensiveWrestlers.Count < 2) {
            mDefensiveWrestlers.Add(wrestler);
        }
        Populate(WrestlerSlotMode.DefensiveSS);
    }

    /// <summary>
    /// Writes each working-copy entry, resolved to its roster object, into the saved defense and
    /// saves. The screen closes only when a multiplayer name is set and SetPVPData returns true.
    /// Without a working copy nothing happens.
    /// </summary>
    public void OnClickSetDefense() {
        if(mDefensiveWrestlers != null) {
            for(int i = 0; i < mDefensiveWrestlers.Count; i++) {
                Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.SetDefensiveSS(GetActualWrestler(mDefensiveWrestlers[i]), i);
            }
            Singleton<PlayerInfoScript>.Instance.SaveWP();
            if (!string.IsNullOrEmpty(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.MultiplayerPlayerName) && Singleton<PVPHubController>.Instance.SetPVPData(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.MultiplayerPlayerName)){
                OnClickBack();
            }
        }
    }

    public void OnClickUnsetDefense() {

    }
    
    /// <summary>
    /// Ignored during auto-scroll. Opens the info popups for the current opponent's two slots,
    /// first pointing them at the given popup parents when those are set, then the player's two
    /// slots, and plays the boost tween.
    /// </summary>
    public void OnClickSuperstarInfos() {
        if(mIsAutoEnabled) { return; }

        if (mOpponents != null) {
            if(PopupParent3 != null){ mOpponents[mCurOpponentIndex].OpponentSlot1.PopupParent = PopupParent3.transform; }
            if(PopupParent4 != null){ mOpponents[mCurOpponentIndex].OpponentSlot2.PopupParent = PopupParent4.transform; }
            
            mOpponents[mCurOpponentIndex].OpponentSlot1.OnClickSuperstarInfoByOpponent(true);
            mOpponents[mCurOpponentIndex].OpponentSlot2.OnClickSuperstarInfoByOpponent(true);
        }

        if(WrestlerSlot1 != null) { WrestlerSlot1.OnClickSuperstarInfo(); }
        if(WrestlerSlot2 != null) { WrestlerSlot2.OnClickSuperstarInfo(); }

        if(ShowBoostsTween != null) { ShowBoostsTween.Play(); }

    }

    /// <summary>
    /// Closes only the opponent's popups; the player slots and the boost tween are left as they
    /// are.
    /// </summary>
    public void OnCloseSuperstarInfos() {
        if(mIsAutoEnabled) { return; }

        if (mOpponents != null) {
            mOpponents[mCurOpponentIndex].OpponentSlot1.OnCloseSuperstarInfo();
            mOpponents[mCurOpponentIndex].OpponentSlot2.OnCloseSuperstarInfo();
        }
    }

    /// <summary>
    /// Restarts the RPS effect on every player slot. For opponents it stops every tile's effect and
    /// restarts it only on the active current tile. mOpponents must be non-null when this runs.
    /// </summary>
    public void UpdateRPSFX(float _wait = 0f){
        foreach(PVEPrepScreenWrestlerSlot pvePrepScreenWrestlerSlot in this.slotScripts){
            if(pvePrepScreenWrestlerSlot != null){
                StartCoroutine(pvePrepScreenWrestlerSlot.UpdateRPSFXSequence(_wait));
            }
        }

        for(int i = 0; i < this.mOpponents.Length; i++){
            this.mOpponents[i].StopRPSCoroutine();
            if(this.mOpponents[i] != null && this.mOpponents[i].gameObject.activeSelf && mCurOpponentIndex == i){
                StartCoroutine(this.mOpponents[i].UpdateRPSFXSequence(_wait));
            }
        }

    }

    /// <summary>
    /// Adds the per-wrestler boost counts for StateData.PlayerWrestlers, the array that PVPPrep
    /// fills, not for the wrestlers shown in the slots.
    /// </summary>
    public void UpdateBoostCount() {
        int boostCount = 0;

        foreach(WrestlerItem wrestler in Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers) {
            if(wrestler != null) {
                boostCount += Singleton<BoostController>.Instance.GetBoostCountOfWreslter(wrestler, false);
            }
        }
        int boostCount2 = Singleton<BoostController>.Instance.p1_boosts.Count;

        SetBoostCount(Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers, boostCount);
    }

    /// <summary>
    /// A count below 1 hides the boost effect. Otherwise it is shown with the count.
    /// </summary>
    public void SetBoostCount(WrestlerItem[] wrestlers, int boostCount = 0) {
        if(boostCount < 1) {
            BoostVFX.SetActive(false);
            return;
        }

        BoostVFX.SetActive(true);
        Val_BoostCounter.text = boostCount.ToString();
    }

    /// <summary>
    /// Runs whenever a scroll settles on a tile, so RPS effects and boost count follow the newly
    /// selected opponent.
    /// </summary>
    private void OnOpponentChanged() {
        UpdateRPSFX();
        UpdateBoostCount();
    }

    public void OnRPSInfoPressed(){
        Singleton<UIManager>.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("all_rps_popup"), null);
    }

    /// <summary>
    /// Shows the link boost icon for the roster's current wrestler, or hides the art when there is
    /// none. With no current wrestler the art is left as it was. Then the current tile's link badge
    /// is refreshed.
    /// </summary>
    public void UpdateLinks(){
        if(this.LinkArt != null && Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler() != null){
            Boost boost = Singleton<LinkBonusController>.Instance.GetLinkBoostWithWrestler(Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler(), false);
            if(boost != null){
                this.LinkArt.sprite = boost.Icon;
                this.LinkArt.gameObject.SetActive(true);
            }
            else{
                this.LinkArt.gameObject.SetActive(false);
            }
        }
        if (mOpponents != null && mCurOpponentIndex < mOpponents.Length && mOpponents[mCurOpponentIndex] != null) {
            mOpponents[mCurOpponentIndex].UpdateLinkBadge();
        }
    }

    /// <summary>
    /// Tapping an opponent's talent button opens the same info popups as the screen's own button.
    /// </summary>
    public void OnClickOpponentTalentButton() {
        OnClickSuperstarInfos();
    }

    //#############################
}
