/*
 * Builds the inventory category menu: the first push creates one tile per InventoryType value
 * under MenuGrid, skipping Consumables while UIManager's Consumable_r11_Active flag is off, and
 * subscribes to each tile's click. Later pushes and every OnFocus only refresh tile counts and
 * replay the enter tweens. A click queues the grid screen for that category, and isClicked, reset
 * in OnFocus, lets one click through per focus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InventoryMenuScript : UIScreen
{
	private bool isClicked = false;

    [Header("Inventory Menu")]
    public VerticalLayoutGroup MenuGrid;
    public GameObject MenuItemPrefab;
    
    private List<InventoryMenuTileScript> mInvMenuTiles = new List<InventoryMenuTileScript>();

    public override void Setup()
    {
        if (MenuItemPrefab != null)
        {
            MenuItemPrefab = LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(MenuItemPrefab) as GameObject;
        }
    }

    public override IEnumerator PushRoutine(ScreenInfo info)
    {
        // Tiles persist across pushes, so only the first push creates them and subscribes
        // OnClickItem, which keeps tiles and handlers from being duplicated.
        if (mInvMenuTiles.Count == 0)
        {
            foreach (InventoryType invType in Enum.GetValues(typeof(InventoryType)))
            {
                // check consumable
                if (!UIManager.Instance.Consumable_r11_Active && invType == InventoryType.Consumables)
                {
                    continue;
                }

                GameObject tile = MenuGrid.transform.InstantiateAsChild(MenuItemPrefab);
                InventoryMenuTileScript item = tile.GetComponent<InventoryMenuTileScript>();
                item.Populate(invType);
                item.onClick += OnClickItem;
                mInvMenuTiles.Add(item);
            }
        }
        else
        {
            for (int i = 0; i < mInvMenuTiles.Count; ++i)
            {
                if (mInvMenuTiles[i])
                    mInvMenuTiles[i].FocusRefresh();
            }
        }
        StartCoroutine(TweenInTiles());
        // PushRoutine has no yield of its own, so the tile work above runs as soon as it is
        // called, and the caller gets the base routine to step.
        return base.PushRoutine(info);
    }

    public override IEnumerator PopRoutine()
    {
        yield return base.PopRoutine();
    }

    public override void OnFocus()
    {
        base.OnFocus();
        isClicked = false;
        for (int i = 0; i < mInvMenuTiles.Count; ++i)
        {
            if (mInvMenuTiles[i])
                mInvMenuTiles[i].FocusRefresh();
        }
        StartCoroutine(TweenInTiles());
    }

    #region Event Handlers

    private void OnClickItem(InventoryMenuTileScript item)
    {
        // This stops repeated taps from queuing the grid screen more than once until the screen
        // regains focus.
        if (!isClicked)
        {
            isClicked = true;

            ScreenInfo info = new ScreenInfo();
            info.Add("inventoryType", item.inventoryType);
            info.Add("inventoryTitle", item.inventoryTypeText);
            if (item.inventoryType == InventoryType.Posters)
            {
                // Only Posters passes a poster list, fetched at click time.
                info.Add("inventoryData", InventoryPosterData.GetAvailablePosters());
            }

            UIManager.Instance.QueuePush("frontEnd_inventory_grid", info);
        }
    }

    IEnumerator TweenInTiles()
    {
        foreach (var tile in mInvMenuTiles)
        {
            tile.EnterTween.ResetToBeginning();
        }
        // Tiles are reset, then start 0.05 s apart; with four tiles they start at 0.05, 0.10, 0.15
        // and 0.20 s.
        yield return new WaitForSeconds(0.05f);
        foreach (var tile in mInvMenuTiles)
        {
            tile.EnterTween.Play();
            yield return new WaitForSeconds(0.05f);
        }
    }

    IEnumerator TweenOutTiles()
    {
        for (int i = mInvMenuTiles.Count - 1; i >= 0; --i)
        {
            var tile = mInvMenuTiles[i];
            tile.ExitTween.Play();
            yield return new WaitForSeconds(0.05f);
        }
    }

    #endregion
}
