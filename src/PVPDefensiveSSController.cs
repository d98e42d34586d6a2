/*
 * Edits the player's PVP defensive superstar lineup in a working copy of the saved list. The Book
 * button stores a 1-based SelectedSlot and opens the roster screen in defense-select mode. It
 * passes along the wrestler in the other slot to exclude and the current form ID.
 * SetSelectedDefensiveSS writes a chosen wrestler into that slot, padding the list with nulls if
 * needed, and repopulates. OnClickSet with confirmation writes the working list into save data and
 * saves. The back path refreshes the hub panel and calls OnClickSet(false), which leaves save data
 * untouched and only refreshes PVP hub data when a multiplayer name exists.
 */
using System;
using EnhancedUI.EnhancedScroller;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PVPDefensiveSSController : UIScreen
{
    [Header("Defensive SS Controlelr")]
    public UITweenController ShowTween;
    public UITweenController HideTween;
    public UITweenController SuperstarOneHealthAnimation;
    public UITweenController SuperstarTwoHealthAnimation;
    public UnityEngine.UI.GridLayoutGroup TileGrid;
    
    public GameObject WrestlerTilePrefab;
    public Text TotalTalentValue;
    
    public GameObject LinkListGroup;
    public GameObject LinkTilePrefab;
    
    private int SelectedSlot;
    private List<WrestlerItem> DefensiveSS;
    public override void Setup()
    {
    }

    public override System.Collections.IEnumerator PushRoutine(UIScreen.ScreenInfo info)
    {
        // Copying the list means edits here do not reach the saved lineup until OnClickSet writes
        // them back.
        DefensiveSS = new List<WrestlerItem>(Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.DefensiveSS);
        
        // When info is supplied, the slots are not populated here; the debugTest branch does
        // nothing.
        if (info != null)
        {
            if (info.KeyExists("debugTest"))
            {
            }
        }
        else
        {
            Populate();
        }

        
        return base.PushRoutine(info);
    }
    

    public void Populate()
    {
        // Passing true includes inactive slot objects, so hidden slots are filled as well.
        PVEPrepScreenWrestlerSlot[] wrestlerslot = GetComponentsInChildren<PVEPrepScreenWrestlerSlot>(true);
        
        int TotalTalent = 0;
        for (int i = 0; i < wrestlerslot.Length; i++)
        {
            // Slots past the end of the list are shown empty, and null entries add no talent. For
            // example, [A(50), null] over three slots gives a total of 50 and two empty slots.
            if (i < DefensiveSS.Count)
            {
                WrestlerItem ssData = DefensiveSS[i];
                wrestlerslot[i].SlotMode = WrestlerSlotMode.DefensiveSS;
                
                wrestlerslot[i].Populate(ssData, false);
                if (ssData != null)
                {
                    TotalTalent += ssData.Talent;
                }
            }
            else
            {
                wrestlerslot[i].SlotMode = WrestlerSlotMode.DefensiveSS;
                wrestlerslot[i].Populate(null, false);
            }
        }
        
        TotalTalentValue.text = TotalTalent.ToString();
        
        
        // Link bonuses are computed from StateData's player and opponent wrestlers, not from the
        // working defensive list.
        LinkBonusController.Instance.UpdateLinkBonuses(Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers, Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers);
    }
    
    public void OnClickManage(int slot)
    {
        // Here slot is a 0-based list index; slots with no list entry open nothing.
        if (slot >= DefensiveSS.Count)
        {
            return;
        }
        
        UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
        info.Add("wrestler", DefensiveSS[slot]);
        Singleton<UIManager>.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_roster_move_default"), info);
    }
    
    public void HideWrestlerList()
    {
        PVEPrepScreenWrestlerSlot[] wrestlerslot = GetComponentsInChildren<PVEPrepScreenWrestlerSlot>(true);
        for (int i = 0; i < wrestlerslot.Length; i++)
        {
            if (wrestlerslot[i].FadeBlackGroup != null)
            {
                wrestlerslot[i].FadeBlackGroup.SetActive(false);
            }
        }
    }
    
    
    public void RefreshOverlayForAll()
    {
        WrestlerTileScript[] allWrestler = TileGrid.GetComponentsInChildren<WrestlerTileScript>();
        foreach(WrestlerTileScript wrestler in allWrestler)
        {
            wrestler.RefreshOverlay();
        }
    }
    
    public void OnBookButtonPressed(int slot)
    {
        SelectedSlot = slot;
        // Slot 1 excludes the wrestler at index 1 and slot 2 excludes the one at index 0, so the
        // same wrestler cannot fill both slots.
        WrestlerItem excludeSs = GetWrestlerGroupToExclude(DefensiveSS, slot);
        
        
        UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
        info.Add("Mode", RosterInventoryController.MenuMode.PVP_DefenseSelect.ToString());
        info.Add("ExcludeSS", excludeSs);
        
        // slot is 1-based for booking, so the current wrestler of slot 1 is at index 0.
        int associatedSlot = slot - 1;
        if (DefensiveSS.Count > associatedSlot)
        {
            if (DefensiveSS[associatedSlot] != null)
            {
                info.Add("Current", DefensiveSS[associatedSlot].Form.ID);
            }
        }
        
        
        Singleton<UIManager>.Instance.QueuePush(UIPrefabs.GetPrefab<UIScreen>("frontEnd_roster_default"), info);
    }
    
    /// <summary>
    /// The count checks keep the lookups in range: an empty list or a missing or null partner
    /// yields null, and any slot other than 1 or 2 also yields null.
    /// </summary>
    public WrestlerItem GetWrestlerGroupToExclude(List<WrestlerItem> wrestlers, int _slot)
    {
        switch (_slot)
        {
            case 1:
                if (wrestlers.Count >= 2)
                {
                    if (wrestlers[1] != null)
                    {
                    return wrestlers[1];
                    }
                }
                return null;
            case 2:
                if (wrestlers.Count >= 1)
                {
                    if (wrestlers[0] != null)
                    {
                        return wrestlers[0];
                    }
                }
                return null;
            default:
                return null;
        }
    }
    
    public void OnClickBack()
    {
        MenuHideFunc();
        CloseScreen();
    }

    public override void Back()
    {
        OnClickBack();
    }
    
    public void MenuHideFunc()
    {
        PVPHubPanel pvpReveal = UIManager.Instance.TryGetScreen<PVPHubPanel>();
        if (pvpReveal != null)
        {
            pvpReveal.PopulateHubPanel();
        }
      
        // false skips writing the working list, so edits made without pressing Set are not saved.
        OnClickSet(false);
    }
    
    public void OnClickSet(bool showConfirm = true)
    {
        if(showConfirm)
        {
            // Writes each entry back at its own index; save slots past the working list's length
            // are not touched.
            for (int i = 0; i < DefensiveSS.Count; i++)
            {
                Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.SetDefensiveSS(DefensiveSS[i], i);
            }
            
            Singleton<PlayerInfoScript>.Instance.SaveWP();
        }
        
        if(!String.IsNullOrEmpty(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.MultiplayerPlayerName))
        {
            Singleton<PVPHubController>.Instance.SetPVPData(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.MultiplayerPlayerName, true, showConfirm);  //Don't request session if not logged in.
        }
    }
    
    public void AnimateSlotOneHealth()
    {
        if (SuperstarOneHealthAnimation != null)
        {
            SuperstarOneHealthAnimation.Play();
        }
    }
    
    public void AnimateSlotTwoHealth()
    {
        if (SuperstarTwoHealthAnimation != null)
        {
            SuperstarTwoHealthAnimation.Play();
        }
    }
    
    public void SetSelectedDefensiveSS(WrestlerItem wrestler)
    {
        // Pads the list so index SelectedSlot-1 exists. For example, SelectedSlot 2 on an empty
        // list adds two nulls, then index 1 is set. SelectedSlot must be at least 1, as
        // OnBookButtonPressed sets it.
        while (DefensiveSS.Count < SelectedSlot)
        {
            DefensiveSS.Add(null);
        }
        
        DefensiveSS[(SelectedSlot - 1)] = wrestler;
        Populate();
    }
}
