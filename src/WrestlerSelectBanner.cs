/*
 * Shows the player's wrestlers in a scroller that can be opened in one of several select modes.
 * Open stores the mode and the selection context, moves the scroller under that mode's root and
 * rebuilds the list. The scroller then calls PopulateWrestlerTile for each cell, which sets the
 * tile mode and the lock state from the stored context. Close clears the static active banner at
 * once, but mActive only clears when the hide tween's callback runs. The first banner to wake
 * becomes the static default.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;
using System.Linq;

public class WrestlerSelectBanner : MonoBehaviour
{
	/// <summary>
	/// Each mode's integer value (Roster 0 to None 4) indexes mBannerRoots, mShowTweens,
	/// mHideTweens and SortButtons, so those arrays need an entry for every mode passed to Open.
	/// </summary>
	public enum SelecMode
	{
		Roster,
		BattlePrep,
		PvP_Offense,
		PvP_Defense,
		None
	}

	public delegate void CallbackDelegate();

	SelecMode mMode = SelecMode.Roster;
	WrestlerSelectBanner.CallbackDelegate OnOpenCallback;
	WrestlerSelectBanner.CallbackDelegate OnCloseCallback;
	List<GameObject> mWrestlerTileObjects = new List<GameObject>();
	[SerializeField] ScrollerController mScrollController;
	[SerializeField] Transform SortButton;
	WrestlerItem mSelectedWrestler;
	/// <summary>
	/// Group ID of the wrestler passed to Open; tiles in the same group get locked in BattlePrep
	/// and both PvP modes.
	/// </summary>
	string mSSGroupToBlock;
	/// <summary>
	/// Passed to CanHeFightThisMatch; a tile is locked when its wrestler fails that check.
	/// </summary>
	string mSSStableRequirement;

	[SerializeField] UITweenController[] mShowTweens;
	[SerializeField] UITweenController[] mHideTweens;
	[SerializeField] Transform[] SortButtons;

	[SerializeField] UITweenController mShowTweenInStatsMenu;
	[SerializeField] UITweenController mHideTweenInStatsMenu;
	[SerializeField] RectTransform mScrollerRect;
	[SerializeField] GameObject mBattlePrepBackgroundRoot;
	[SerializeField] RectTransform[] mBannerRoots;
	[SerializeField] RectTransform mScrollerMain;

	/// <summary>
	/// Set by Open and cleared at the start of Close, while mActive stays true until the hide tween
	/// finishes.
	/// </summary>
	static WrestlerSelectBanner mActiveBanner;
	bool mActive = false;

	public static WrestlerSelectBanner GetDefaultBanner()
	{
		return mDefaultBanner;
	}
	static WrestlerSelectBanner mDefaultBanner = null;


	public static WrestlerSelectBanner GetCurrentActiveBanner()
	{
		return mActiveBanner;
	}

	public bool IsActive
	{
		get
		{
			return mActive;
		}
	}

	// Use this for initialization
	void Awake()
	{
		// Only the first banner to wake is kept; later instances never replace it.
		if (mDefaultBanner == null)
		{
			mDefaultBanner = this;
		}
	}

	void Update()
	{
		if (!Singleton<SessionManager>.Instance.IsReady())
		{
			return;
		}
	}

	public void Open(SelecMode _mode = SelecMode.Roster, CallbackDelegate _open = null, CallbackDelegate _close = null, WrestlerItem _selected_wrestler = null, string _required_stable_group = null)
	{
		// These fields are reset before the list is rebuilt because the lock check reads them
		// whenever a cell populates.
		mSSGroupToBlock = null;
		mSSStableRequirement = _required_stable_group;
		mSelectedWrestler = _selected_wrestler;
		if (mSelectedWrestler != null)
		{
			mSSGroupToBlock = mSelectedWrestler.Form.GroupID;
		}
		mActiveBanner = this;
		mActive = true;
		OnOpenCallback = _open;
		OnCloseCallback = _close;
		mMode = _mode;
		// Passing false keeps the scroller's local layout values instead of its world position
		// under the new parent.
		mScrollerMain.SetParent((RectTransform) mBannerRoots[((int) mMode)], false);
		if (mShowTweens[((int) mMode)] != null)
		{
			mShowTweens[((int) mMode)].Play();
		}
		PopulateWrestlerList();
		RectTransform rt = mScrollController.GetContainerRoot.GetComponent<RectTransform>();
		// The chosen button is passed to the sort popup as its anchor.
		SortButton = SortButtons[((int) mMode)];
		switch (mMode)
		{
			case SelecMode.BattlePrep:
			{
				if (mBattlePrepBackgroundRoot != null)
				{
					mBattlePrepBackgroundRoot.SetActive(true);
				}
				break;
			}
			default:
			{
				if (mBattlePrepBackgroundRoot != null)
				{
					mBattlePrepBackgroundRoot.SetActive(false);
				}
				break;
			}
		}
		if (OnOpenCallback != null)
		{
			OnOpenCallback();
		}
		// Set after the open callback, so each open starts at the top of the list.
		mScrollController.myScroller.ScrollPosition = 0f;
	}

	public void Close()
	{
		mActiveBanner = null;
		// If there is no hide tween for the mode, or it is already playing, no callback runs and
		// mActive stays true.
		if (mActive)
		{
			if (mHideTweens[((int) mMode)] != null && !mHideTweens[((int) mMode)].AnyTweenPlaying())
			{
				mHideTweens[((int) mMode)].PlayWithCallback(new EventDelegate.Callback(this.HideTweenCallback), true);
			}
		}
		// The forced call skips the chat check and always closes the sort popup.
		OnClickSortButton(true);
		if (OnCloseCallback != null)
		{
			OnCloseCallback();
		}
		switch (mMode)
		{
			case SelecMode.Roster:
				break;
			// Only BattlePrep notifies another controller when the banner closes.
			case SelecMode.BattlePrep:
				Singleton<PVEPrepScreenController>.Instance.WrestlerSelectBannerClosed();
				break;
			case SelecMode.PvP_Offense:
				break;
			case SelecMode.PvP_Defense:
				break;
		}
	}
	
	public void HideTweenCallback()
	{
		mActive = false;
	}

	public void RefreshWrestlerList()
	{
		PopulateWrestlerList();
	}

	public void RefreshWrestlerTile(WrestlerItem _wrestler)
	{
		if (_wrestler != null)
		{
			UpdateWrestlerTile(_wrestler);
		}
	}

	void PopulateWrestlerList()
	{
		// Sorting first makes the cell order follow the sorted wrestler order.
		Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SortWrestlerInventory();
		// There is one cell per inventory slot. For example, 50 slots and 32 wrestlers give 18
		// empty cells, and wrestlers beyond the slot count are not listed.
		WrestlerTileCell[] temp = new WrestlerTileCell[Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.WrestlerInventorySpace];
		for (int i = 0; i < temp.Length; i++)
		{
			WrestlerTileCell temp_Tile = new WrestlerTileCell();
			if (i >= Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers.Count)
			{
				temp_Tile.wrester = null;
			}
			else
			{
				temp_Tile.wrester = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers[i];
			}
			// The scroller calls this when a cell view needs its data.
			temp_Tile.DataPopulateCallback = PopulateWrestlerTile;
			temp[i] = temp_Tile;
		}
		mScrollController.SetData(temp);
		mScrollController.Reset();
	}
	
	void UpdateWrestlerTile(WrestlerItem _wrestler)
	{
		GameObject temp_ContainerRoot = mScrollController.GetContainerRoot;
		// Passing true also searches inactive tiles. Only tiles that currently exist are updated,
		// matched by UniqueId.
		WrestlerTileScript[] temp_Tiles = temp_ContainerRoot.GetComponentsInChildren<WrestlerTileScript>(true);
		foreach (WrestlerTileScript temp_Tile in temp_Tiles)
		{
			if (temp_Tile.Wrestler == null)
			{
				continue;
			}
			if (temp_Tile.Wrestler.Form == null)
			{
				continue;
			}
			if (temp_Tile.Wrestler.UniqueId == _wrestler.UniqueId)
			{
				temp_Tile.Populate(_wrestler, this);
			}
		}
	}
	
	public void SetWrestlerLockState(WrestlerTileScript _tile, WrestlerTileCell _data)
	{
		bool temp_lock = false;
		// For a missing wrestler or form, SetLockStatus is not called, so the tile keeps whatever
		// lock state it had before.
		if (_data.wrester == null)
		{
			return;
		}
		if (_data.wrester.Form == null)
		{
			return;
		}
		if (mSSGroupToBlock != null && _data.wrester.Form.GroupID == mSSGroupToBlock)
		{
			switch (mMode)
			{
			case SelecMode.BattlePrep:
				temp_lock = true;
				break;
			case SelecMode.PvP_Offense:
				temp_lock = true;
				break;
			case SelecMode.PvP_Defense:
				temp_lock = true;
				break;
			}
		}
		if (!temp_lock)
		{
			// A tile already locked by group skips the stable check; otherwise it locks when the
			// wrestler cannot fight under mSSStableRequirement.
			temp_lock = !_data.wrester.CanHeFightThisMatch(mSSStableRequirement);
		}
		_tile.SetLockStatus(temp_lock);
	}
	
	public void PopulateWrestlerTile(EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
	{
		WrestlerTileCell temp_Data = _data as WrestlerTileCell;
		if (_go != null)
		{
			WrestlerTileScript temp_Script = _go.GetComponent<WrestlerTileScript>();
			if (temp_Script != null)
			{
				if (temp_Data.wrester != null)
				{
					// Roster mode never runs the lock check.
					switch (mMode)
					{
						case SelecMode.Roster:
						{
							temp_Script.TileMode = WrestlerTileMode.RosterMain;
							break;
						}
						case SelecMode.BattlePrep:
						{
							temp_Script.TileMode = WrestlerTileMode.PrepScreenWrestlerSelect;
							SetWrestlerLockState(temp_Script, temp_Data);
							break;
						}
						case SelecMode.PvP_Offense:
						{
							temp_Script.TileMode = WrestlerTileMode.OffensiveSSWrestlerSelect;
							SetWrestlerLockState(temp_Script, temp_Data);
							break;
						}
						case SelecMode.PvP_Defense:
						{
							temp_Script.TileMode = WrestlerTileMode.DefensiveSSWrestlerSelect;
							SetWrestlerLockState(temp_Script, temp_Data);
							break;
						}
					}
				}
				else
				{
					// An empty slot stays a roster tile in Roster mode and uses tile mode None in
					// every other mode.
					switch (mMode)
					{
					case SelecMode.Roster:
						temp_Script.TileMode = WrestlerTileMode.RosterMain;
						break;
					default:
						temp_Script.TileMode = WrestlerTileMode.None;
						break;
					}
				}
				// Runs for both filled and empty slots, so Populate also receives a null wrestler.
				temp_Script.Populate(temp_Data.wrester, this);
			}
		}
	}

	public void OnClickBack()
	{
		Close();
	}

	public GameObject GetWrestlerCell(string _id)
	{
		GameObject temp_ContainerRoot = mScrollController.GetContainerRoot;
		WrestlerTileScript[] temp_Tiles = temp_ContainerRoot.GetComponentsInChildren<WrestlerTileScript>(true);
		foreach (WrestlerTileScript temp_Tile in temp_Tiles)
		{
			if (temp_Tile.Wrestler == null || temp_Tile.Wrestler.Form == null)
			{
				continue;
			}
			// Matches on Form.ID rather than UniqueId and returns the first tile found, or null if
			// none matches.
			if (temp_Tile.Wrestler.Form.ID == _id)
			{
				return temp_Tile.gameObject;
			}
		}
		return null;
	}
	
	public void CurrentWrestlerRefresh()
	{
		GameObject temp_ContainerRoot = mScrollController.GetContainerRoot;
		WrestlerTileScript[] temp_Tiles = temp_ContainerRoot.GetComponentsInChildren<WrestlerTileScript>(true);
		foreach (WrestlerTileScript temp_Tile in temp_Tiles)
		{
			if (temp_Tile.Wrestler != null)
			{
				// Repopulates each existing tile with its own wrestler, for example after the
				// wrestlers' data changes.
				temp_Tile.Populate(temp_Tile.Wrestler, this);
			}
		}
	}

	public void TemporaryHideInStatsMenu()
	{
		mHideTweenInStatsMenu.Play();
	}

	public void ShowFromTemporaryHideInStatsMenu()
	{
		mShowTweenInStatsMenu.Play();
	}

	public void OnClickSortButton(bool forceClose = false)
	{
		if (!forceClose)
		{
			// Clicks are ignored while the chat menu is open, unless the call is forced.
			if (Singleton<BottomMenuController>.Instance.IsChatMenuActive())
			{
				return;
			}
		}
		if (Singleton<SortPopupController>.Instance.SortMenuOpen || forceClose)
		{
			Singleton<SortPopupController>.Instance.OnClickClose();
		}
		else
		{
			// The popup gets PopulateWrestlerList as its callback, so that callback rebuilds the
			// list in the new sort order.
			Singleton<SortPopupController>.Instance.Show(SortPopupController.Category.Wrestler, SortButton, PopulateWrestlerList);
		}
	}
}
