/*
 * Shows the outcome of a gacha pull as a grid of tiles, creating one container prefab under
 * TileGrid for each reward shown. PushRoutine reads the "rewards" and "rewardItems" lists from the
 * screen info and hands them to Populate. Populate builds the tiles and fills the box name and
 * count labels. If any shown item has a poster, it also starts a server refresh of wrestlers and,
 * once FTUE is complete, of color TP. DataRefreshDone is false while that refresh runs and is set
 * again by WrestlerUpdated or PosterUpdated; the Roster and Loot buttons ignore clicks until then.
 * Leaving through either button resets the gacha mode and destroys the tiles.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GachaResultController : UIScreen
{
    List<RewardEntry> mRewardEntries;
    GameObject mRecruitedScreen;

    [Header("Gacha Result")]
    public GameObject TileGrid;
    public GameObject ChildRoot;

    public GameObject GachaContainerPrefab;

    /// <summary>
    /// Static, so it is shared by every instance; OnSoldOrRecruited applies the sold and recruited
    /// flags to it and then sets it back to null.
    /// </summary>
    public static GachaContainerTileScript SelectedTile;

    public UnityEngine.UI.Text GachaBoxName;
    public UnityEngine.UI.Text GachaCount;

    /// <summary>
    /// Emptied at the start of each Populate, so RefreshOverlayForAll only touches tiles from the
    /// latest result.
    /// </summary>
    List<GachaContainerTileScript> mTileScripts = new List<GachaContainerTileScript>();
    /// <summary>
    /// Emptied only by ClearGachaResult, which also destroys every object it holds.
    /// </summary>
    List<GameObject> mTileObjects = new List<GameObject>();

    /// <summary>
    /// Starts true so the buttons work when no poster refresh is needed.
    /// </summary>
    bool DataRefreshDone = true;

    public override void Setup()
    {
        // does nothing for now
    }

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        if (info != null)
        {
            if (info.KeyExists("debugTest"))
            {
            }

            // Populate reads rewardItems.Count without a null check, so info carrying "rewards"
            // must also carry "rewardItems".
            List<RewardEntry> rewards = info.TryGet<List<RewardEntry>>("rewards");
            List<RewardItem> rewardItems = info.TryGet<List<RewardItem>>("rewardItems");
            if (rewards != null)
            {
                Populate(rewards, rewardItems);
            }
        }

        return base.PushRoutine(info);
    }

    public void Populate(List<RewardEntry> entries, List<RewardItem> rewardItems)
    {
        bool showPoster = false;
        DataRefreshDone = true;
        mTileScripts.Clear();

        mRewardEntries = entries;
        // A non-empty rewardItems list drives the tiles; otherwise they come straight from the
        // reward entries. The count label uses the entries in both cases.
        if (rewardItems.Count > 0)
        {
            var combiningItems = new List<RewardItem>();
            // Moves every item that has an extra entry into combiningItems. The i-- after RemoveAt
            // keeps the loop on the element that shifted down. For example, with [A(extra), B], A
            // is removed at i = 0, i becomes -1 and then 0, so B is still checked.
            for (int i = 0; i < rewardItems.Count; i++)
            {
                if (rewardItems[i].ExtraRewardEntry != null)
                {
                    combiningItems.Add(rewardItems[i]);
                    rewardItems.RemoveAt(i);
                    i--;
                }
            }

            // Combined items are laid out first, each as its main tile followed directly by its
            // extra tile, before any plain items.
            foreach (var combiningItem in combiningItems)
            {
                GameObject newTileObj = TileGrid.InstantiateAsChild(GachaContainerPrefab);
                newTileObj.ChangeLayer(TileGrid.gameObject.layer);
                GachaContainerTileScript newTile = newTileObj.GetComponent<GachaContainerTileScript>();
                newTile.Populate(combiningItem.MainRewardEntry, PosterTileMode.PosterReveal, false);
                newTile.RevealContent(false);
                mTileObjects.Add(newTileObj);
                mTileScripts.Add(newTile);
                if (!showPoster && combiningItem.MainRewardEntry.ItemRewarded.Poster != null)
                {
                    showPoster = true;
                }

                if(combiningItem.ExtraRewardEntry != null)
                {
                    GameObject newTileObj2 = TileGrid.InstantiateAsChild(GachaContainerPrefab);
                    newTileObj2.ChangeLayer(TileGrid.gameObject.layer);
                    GachaContainerTileScript newTile2 = newTileObj2.GetComponent<GachaContainerTileScript>();
                    newTile2.Populate(combiningItem.ExtraRewardEntry, PosterTileMode.PosterReveal, false);
                    newTile2.RevealContent(false);
                    mTileObjects.Add(newTileObj2);
                    mTileScripts.Add(newTile2);

                    // When the extra reward is a skin, the skin tile is repositioned and shows its
                    // background and plus icon, and the main tile's poster shows its frame, so the
                    // two tiles read as a group.
                    if(combiningItem.ExtraRewardEntry.ItemRewarded.ItemType == InventoryItemType.Skin)
                    {                        
                        newTile2.SetTileSpawnPointPosition();
                        newTile2.mTileObj.GetComponentInChildren<SkinTileScript>().ShowBackgroundAndPlusIconWhenGrouping();
                        newTile.mTileObj.GetComponentInChildren<PosterTileScript>().ShowBackgroundFrame();
                    }
                }
            }

            foreach (var rewardItem in rewardItems)
            {
                GameObject newTileObj = TileGrid.InstantiateAsChild(GachaContainerPrefab);
                newTileObj.ChangeLayer(TileGrid.gameObject.layer);
                GachaContainerTileScript newTile = newTileObj.GetComponent<GachaContainerTileScript>();

                RewardEntry reward = rewardItem.MainRewardEntry;
                // An item with no main entry gets no Populate call and is not added to either
                // list.
                if (reward != null)
                {
                    // This changes PosterUsage on the shared ItemRewarded object before the tile
                    // is populated, so the tile shows the TP usage.
                    if(rewardItem.IsDuplicatedMainRewardEntry)
                    {
                        reward.ItemRewarded.PosterUsage = PosterUsageType.TP;
                    }

                    newTile.Populate(reward, PosterTileMode.PosterReveal, false);
                    newTile.RevealContent(false);
                    mTileObjects.Add(newTileObj);
                    mTileScripts.Add(newTile);
                    if (!showPoster && reward.ItemRewarded.Poster != null)
                    {
                        showPoster = true;
                    }                    
                }
            }
        }
        else
        {

            foreach (RewardEntry reward in mRewardEntries)
            {
                GameObject newTileObj = TileGrid.InstantiateAsChild(GachaContainerPrefab);
                newTileObj.ChangeLayer(TileGrid.gameObject.layer);
                GachaContainerTileScript newTile = newTileObj.GetComponent<GachaContainerTileScript>();

                newTile.Populate(reward, PosterTileMode.PosterReveal, false);
                newTile.RevealContent(false);
                mTileObjects.Add(newTileObj);
                mTileScripts.Add(newTile);
                if (!showPoster && reward.ItemRewarded.Poster != null)
                {
                    showPoster = true;
                }
            }
        }

        GachaBoxName.text = LORNETIALocalization.Get(GachaSequenceController.Instance.GetCurrentGachaEvent().Event.Name);
        // Shows the entry count on both sides, e.g. 10 entries gives "10/10".
        GachaCount.text = mRewardEntries.Count.ToString() + "/" + mRewardEntries.Count.ToString();

        if (showPoster)
        {
            // Locks the buttons until the refresh chain started here reaches WrestlerUpdated on
            // failure or PosterUpdated.
            DataRefreshDone = false;
            TFServerOp operation = Multiplayer.Multiplayer.GetWrestlers(SessionManager.Instance.theSession, WrestlerUpdated);
            ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_WRESTLERS, null, operation);
            operation.Execute();
        }
    }

    /// <summary>
    /// Second step of the refresh. On success after FTUE it requests color TP with PosterUpdated as
    /// the callback; before FTUE it calls PosterUpdated directly. On failure it only unlocks the
    /// buttons.
    /// </summary>
    void WrestlerUpdated(bool success, Dictionary<string, object> dict)
    {
        if (success)
        {
            if (TutorialController.Instance.IsFTUEComplete())
            {
                TFServerOp operation = Multiplayer.Multiplayer.GetAllColorTP(SessionManager.Instance.theSession, PosterUpdated);
                ICMultiplayer.Instance.BlockTillMessage(ICMPMessageType.GET_ALL_COLOR_TP, null, operation);
                operation.Execute();
            }
            else
            {
                PosterUpdated(success, dict);
            }
        }
        else
        {
            DataRefreshDone = true;
        }
    }

    /// <summary>
    /// Ignores success, so the buttons unlock even if the color TP request failed.
    /// </summary>
    void PosterUpdated(bool success, Dictionary<string, object> dict)
    {
        DataRefreshDone = true;
    }

    /// <summary>
    /// mTileScripts keeps its entries until the next Populate clears it.
    /// </summary>
    public void ClearGachaResult() {
        for (int i = 0; i < mTileObjects.Count; i++) {
            GameObject tileObj = mTileObjects[i];
            Destroy(tileObj);
        }
        mTileObjects.Clear();
    }

    public void RefreshOverlayForAll() {
        foreach (GachaContainerTileScript tileScript in mTileScripts) {
            tileScript.RefreshOverlay();
        }
    }

    /// <summary>
    /// Does nothing when no tile is selected. Both flags are overwritten, so a flag not passed
    /// resets to false. All overlays are then refreshed before the selection is cleared.
    /// </summary>
    public void OnSoldOrRecruited(bool isSold = false, bool isReruited = false) {
        if (SelectedTile == null) {
            return;
        }
        SelectedTile.IsSold = isSold;
        SelectedTile.IsRecruited = isReruited;
        RefreshOverlayForAll();
        SelectedTile = null;
    }

    /// <summary>
    /// Shared by both exit buttons: resets the gacha mode to None and destroys the result tiles.
    /// </summary>
    public void MenuHideFunc() {
        GachaSequenceController.Instance.GachaMode = GachaModeEnum.None;
        ClearGachaResult();
    }

    /// <summary>
    /// Ignores the click while a poster refresh is still pending.
    /// </summary>
    public void OnClickRosterButton() {
        if (!DataRefreshDone)
        {
            return;
        }
        MenuHideFunc();
        BottomMenuController.Instance.OnClickButton(MenuType.Roster);
    }

    /// <summary>
    /// Same guard as the roster button; on success it closes this screen instead of switching
    /// menus.
    /// </summary>
    public void OnClickLootButton() {
        if (!DataRefreshDone)
        {
            return;
        }
        MenuHideFunc();
        CloseScreen();
    }

}
