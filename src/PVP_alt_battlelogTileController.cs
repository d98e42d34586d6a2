/*
 * Shows the PVP battle log from PVPHubController, split into offense and defense tabs. SortEntries
 * wraps each log entry in a scroller cell with a populate callback and keeps only those whose
 * defender flag matches the current tab. Populate feeds the cells to the scroller and toggles the
 * empty-list placeholder. A tab click plays the hide-list tween and runs Populate as its callback,
 * so the list is swapped while hidden and then shown again. PVPBattleLogTileScript fills one row
 * with elapsed time, result, both teams, talent, league icons, rank points and fame delta. Its
 * revenge button sends a server request and, on success, pushes the offensive screen against the
 * revenge opponent.
 */
using System;
using EnhancedUI.EnhancedScroller;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Carries one battle log entry to the scroller; the row is filled by the cell's
/// DataPopulateCallback.
/// </summary>
public class PVPBattleLogTileCell:ScrollerDataBase
{
    public WPBattleLogEntry Entry;
}
#region Controller
public class PVPBattleLogController:UIScreen
{
    public enum BattleLogCurTab
    {
        Off,
        Def,
    }


    public UITweenController ShowTween;
    public UITweenController HideTween;

    public UITweenController HideList;
    public UITweenController ShowList;

    public UITweenController ShowOffTab;
    public UITweenController ShowDefTab;


    public GameObject EmptyListObject;
    public ScrollerController Scroller;
    

    private List<PVPBattleLogTileCell> mEntryCellList=new List<PVPBattleLogTileCell>();

    /// <summary>
    /// Starts on the defense tab, matching ShowDefTab being played on a plain push.
    /// </summary>
    private BattleLogCurTab CurrentTab = BattleLogCurTab.Def;
    private bool ListHidden = false;

    public override void Setup()
    {
    }

    public override System.Collections.IEnumerator PushRoutine(UIScreen.ScreenInfo info)
    {
        // With info supplied, neither the tab tween nor Populate runs.
        if (info != null)
        {
            if (info.KeyExists("debugTest"))
            {
            }
        }
        else
        {
            ShowDefTab.Play();

            Populate();
        }

        return base.PushRoutine(info);
    }
    void SortEntries()
    {
        // A null entry array returns before Clear, so the previous list of cells is kept.
        if (Singleton<PVPHubController>.Instance.BattleLog.Entries == null) return;

        mEntryCellList.Clear();        
        foreach (WPBattleLogEntry entry in Singleton<PVPHubController>.Instance.BattleLog.Entries)
        {
            PVPBattleLogTileCell cell = new PVPBattleLogTileCell();
            cell.Entry = entry;
            cell.DataPopulateCallback = PopulateBattleLogEntryTile;

            // Entries with defender set belong on the defense tab and all others on the offense
            // tab; each entry lands in at most one list.
            if (cell.Entry.defender && CurrentTab == BattleLogCurTab.Def)
            {

                mEntryCellList.Add(cell);
            }
            else if (!cell.Entry.defender && CurrentTab == BattleLogCurTab.Off)
            {
                mEntryCellList.Add(cell);
            }
        }
    }


    private void Populate()
    {
        SortEntries();
        // The scroller receives an array copy, and Reset is called after SetData so it redraws
        // from the new data.
        Scroller.SetData(mEntryCellList.ToArray());
        Scroller.Reset();
        

        if (EmptyListObject != null)
        {
            EmptyListObject.SetActive(mEntryCellList.Count == 0);
        }

        // ListHidden is set only by a tab switch, so the show-list tween plays after a hidden swap
        // and not on the first push.
        if (ListHidden)
        {
            ListHidden = false;
            ShowList.Play();
        }

    }

    public void PopulateBattleLogEntryTile(EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
    {
        // The data is assumed to be a PVPBattleLogTileCell, as SortEntries builds it.
        PVPBattleLogTileCell item = _data as PVPBattleLogTileCell;

        if (_go != null)
        {
            PVPBattleLogTileScript lib = _go.GetComponent<PVPBattleLogTileScript>();
            lib.Populate(item.Entry);
        }
    }
    public void OnClickBack()
    {
        CloseScreen();
    }

    public void OnClickOffTab()
    {
        // Clicking the tab that is already active returns early, so the tweens are not replayed.
        if (CurrentTab == BattleLogCurTab.Off) return;
        CurrentTab = BattleLogCurTab.Off;
        ShowOffTab.Play();
        // Populate is deferred until the hide tween finishes, so the list content changes while it
        // is off screen.
        HideList.PlayWithCallback(new EventDelegate.Callback(Populate), true);
        ListHidden = true;
    }
    public void OnClickDefTab()
    {
        if (CurrentTab == BattleLogCurTab.Def) return;
        CurrentTab = BattleLogCurTab.Def;
        ShowDefTab.Play();
        HideList.PlayWithCallback(new EventDelegate.Callback(Populate), true);
        ListHidden = true;
    }
}
#endregion

#region Tile Script
public class PVPBattleLogTileScript : MonoBehaviour
{
    [Header("Battle Log")]
    public WPBattleLogEntry Entry;
    public GameObject WinGroup;
    public GameObject LoseGroup;
    public GameObject FamepointGroup;
    public GameObject WrestlerTilePrefab;
    public GameObject RevengeButton;
    public Text BattleDayTime;
    public Text FamePointDelta;
    public Color RankUpColor;
    public Color RankDownColor;

    [Header("Opponent Info")]
    public Text PlayerName;
    public Text RankPoint;
    public Text Talent;
    public Transform[] SpawnPoints; // max wrestlers per team
    public Image LeagueIcon;

    [Header("User Info")]
    public Text UserRankPoint;
    public Text UserTalent;
    public GameObject UserTalentObject;
    public Transform[] UserSpawnPoints; // max wrestlers per team
    public Image UserLeagueIcon;
    public AudioClip clickSound;

    public void Populate(WPBattleLogEntry entry)
    {
        Entry = entry;

        //Time Handling
        uint timeSencnds = (uint)TFUtils.ServerTimeUtc.UnixTimestamp() - entry.battleTime.UnixTimestamp();
        // Elapsed seconds are server time minus battle time, for example 1000 - 400 = 600. If the
        // battle time is ahead, the uint wraps, the int cast turns it back to a negative number
        // such as -5, and Math.Abs yields 5.
        string seasonShortHand = PlayerInfoScript.BuildSeasonDaysString(Math.Abs((int)timeSencnds));
        if (BattleDayTime != null)
        {
            BattleDayTime.text = String.Format("{0} {1}", seasonShortHand, LORNETIALocalization.Get("!!AGO"));
        }

        //WIN or Lose Check
        WinGroup.SetActive(entry.win);
        LoseGroup.SetActive(!entry.win);

        //Opponent Info
        PlayerName.text = entry.opponent.playerName;

        int talent = 0;
        if (entry.opponent.wrestlerData != null)
        {
            // Reuses the tile already under each spawn point or instantiates one; the opponent's
            // wrestler count must not exceed SpawnPoints' length.
            for (int i = 0; i < entry.opponent.wrestlerData.Length; i++)
            {
                Transform spot = null;
                if (SpawnPoints[i].childCount >= 1)
                {
                    spot = SpawnPoints[i].GetChild(0);
                }
                if (spot == null)
                {
                    spot = SpawnPoints[i].InstantiateAsChild(WrestlerTilePrefab).transform;
                }
                WrestlerTileScript wrestlerTile = spot.GetComponent<WrestlerTileScript>();

                wrestlerTile.TileMode = WrestlerTileMode.MatchMakingDisplayOnly;
                WrestlerItem item = new WrestlerItem(entry.opponent.wrestlerData[i],0,false);
                wrestlerTile.Populate(item);

                talent += item.Talent;
                wrestlerTile.SetLevelGroup(false);
            }
        }

        // The server-reported talent is preferred; the summed tile talent is used only when the
        // server value is not positive.
        if (entry.opponent.talent > 0)
            Talent.text = entry.opponent.talent.ToString();
        else
            Talent.text = talent.ToString();

        string oppLeague = entry.opponent.currentLeagueName;
        // An empty league name is looked up as "Unranked", so a leaderboard entry is always
        // requested.
        if(String.IsNullOrEmpty(oppLeague))
        {
            oppLeague = "Unranked";
        }
        
        PVPLeaderboardData pvpData = PVPLeaderboardDataManager.Instance.GetData(oppLeague, true);

        LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(
            pvpData.IconTexture,
            LeagueIcon
        );
        RankPoint.text = entry.opponentrankpoint.ToString();

        //User Info
        if (UserRankPoint != null)
        {
            UserRankPoint.text = entry.elosnapshot.ToString(); //use to use rank point
        }

        // The user talent object is hidden when the snapshot talent is not positive or when
        // UserTalent is unassigned.
        if (UserTalent != null && entry.totalplayertalent > 0)
            UserTalent.text = entry.totalplayertalent.ToString();
        else if (UserTalentObject != null)
            UserTalentObject.SetActive(false);

        //LEAGUE CHECK
        string playerLeague = entry.currentLeagueName;
        if (String.IsNullOrEmpty(playerLeague))
        {
            playerLeague = "Unranked";
        }
        PVPLeaderboardData pvpUserData = PVPLeaderboardDataManager.Instance.GetData(playerLeague, true);

        LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(
            pvpUserData.IconTexture,
            UserLeagueIcon
        );
        
        
        // Without recorded user wrestlers, every user spawn point gets an empty secret-mode tile
        // with its lock status set to false.
        if (entry.wrestlers != null && entry.wrestlers.Length > 0)
        {
            for (int i = 0; i < entry.wrestlers.Length; i++)
            {
                Transform slot = null;
                if (UserSpawnPoints[i].childCount >= 1)
                {
                    slot = UserSpawnPoints[i].GetChild(0);
                }
                if (slot == null)
                {
                    slot = UserSpawnPoints[i].InstantiateAsChild(WrestlerTilePrefab).transform;
                }
                WrestlerTileScript wrestlerTile = slot.GetComponent<WrestlerTileScript>();

                string w = entry.wrestlers[i];
                wrestlerTile.TileMode = WrestlerTileMode.MatchMakingDisplayOnly;
                WrestlerItem item = new WrestlerItem(w);
                wrestlerTile.Populate(item);
                wrestlerTile.SetLevelGroup(false);
            }
        }
        else
        {
            for (int i = 0; i < UserSpawnPoints.Length; i++)
            {
                Transform slot = null;
                if (UserSpawnPoints[i].childCount >= 1)
                {
                    slot = UserSpawnPoints[i].GetChild(0);
                }
                if (slot == null)
                {
                    slot = UserSpawnPoints[i].InstantiateAsChild(WrestlerTilePrefab).transform;
                }
                WrestlerTileScript wrestlerTile = slot.GetComponent<WrestlerTileScript>();
                wrestlerTile.mWrestlerStatus = WrestlerDisplayStatus.Empty;
                wrestlerTile.TileMode = WrestlerTileMode.RosterInventorySecret;
                wrestlerTile.Populate(null);
                wrestlerTile.SetLockStatus(false);
            }
        }

        //FAMEPOINT DELTA
        if (FamePointDelta != null)
        {
            // Zero counts as a drop: +12 is shown as "+12" in the up color, while 0 or -8 appear
            // unsigned in the down color.
            if (entry.rankpointdelta > 0)
            {
                FamePointDelta.color = RankUpColor;
                FamePointDelta.text = "+" + entry.rankpointdelta.ToString();
            }
            else
            {
                FamePointDelta.color = RankDownColor;
                FamePointDelta.text = entry.rankpointdelta.ToString();
            }
        }



        this.UpdateRevengeButtonStatus(entry);
    }

    private void UpdateRevengeButtonStatus(WPBattleLogEntry entry)
    {
        // The revenge button shows only for entries carrying a revengeId.
        this.RevengeButton.SetActive(!string.IsNullOrEmpty(entry.revengeId));
    }

    public void OnClickRevenge()
    {
        Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(this.clickSound);

        TFServerOp op = Multiplayer.Multiplayer.RequestRevenge(Singleton<SessionManager>.Instance.theSession, Entry.revengeId, new MessageCallback(delegate(bool success, Dictionary<string, object> payloadDict)
        {
            if (!success)
            {
                // may no longer be valid
                return;
            }
            // A successful reply still pushes nothing unless the hub has a RevengeOpponent set.
            if (Singleton<PVPHubController>.Instance.RevengeOpponent == null)
            {
                return;
            }
            Singleton<PlayerInfoScript>.Instance.StateData.RevengeEntry = Entry;
            Singleton<PlayerInfoScript>.Instance.StateData.PVPOpponent = Singleton<PVPHubController>.Instance.RevengeOpponent;
            Singleton<PVPHubController>.Instance.SelectedOpponent = null;
            Entry.opponent.elo = Entry.elosnapshot; //Set elo snapshot because someone could've joined the league and gotten a completely arbitrary rank. So spoofing the the elo on the opponent would mess up the matchmaking.
            
            UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
            info.Add("opponent", Singleton<PVPHubController>.Instance.RevengeOpponent);
            info.Add("revenge", Entry);
            Singleton<UIManager>.Instance.QueuePush("frontEnd_pvp_offensive", info);
            
        }));
        // The block for the MATCH_REVENGE message is registered before the op executes, so its
        // reply is waited for.
        Singleton<ICMultiplayer>.Instance.BlockTillMessage(ICMPMessageType.MATCH_REVENGE, null, op);
        op.Execute();
    }

    public void OnClickBack()
    {
        // Pops the top screen through the UI manager queue with false, rather than closing a
        // screen directly.
        Singleton<UIManager>.Instance.QueuePop(false);
    }
}
#endregion 
