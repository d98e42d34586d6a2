/*
 * Builds two scrolling grids from the save data, one for the player's wrestlers and one for their
 * posters, with a panel that toggles between them. Populate registers this instance in the static
 * FullViewController, rebuilds both cell lists and hands them to the scrollers. It then starts a
 * coroutine that keeps both ScrollRects enabled until their motion settles, and afterwards leaves
 * only the one for DisplayMode enabled. Each cell carries a callback that fills in its tile
 * GameObject when the scroller shows it. The serialized arrays are indexed by Mode values, so each
 * needs at least Mode_Num entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class RosterFullViewController : MonoBehaviour
{
	/// <summary>
	/// Values double as indexes into mPanelTween, mScrollers, mScrollRects and mTextTitles.
	/// Mode_Num is the count (2), used as a loop bound and as the wrap-around modulus in
	/// OnClickPanel.
	/// </summary>
	public enum Mode
	{
		Roster 	= 0,
		Poster	= 1,

		Mode_Num,
	}
	
	[SerializeField] private UITweenController[] mPanelTween;

	[SerializeField] private ScrollerController[] mScrollers;
	[SerializeField] private ScrollRect[] mScrollRects;
	[SerializeField] private LORNETIAText[] mTextTitles;
	[SerializeField] private Transform mSortButton;

	/// <summary>
	/// Set in Populate, so it refers to the most recently populated instance.
	/// </summary>
	public static RosterFullViewController FullViewController = null;

	private WrestlerItem mCurrentWrestler;

	private Mode DisplayMode;

	private List<PosterTileCell> mPosterList = new List<PosterTileCell>();
	private List<WrestlerTileCell> mWrestlerList = new List<WrestlerTileCell>();

	public void MenuInitializeFunc()
	{
	}

	public void MenuShowFunc()
	{
		Populate();
	}

	public void RefreshList()
	{
		Populate();
	}

	public void MenuHideFunc()
	{
	}

	public void RefreshRoster(bool _keepPosition=false)
	{
		PopulateWrestlerList();

		int _scrollerIdx = (int)Mode.Roster;
		// The list is copied to an array for the scroller. Reset keeps the scroll position only
		// when asked, as ExpandWrestlerInventoruCallback does after a purchase.
		mScrollers[_scrollerIdx].SetData(mWrestlerList.ToArray());
		mScrollers[_scrollerIdx].Reset(_keepPosition);

		StartInitialScrollerSequence();
	}

	public void RefreshPoster()
	{
		PopulatePosterList();

		int _scrollerIdx = (int)Mode.Poster;
		mScrollers[_scrollerIdx].SetData(mPosterList.ToArray());
		mScrollers[_scrollerIdx].Reset(false);

		StartInitialScrollerSequence();
	}

	private void PopulatePosterList()
	{
		PlayerInfoScript.Instance.SaveData.ResourcesData.SortPosterInventory();

		mPosterList.Clear();

		// One cell is made per copy, so a poster held with count 3 yields three separate cells.
		foreach (KeyValuePair<PosterData, int> _pair in PlayerInfoScript.Instance.SaveData.ResourcesData.Posters)
		{
			PosterData _data = _pair.Key;

			for (int j=0; j<_pair.Value;j++)
			{
				PosterTileCell _tile = new PosterTileCell();
				_tile.poster = _data;
				_tile.DataPopulateCallback = PopulatePosterTile;
				mPosterList.Add(_tile);
			}
		}

		// The title shows the localized label followed by the total copy count in yellow, for
		// example 5 when the counts are 3 and 2.
		string _mask = LORNETIALocalization.Get("!!POSTER") + "<size=25><color=#ffff00> {0} </color></size>";
		mTextTitles[(int)Mode.Poster].text = string.Format(_mask, mPosterList.Count);
	}

	private void PopulateWrestlerList()
	{
		PlayerInfoScript.Instance.SaveData.ResourcesData.SortWrestlerInventory();

		mWrestlerList.Clear();

		// This first cell is the "add slots" entry. Its wrestler is built from data entry 0, and
		// Xp -1 is the marker PopulateWrestlerTile checks for to pick AddInventory mode.
		WrestlerTileCell _tempWrestler = new WrestlerTileCell();
		_tempWrestler.wrester = new WrestlerItem(WrestlerDataManager.Instance.GetData(0).ID);
		_tempWrestler.wrester.Xp = -1; // flag for Add item
		_tempWrestler.DataPopulateCallback = PopulateWrestlerTile;
		mWrestlerList.Add(_tempWrestler);

		foreach (WrestlerItem _item in PlayerInfoScript.Instance.SaveData.ResourcesData.Wrestlers)
		{
			_tempWrestler = new WrestlerTileCell();
			_tempWrestler.wrester = _item;
			_tempWrestler.DataPopulateCallback = PopulateWrestlerTile;
			mWrestlerList.Add(_tempWrestler);
		}

		// This count includes the add cell.
		int _actualWrestlerCount = mWrestlerList.Count;

		// Null cells pad the list to the inventory space plus the add cell. With space 10 and 4
		// owned wrestlers, the count is 5 and the total is 11, so 6 empty cells are added.
		int totalAmount = PlayerInfoScript.Instance.SaveData.ResourcesData.WrestlerInventorySpace + 1; // 1 for add button
		for(int i=_actualWrestlerCount; i<totalAmount; i++)
		{
			_tempWrestler = new WrestlerTileCell();
			_tempWrestler.wrester = null;
			_tempWrestler.DataPopulateCallback = PopulateWrestlerTile;
			mWrestlerList.Add(_tempWrestler);
		}

		string _mask = LORNETIALocalization.Get("!!BUTTON_ROSTER") + "<size=25><color=#ffff00> {0}/{1} </color></size>";
		// Subtracting the add cell on both sides, the example above reads 4/10. If owned wrestlers
		// exceed the space, no padding is added and both numbers match.
		mTextTitles[(int)Mode.Roster].text = string.Format(_mask, _actualWrestlerCount-1, mWrestlerList.Count-1); // -1 for Add button always
	}

	public void Populate()
	{
		PlayerInfoScript.Instance.SaveData.PlayerData.ResetPosterStackCounter();

		// Registers this instance before the refreshes, so anything they trigger can reach it.
		FullViewController = this;

		RefreshRoster();
		RefreshPoster();

		StartInitialScrollerSequence();
	}

	private void StartInitialScrollerSequence()
	{
		// Stopping the running wait first means only one settle-check coroutine runs, even though
		// RefreshRoster, RefreshPoster and Populate each restart it.
		if (scrollerlockwait != null) StopCoroutine(scrollerlockwait);
		scrollerlockwait = StartCoroutine(ScrollerLockInitialWaitCoroutine());
	}

	private void SetScrollerInteractibity()
	{
		// Until the tutorial is complete, the enabled states are left as the coroutine set them,
		// with both ScrollRects enabled.
		if (TutorialController.Instance.IsFTUEComplete())
		{
			for (int i=0; i<(int)Mode.Mode_Num; ++i)
			{
				mScrollRects[i].enabled = (int)DisplayMode == i;
			}
		}
	}

	Coroutine scrollerlockwait;
	/// <summary>
	/// Enables both ScrollRects and waits 0.1 s. It then polls every 0.02 s until every
	/// ScrollRect's velocity magnitude is at most 0.1, and only then applies the per-mode
	/// interactivity.
	/// </summary>
	IEnumerator ScrollerLockInitialWaitCoroutine()
	{
		// Lock scroller to avoid a complete mess
		for (int i=0; i<(int)Mode.Mode_Num; ++i)
		{
			mScrollRects[i].enabled = true;
		}
		yield return new WaitForSeconds(0.1f);

		bool done = false;
		while (!done)
		{
			done = true;
			for (int i=0; i<(int)Mode.Mode_Num; ++i)
			{
				if (mScrollRects[i].velocity.magnitude > 0.1f) done = false;
			}
			yield return new WaitForSeconds(0.02f);
		}

		SetScrollerInteractibity();

		scrollerlockwait = null;
	}

	
	private void PopulatePosterTile(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView _cell, ScrollerDataBase _data, GameObject _go)
	{
		PosterTileCell _cellData = _data as PosterTileCell;
		if (_go != null)
		{
			PosterTileScript _tile = _go.GetComponent<PosterTileScript>();
			if (_tile != null)
			{
				// Each poster cell shows a single copy (count 1) in Recruit mode, scaled to a
				// quarter.
				_tile.TileMode = PosterTileMode.Recruit;

				_tile.Populate(_cellData.poster, 1);
				_tile.OnClickCallback = OnClickPoster;
				_tile.Unselect();
				_tile.transform.localScale = new Vector3(0.25f, 0.25f, 1.0f);
			}
		}
	}

	public void OnClickPoster(PosterTileScript _tile)
	{
		// Closes any open sort popup before the poster detail screen opens over this screen.
		OnClickSortButton(true);

		PosterData _data = _tile.Poster;
		PosterManagementController.ShowPosterDetailsPopup(_data);
	}

	public void PopulateWrestlerTile(EnhancedUI.EnhancedScroller.EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
	{
		WrestlerTileCell _cellData = _data as WrestlerTileCell;
		if (_go != null)
		{
			WrestlerTileScript _tile = _go.GetComponent<WrestlerTileScript>();

			if (_tile != null)
			{
				// Xp below zero marks the add cell (AddInventory), a null wrestler is a padding
				// slot (None), and any other wrestler is RosterFullView.
				if (_cellData.wrester != null)
				{
					if (_cellData.wrester.Xp<0)
					{
						_tile.TileMode = WrestlerTileMode.AddInventory;
					}
					else
					{
						_tile.TileMode = WrestlerTileMode.RosterFullView;
					}
				}
				else
				{
					_tile.TileMode = WrestlerTileMode.None;
				}

				_tile.Populate(_cellData.wrester, null);

				// Every tile except the add tile is switched to RosterFullView after Populate, so
				// None only affects how Populate draws the empty slot.
				if (_tile.TileMode != WrestlerTileMode.AddInventory)
				{
					_tile.TileMode = WrestlerTileMode.RosterFullView;
				}
			
				_tile.transform.localScale = new Vector3(1.1f, 1.1f, 1.0f);
			}
		}
	}

	public void OnClickPanel()
	{
		// Advances and wraps the mode: Roster (0) goes to Poster (1), and Poster goes back to 0.
		DisplayMode = (Mode)((int)DisplayMode + 1);
		DisplayMode = (Mode)((int)DisplayMode % (int)Mode.Mode_Num);

		// Input stays locked until PanelTweenCallback runs at the end of the tween.
		InputLock.Lock();
		mPanelTween[(int)DisplayMode].PlayWithCallback(new EventDelegate.Callback(PanelTweenCallback));

		SetScrollerInteractibity();
	}

	void PanelTweenCallback()
	{
		InputLock.Unlock();
	}

	public void PosterPanelOpen()
	{
		// Forcing Roster first makes OnClickPanel always land on Poster.
		DisplayMode = Mode.Roster;
		OnClickPanel();
	}

	public void OnClickBack()
	{
		WrestlerSelectBanner _currentBanner = WrestlerSelectBanner.GetCurrentActiveBanner();
		if (_currentBanner != null)
		{
			_currentBanner.RefreshWrestlerList();
		}
		
		// Closes the sort menu for this view before returning to the previous menu layer.
		BottomMenuController.Instance.HideMenu(MenuType.Sort_RosterInFullView);
		BottomMenuController.Instance.BackToAboveLayerMenu();
	}

	public void OnClickHotRecruit()
	{
		if (DisplayMode == Mode.Roster)
		{
			PosterPanelOpen();
		}
	}

	public void OnClickAddWrestlerInventoryButton()
	{
		// The cost is used in both prompt texts, and the prompt itself fetches it again.
		int cost = PlayerInfoScript.Instance.SaveData.ResourcesData.GetWrestlerInventoryPurchaseCost();

		string _title = string.Format(LORNETIALocalization.Get("!!PURCHASE_SLOTS_MESSAGE_CONFIRM"),
		                              MiscParams.InventorySpacePerPurchase,
		                              cost, 
		                              LORNETIALocalization.Get("!!CURRENCY_HARD"));

		string _notEnoughDesc = string.Format(LORNETIALocalization.Get("!!PURCHASE_SLOTS_INSUFFICENT"), 
		                                      LORNETIALocalization.Get("!!CURRENCY_HARD"), 
		                                      MiscParams.InventorySpacePerPurchase, 
		                                      cost, 
		                                      LORNETIALocalization.Get("!!CURRENCY_HARD"));

		SimplePopupController.Instance.ShowPurchasePrompt(_title, 
		                                                  _notEnoughDesc, 
		                                                  PlayerInfoScript.Instance.SaveData.ResourcesData.GetWrestlerInventoryPurchaseCost(), 
		                                                  ExpandWrestlerInventoruCallback);
	}

	/// <summary>
	/// Runs after a confirmed purchase. The roster is refreshed with its scroll position kept, so
	/// the new slots appear in place.
	/// </summary>
	void ExpandWrestlerInventoruCallback()
	{
		PosterManagementController.Instance.ExpandWrestlerInventory();
		RefreshRoster(true);
	}

	public void OnClickSortButton(bool forceClose=false)
	{
		// forceClose always closes the popup. Otherwise the button toggles it, and when opening it
		// passes the refresh method for the current mode so a new sort order rebuilds that list.
		if (SortPopupController.Instance.SortMenuOpen || forceClose)
		{
			SortPopupController.Instance.OnClickClose();
		}
		else
		{
			switch (DisplayMode) 
			{
			case Mode.Roster:
				SortPopupController.Instance.Show(SortPopupController.Category.Wrestler, mSortButton, RefreshRoster);
				break;
			case Mode.Poster:
				SortPopupController.Instance.Show(SortPopupController.Category.Poster, mSortButton, RefreshPoster);
				break;
			}
		}
	}

	/// <summary>
	/// Finds a tile GameObject for the tutorial, searching inactive children as well. Posters match
	/// by poster ID; in the roster, the id "Empty" picks the first tile with Empty status, and any
	/// other id matches the wrestler's form ID. Returns null when nothing matches.
	/// </summary>
	public GameObject GetTutorialTargetObject(Mode _mode, string _id)
	{
		int _scrollerIdx = (int)_mode;
		GameObject container = mScrollers[_scrollerIdx].myScroller.GetContainerRoot;
		switch (_mode) {
		
		case Mode.Poster: // Poster
		{
			PosterTileScript[] _list = container.GetComponentsInChildren<PosterTileScript>(true);
			for (int i =0 ; i < _list.Length; i++)
			{
				PosterTileScript _tile = _list[i];
				if (_tile.Poster.ID == _id)
				{
					return _tile.gameObject;
				}
			}
		}
			break;
		
		case Mode.Roster: // Wrestler
		{
			WrestlerTileScript[] _list = container.GetComponentsInChildren<WrestlerTileScript>(true);
			if (_id == "Empty")
			{
				for (int i =0 ; i < _list.Length; i++)
				{
					WrestlerTileScript _tile = _list[i];
					if (_tile.mWrestlerStatus == WrestlerDisplayStatus.Empty)
					{
						return _tile.gameObject;
					}
				}
			}
			else
			{
				for (int i =0 ; i < _list.Length; i++)
					{
					WrestlerTileScript _tile = _list[i];
					if(_tile.Wrestler != null)
					{
				  		if (_tile.Wrestler.Form.ID == _id)
				   		{
							return _tile.gameObject;
				    	}
					}
				}
			}
		}
			break;
		}

		return null;
	}

	void Update()
	{
	}
}
