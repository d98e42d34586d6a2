/*
 * Drives the roster screen. RosterMainController shows the current wrestler's model, refreshes the
 * overlay on each wrestler tile under its grid, and searches the saved posters for skill-up and
 * swap candidates. RosterTrainTabController fills the badge-equip tab. When a wrestler must be
 * shown while FrontEndWrestlerController is still loading a model, a coroutine polls until loading
 * finishes, then writes the wrestler into state slot 0 and spawns it. The badge tab rebuilds
 * itself from the current wrestler each time Populate runs: equip slots first, then equipped
 * badges into those slots, then a filtered list of unequipped badges.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Linq;


/// <summary>
/// Groups the UI references for the compact stats panel; [Serializable] lets Unity show them as one
/// nested block in the inspector.
/// </summary>
[Serializable]
public class WrestlerStatsShort
{
    public GameObject[] RarityStars;
    public Text WrestlerLevel;
    public Image LogoSprite;

    public Text HPValue;
    public Text TalentValue;
}

public class RosterMainController : Singleton<RosterMainController>
{
    public UITweenController ShowTween;
    public UITweenController RecruitButtonShowTween;
    public UITweenController RecruitButtonHideTween;
    public UITweenController MovesShowTween;
    public UITweenController MovesHideTween;
    public GameObject RecruitMoveShowButton;
    public GameObject RecruitMoveHideButton;
    public UITweenController ShowRosterListTween;
    public Button ButtonToggleWrestlerList;
    public Button ButtonToggleRecruitList;
    public GridLayoutGroup WrestlerTileGrid;
    public GameObject WrestlerTilePrefab;
    public WrestlerStatsShort WrestlerStats;
    public Transform WrestlerSpawnPoint;


    public GridLayoutGroup PosterTileGrid;
    public GameObject PosterTilePrefab;
    public Sprite[] PosterFrameSprites;
    private PosterData mSelectedPosterToRecruit;

    public Transform SortButton;

    public GameObject MoveTilePrefab;
    public GridLayoutGroup MoveTileGrid;

    public GameObject ClearRecruitButton;

    public void CurrentWrestlerRefresh()
    {
        LoadWrestlerModelAndStats();
    }
    /// <summary>
    /// The wrestler waiting to be spawned and the coroutine waiting for it; both are reset to null
    /// once that spawn has been started.
    /// </summary>
    WrestlerItem mWrestlerToLoading = null;
    Coroutine mWrestlerToLoadCoRoutine = null;

    /// <summary>
    /// Polls every 0.05 seconds until the model loader reports it is done, then stores the wrestler
    /// in state slot _slot and starts spawning it. If LoadWrestlerModelAndStats runs again before
    /// then, this coroutine is stopped and its wrestler is not spawned.
    /// </summary>
    IEnumerator WrestlerToLoadWait(WrestlerItem _witem, int _slot)
    {
        mWrestlerToLoading = _witem;
        while (!FrontEndWrestlerController.Instance.ModelLoadingDone)
        {
            yield return new WaitForSeconds(0.05f);
        }
        PlayerInfoScript.Instance.StateData.PlayerWrestlers[_slot] = mWrestlerToLoading;
        StartCoroutine(FrontEndWrestlerController.Instance.SpawnWrestlerModel(mWrestlerToLoading, _slot, false, false));
        mWrestlerToLoading = null;
        mWrestlerToLoadCoRoutine = null;
    }

    /// <summary>
    /// Shows the current wrestler from save data in slot 0. Any pending wait is stopped first, so
    /// only the latest request reaches the spawn.
    /// </summary>
    public void LoadWrestlerModelAndStats()
    {

        if (mWrestlerToLoadCoRoutine != null)
            StopCoroutine(mWrestlerToLoadCoRoutine);

        WrestlerItem item = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrentWrestler();

       

        // If the loader is idle the model is spawned at once; otherwise the spawn is deferred
        // through WrestlerToLoadWait rather than started while another model is still loading.
        if (FrontEndWrestlerController.Instance.ModelLoadingDone)
        {
            PlayerInfoScript.Instance.StateData.PlayerWrestlers[0] = item;
            StartCoroutine(FrontEndWrestlerController.Instance.SpawnWrestlerModel(item, 0, false, false));
        }
        else
            mWrestlerToLoadCoRoutine = StartCoroutine(WrestlerToLoadWait(item, 0));
      
        // Overlays are refreshed immediately, even when the model spawn is still deferred.
        RefreshOverlayForAll();
    }

    public void RefreshOverlayForAll()
    {
        var tiles = WrestlerTileGrid.GetComponentsInChildren<WrestlerTileScript>();
        foreach (var tile in tiles)
        {
            tile.RefreshOverlay();
        }
    }

    /// <summary>
    /// Returns the first saved poster whose recruit wrestler has the current wrestler's form ID and
    /// whose ability color equals the ability's card type, or null when none matches. Posters are
    /// the keys of the saved Posters dictionary, so each distinct poster is checked once whatever
    /// its count.
    /// </summary>
    public PosterData FindPosterToSkillUpThisCard(AbilityItem ability)
    {
        List<PosterData> posters = PlayerInfoScript.Instance.SaveData.ResourcesData.Posters.Keys.ToList();
        WrestlerItem currentWrestler = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrentWrestler();
        PosterData result = posters.Find(m => m.WrestlerToRecruit != null && m.WrestlerToRecruit.ID == currentWrestler.Form.ID && m.AbilityColor == ability.Form.CType);
        return result;
    }

    /// <summary>
    /// Collects posters exactly one rarity below the target that the player owns at least four of.
    /// Example: for a rarity-3 target, a rarity-2 poster with count 4 qualifies; one with count 3,
    /// or any rarity-1 poster, does not.
    /// </summary>
    public List<PosterData> FindLowPostersToSwap(PosterData targetPoster)
    {
        List<PosterData> posters = PlayerInfoScript.Instance.SaveData.ResourcesData.Posters.Keys.ToList();
        List<PosterData> lowPosters = posters.FindAll(m => m.GetPosterRarity() + 1 == targetPoster.GetPosterRarity());
        List<PosterData> posterSet = new List<PosterData>();
        foreach (PosterData lowPoster in lowPosters)
        {
            if (PlayerInfoScript.Instance.SaveData.ResourcesData.GetPosterCount(lowPoster) >= 4)
                posterSet.Add(lowPoster);
        }
        return posterSet;
    }
}

public class RosterTrainTabController : Singleton<RosterTrainTabController>
{
    public UITweenController ShowTween;
    public Sprite[] SlotBaseSprites;
    /// <summary>
    /// Five equip slots, indexed the same way as the wrestler's BadgeSlotShapes and BadgeSet.
    /// </summary>
    public BadgeTileDropTargetSlot[] BadgeSpawnNodes = new BadgeTileDropTargetSlot[5];
    public HorizontalLayoutGroup TileGrid;
    public GameObject TilePrefab;
    public Image FilterButtonSprite;
    public GameObject EquipVFXPrefab;
    /// <summary>
    /// Shape used to filter the unequipped badge list and to index SlotBaseSprites;
    /// OnToggleFilterBadgeList cycles it through 0 to 5.
    /// </summary>
    public int CurrentDisplayingShape;

    public void PlayShowTween()
    {
        ShowTween.Play();
    }

    public void MenuInitializeFunc()
    {

    }

    public void MenuShowFunc()
    {

    }

    public void MenuHideFunc()
    {

    }

    /// <summary>
    /// Rebuilds the tab in order: configure slots, clear all tiles, spawn equipped badges into
    /// their slots, then fill the list. Equipped tiles get their slot index and IsEquiped set so
    /// drag handling can tell them from list tiles.
    /// </summary>
    public void Populate()
    {
        PopulateEquipSlots();
        ClearGrid();
        WrestlerItem wrestler = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrentWrestler();
        BadgeItem[] equipedBadges = wrestler.BadgeSet;
        for (int i = 0; i < equipedBadges.Length; i++)
        {
            // A null entry is an empty slot and gets no tile.
            if (equipedBadges[i] == null)
                continue;

            GameObject go = BadgeSpawnNodes[i].transform.InstantiateAsChild(TilePrefab);
            BadgeTileScript badgeTile = go.GetComponent<BadgeTileScript>();
            badgeTile.Populate(equipedBadges[i]);
            badgeTile.Slot = i;
            BadgeTileDragHandler dragHandler = badgeTile.GetComponent<BadgeTileDragHandler>();
            dragHandler.IsDraggable = true;
            dragHandler.IsEquiped = true;
        }
        PopulateBadgeList();
    }

    /// <summary>
    /// Shape -1 hides a slot. Other shapes are 1-based: shape 1 uses SlotBaseSprites[0] and stores
    /// 0 as the slot's SlotShape.
    /// </summary>
    void PopulateEquipSlots()
    {
        WrestlerItem wrestler = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrentWrestler();
        for (int i = 0; i < 5; i++)
        {
            int slotShape = wrestler.Form.BadgeSlotShapes[i];
            BadgeSpawnNodes[i].gameObject.SetActive(slotShape == -1 ? false : true);
            if (slotShape != -1)
            {
                BadgeSpawnNodes[i].GetComponent<Image>().sprite = SlotBaseSprites[slotShape - 1];
                BadgeSpawnNodes[i].SlotShape = slotShape - 1;
            }
        }
    }

    /// <summary>
    /// Sets the filter button to the current shape's sprite, then replaces the list with one
    /// draggable tile per unequipped badge of that shape.
    /// </summary>
    void PopulateBadgeList()
    {
        FilterButtonSprite.sprite = SlotBaseSprites[CurrentDisplayingShape];

        TileGrid.transform.DestroyAllChildren();
        List<BadgeItem> unequiped = PlayerInfoScript.Instance.SaveData.ResourcesData.GetAllUnequipedBadges(CurrentDisplayingShape);

        for (int i = 0; i < unequiped.Count; i++)
        {
            GameObject go = TileGrid.transform.InstantiateAsChild(TilePrefab);
            BadgeTileScript badgeTile = go.GetComponent<BadgeTileScript>();
            badgeTile.Populate(unequiped[i]);
            BadgeTileDragHandler dragHandler = go.GetComponent<BadgeTileDragHandler>();
            dragHandler.IsDraggable = true;
        }
    }

    /// <summary>
    /// Destroys the list tiles and the tiles inside every slot node; the nodes themselves stay.
    /// </summary>
    public void ClearGrid()
    {
        TileGrid.transform.DestroyAllChildren();
        for (int i = 0; i < BadgeSpawnNodes.Length; i++)
        {
            BadgeSpawnNodes[i].transform.DestroyAllChildren();
        }
    }

    /// <summary>
    /// Places the equip effect under the particle canvas at the node's x and y, keeping the
    /// effect's own z so its depth on that canvas is unchanged.
    /// </summary>
    public void SpawnEquipFX(Transform node)
    {
        GameObject go = Singleton<ParticleCanvasController>.Instance.VFXSpawnPoint.InstantiateAsChild(EquipVFXPrefab);
        Vector3 pos = node.position;
        pos.z = go.transform.position.z;
        go.transform.position = pos;
    }

    void Update()
    {
    }

    /// <summary>
    /// Advances the filter with wraparound: from 5 it becomes 6 and resets to 0, so shapes 0 to 5
    /// repeat in turn.
    /// </summary>
    public void OnToggleFilterBadgeList()
    {
        CurrentDisplayingShape++;

        if (CurrentDisplayingShape >= 6)
            CurrentDisplayingShape = 0;

        PopulateBadgeList();
    }
}
