/*
 * Drives the move-management screen for one wrestler. SetWrestler picks the wrestler, and Populate
 * builds a scrollable list of mini tiles for each innate move from the current rarity up to the
 * evolution maximum, plus one slot tile per equip root, and shows the wrestler's name, title and
 * portrait. Selection is kept as two indices, mSelectedMove into the mini-tile list and
 * mSelectedSlot into the slot tiles, with -1 meaning none. Click handlers set one index and clear
 * the other, UpdateSelectedCursor fills in the matching other side, and RefreshOverlay shows the
 * chosen move's details. In PrepDisplay mode, moves of the current form can be dragged onto slots,
 * which writes the equip change to the player's save data and redraws the slots.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.UI;

public class MoveManagementController : Singleton<MoveManagementController>
{
	public UITweenController ShowTween;
	public UITweenController HideTween;
	[SerializeField]
	private Transform mMoveNodeRoot;
	[SerializeField]
	GameObject[] mEquipTileRoots;

	/// <summary>
	/// One tile per entry of mEquipTileRoots, in the same order; null means the next Populate must
	/// rebuild them, which SetWrestler forces when the wrestler changes.
	/// </summary>
	MoveTileScript[] mEquipedTiles;

	[SerializeField]
	UnityEngine.UI.Button mUpgrade;

	[SerializeField]
	UnityEngine.UI.Text mTextTitle;
	[SerializeField]
	UnityEngine.UI.Text mTextDesc;
	[SerializeField]
	UnityEngine.UI.Text mTextCostValue;	
	[SerializeField]
	UnityEngine.UI.Text mTextEquip;
	[SerializeField]
	UnityEngine.UI.Text mTextMoveLevel;
	[SerializeField]
	UnityEngine.UI.Image mGemCostImage;

	[SerializeField]
	GameObject mMoveTilePrefab;
	[SerializeField]
	GameObject mMoveMiniTilePrefab;

	/// <summary>
	/// Slot whose tile previews the reference move in Roster mode; nothing here moves it from 0.
	/// </summary>
	int mCurrentFocusSlot = 0;

	[SerializeField]
	Image FrameBanner;
	[SerializeField]
	Image FrameBannerFG;

	[SerializeField]
	private MoveTileMode mMode = MoveTileMode.Roster;

	[SerializeField]
	LORNETIAText mSSSubtitle;
	[SerializeField]
	LORNETIAText mSSName;
	[SerializeField]
	Image mSSImage;

	/// <summary>
	/// Index into mMoveTileList and the parallel mAbilities, or -1 for none.
	/// </summary>
	int mSelectedMove = -1;
	/// <summary>
	/// Index into mEquipedTiles, or -1 for none; when both indices are set, RefreshOverlay shows
	/// the slot's move.
	/// </summary>
	int mSelectedSlot = -1;

	/// <summary>
	/// Filled in step with mMoveTileList, so index i names the same move in both; UpdateEquipedIcon
	/// and OnClickTrain rely on that.
	/// </summary>
	List<AbilityItem> mAbilities;
	WrestlerItem mWrestler;

	public RectTransform mScrollerRect;

	/// <summary>
	/// Tier of the current form, used to look up a move's max level.
	/// </summary>
	WrestlerTier mTier = WrestlerTier.Gold;

	List<MoveMiniTileScript> mMoveTileList = new List<MoveMiniTileScript>();

	bool mIsInitDone = false;

	public void PlayShowTween()
	{
		ShowTween.Play();
	}

	/// <summary>
	/// Resets selection to the mode's default: Roster starts on the first listed move with no slot,
	/// PrepDisplay on the first slot with no move.
	/// </summary>
	void Init()
	{
		switch (mMode)
		{
		case MoveTileMode.Roster:
			{
				mSelectedMove = 0;
				mSelectedSlot = -1;
			}
			break;
		case MoveTileMode.PrepDisplay:
			{
				mSelectedMove = -1;
				mSelectedSlot = 0;
			}
			break;
		}
	}

	public void SetWrestler(WrestlerItem _w)
	{
		// Dropping the slot tiles on a wrestler change makes the next Populate recreate them for
		// the new wrestler; the same wrestler keeps the existing ones.
		if (_w != mWrestler)
			mEquipedTiles = null;
		mWrestler = _w;
	}

	/// <summary>
	/// With _UpdateSelection false the current indices are kept and highlights are not redrawn
	/// here, though RefreshOverlay still runs at the end.
	/// </summary>
	public void Populate(bool _UpdateSelection = true)
	{
		if (_UpdateSelection)
		{
			Init();
		}

		int ssMaxRarity = mWrestler.GetEvoMaxRarity();

		mAbilities = new List<AbilityItem>();

		mTier = mWrestler.Form.Tier;

		mMoveNodeRoot.DestroyAllChildren();
		mMoveTileList.Clear();

		// loopStart and loopEnd both equal the current rarity, so only the first pass of the
		// rarity loop reads mWrestler itself; higher rarities load a new WrestlerItem by ID.
		int loopStart = mWrestler.Form.Rarity;
		int loopEnd = mWrestler.Form.Rarity;
		// In Move Management and Replacement, Display All Moves From Evo
		if (ssMaxRarity < loopStart)
			ssMaxRarity = loopStart;

		// abilityIdx carries over between rarities so each higher form is scanned only from after
		// the last move taken. Example: if the current form adds moves at indices 0 to 2,
		// abilityIdx ends at 2, the check after the inner loop lifts it to 3, and the next rarity
		// starts at index 3.
		int abilityIdx = 0;

		for (int currRarity = loopStart; currRarity <= ssMaxRarity; currRarity ++)
		{
			string currentId = mWrestler.GetWrestlerIDWithSSGroupTierRarity(currRarity, mWrestler.StartedTier);
			WrestlerItem currWFrom = null;
			if (loopEnd == currRarity)
				currWFrom = mWrestler;
			else
				currWFrom = new WrestlerItem(currentId);

			bool isCurrentForm = currRarity == mWrestler.Form.Rarity;
			int countBefore = mAbilities.Count;
			
			for (int i=abilityIdx; i<currWFrom.InnateCards.Length; i++)
			{
				if (currWFrom.InnateCards[i] == null)
					continue;

				// Moves already listed from a lower rarity are skipped, so each appears once in
				// the list.
				if (mAbilities.Contains(currWFrom.InnateCards[i]))
					continue;

				mAbilities.Add(currWFrom.InnateCards[i]);
				abilityIdx = i;

				GameObject newTileObject = mMoveNodeRoot.InstantiateAsChild(mMoveMiniTilePrefab);
				MoveMiniTileScript spawnedTile = newTileObject.GetComponent<MoveMiniTileScript>();
				spawnedTile.Populate(currWFrom.InnateCards[i]);
				spawnedTile.SetEquipStatus(Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.IsCardEquiped(currWFrom.InnateCards[i], mWrestler));

				// mSelectedMove is a tile-list index: the tile just added is the last of mAbilities.
				if (mSelectedMove == mAbilities.Count - 1)
				{
					spawnedTile.SetSelectStatus(true);
				}

				// Only moves of the current form are clickable and, in PrepDisplay, draggable;
				// moves that need a higher rarity get the locked handler and a message with that
				// rarity put in place of <rarity>.
				if (isCurrentForm)
				{
					switch (mMode)
					{
					case MoveTileMode.PrepDisplay:
						TileDragHandler handler = spawnedTile.gameObject.AddComponent<TileDragHandler>();
						
						if (handler != null)
						{
							handler.IsDraggable = true;
							handler.OnBackToListCallback = OnFailToEquip;
							handler.OnBeginDragCallback = OnBeginDragCallback;
						}
						break;
					default:
						break;
					}
					
					spawnedTile.SetOnClickCallback(OnMiniTileClick);
					spawnedTile.SetLockedStatus(false);
				}
				else
				{
					spawnedTile.SetOnClickCallback(OnMiniLockedTileClick);
					spawnedTile.SetLockedStatus(true);
					string temp = LORNETIALocalization.Get("!!MOVE_LOCKED");
					spawnedTile.LockedDescription = temp.Replace("<rarity>", currRarity.ToString());
				}

				mMoveTileList.Add(spawnedTile);
			}	

			if (mAbilities.Count > countBefore)
				abilityIdx += 1;
		}

		{
			// Copies level and XP from the wrestler's own innate cards onto any listed move with
			// the same Form.ID, so moves taken from other forms show the wrestler's progress.
			for (int i=0; i<mWrestler.InnateCards.Length; i++)
			{
				if (mWrestler.InnateCards[i] == null)
					continue;

				AbilityItem aFromList = mAbilities.Find(m => (m.Form.ID == mWrestler.InnateCards[i].Form.ID));

				if (aFromList != null)
				{
					aFromList.AbilityLevel = mWrestler.InnateCards[i].AbilityLevel;
					aFromList.TotalXP = mWrestler.InnateCards[i].TotalXP;
				}
			}

		}

		// Scroller width grows 80 per move less 160; for example 6 moves give 480 - 160 = 320.
		float extraBuffer = 80f;
		float scrollerWidth = extraBuffer * mAbilities.Count - 160;
		mScrollerRect.SetWidth(scrollerWidth);

		// setup move grids
		if (mEquipedTiles == null)
		{
			// Slot tiles are built once per wrestler: each root is cleared, gets a new tile wired
			// to the click and hover handlers, shows the matching AbilitySet entry if any, and
			// gets a drop target whose ID is the slot index read by OnDraggedToEquip.
			mEquipedTiles = new MoveTileScript[mEquipTileRoots.Length];

			for (int i=0; i<mEquipedTiles.Length; i++)
			{
				mEquipTileRoots[i].transform.DestroyAllChildren();

				var spawnedObject = mEquipTileRoots[i].InstantiateAsChild(mMoveTilePrefab);

				mEquipedTiles[i] = spawnedObject.GetComponent<MoveTileScript>();
				mEquipedTiles[i].CardType = MoveCardType.PrepDisplay;
				mEquipedTiles[i].SetOnClickCallback(OnEquipedTileClick);
				mEquipedTiles[i].OnPointerEnterCallback = OnPointerEnter;
				mEquipedTiles[i].OnPointerExitCallback = OnPointerExit;
				mEquipedTiles[i].Wrestler = mWrestler;

				if (mWrestler.AbilitySet[i] != null)
				{
					mEquipedTiles[i].Populate(mWrestler.AbilitySet[i],0);
				}

				TileDropTargetSlot dropTarget = mEquipedTiles[i].gameObject.GetComponent<TileDropTargetSlot>();
				
				if (dropTarget == null)
				{
					dropTarget = mEquipedTiles[i].gameObject.AddComponent<TileDropTargetSlot>();
					
					if (dropTarget != null)
					{
						dropTarget.ID = i;
						dropTarget.OnDroppedToTargetCallback = OnDraggedToEquip;
					}
				}
			}
		}

		if (mSSName != null)
		{
			mSSName.text = mWrestler.Form.Name;
		}

		if (mSSSubtitle != null)
		{
			mSSSubtitle.text = mWrestler.Form.Title;
			
			// The subtitle colour follows the gem colour of the first innate card when there is
			// one.
			if (mWrestler.InnateCards[0] != null)
			{
				mSSSubtitle.color = mWrestler.InnateCards[0].Form.GetGemColor();
			}
		}

		if (mSSImage != null)
		{
			mSSImage.sprite = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(mWrestler.Form.PortraitTexture, typeof(Sprite) ) as Sprite;
		}

		switch (mMode)
		{
		case MoveTileMode.Roster:
			{
				// A kept index can exceed a shorter list after the wrestler changes, so it falls
				// back to the first tile; replaying the click then finds its slot and fills the
				// overlay.
				if (mSelectedMove >= mMoveTileList.Count)
				{
					mSelectedMove = 0;
					mMoveTileList[mSelectedMove].SetSelectStatus(true);
				}

				if( mSelectedMove >= 0 )
					OnMiniTileClick( mMoveTileList[mSelectedMove] );
			}
			break;
		case MoveTileMode.PrepDisplay:
			{
				// Replaying a click on the selected slot highlights the matching list tile and
				// fills the overlay.
				if (mSelectedSlot >= 0)
					OnEquipedTileClick(mEquipedTiles[mSelectedSlot]);
			}
			break;
		}

		if (_UpdateSelection)
		{
			UpdateSelectedCursor();
		}

		RefreshOverlay();
	}

	/// <summary>
	/// Called when a dragged tile is not dropped on a slot: re-enables raycasts on it and returns
	/// it to where the drag started.
	/// </summary>
	private void OnFailToEquip(GameObject go)
	{
		CanvasGroup group = go.gameObject.GetComponent<CanvasGroup>();
		
		if (group != null)
		{
			group.blocksRaycasts = true;
		}
		
		TileDragHandler handler = go.gameObject.GetComponent<TileDragHandler>();
		
		if (handler != null)
		{
			go.transform.position = handler.StartPosition;
		}
	}
	
	/// <summary>
	/// Starting a drag selects the dragged tile, so the overlay shows the move being dragged.
	/// </summary>
	private void OnBeginDragCallback(GameObject _item)
	{
		MoveMiniTileScript mmostc = _item.GetComponent<MoveMiniTileScript>();
		
		if (mmostc != null)
		{
			OnMiniTileClick(mmostc);
		}
	}
	
	/// <summary>
	/// Equips the dragged move into the target slot. If the move is already equipped elsewhere the
	/// two slots swap: moving A from slot 0 onto slot 2 holding B clears both, puts B in slot 0,
	/// then A in slot 2. Dropping a move on its own slot does nothing.
	/// </summary>
	private void OnDraggedToEquip(GameObject _target, GameObject _item)
	{
		TileDropTargetSlot tdts = _target.GetComponent<TileDropTargetSlot>();
		MoveTileScript target = _target.GetComponent<MoveTileScript>();
		MoveMiniTileScript item = _item.GetComponent<MoveMiniTileScript>();

		int targetId = tdts.ID;

		bool isCardEquiped = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.IsCardEquiped(item.mAbility, mWrestler);
		int fromSlotIdx = -1;

		if (isCardEquiped)
		{
			fromSlotIdx = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetEquipedSlotForCard(item.mAbility, mWrestler);

			if (targetId == fromSlotIdx)
			{
				// do nothing
				return;
			}

			// The target's move is read before the unequip calls so the displaced move can be put
			// in the source slot.
			AbilityItem tempAbility = mWrestler.AbilitySet[targetId];
			Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.UnequipCardOnSlot(fromSlotIdx, mWrestler);
			Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.UnequipCardOnSlot(targetId, mWrestler);
			Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.EquipCard(tempAbility, fromSlotIdx, mWrestler);
		}

		Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.EquipCard(item.mAbility, targetId, mWrestler);

		// The target slot becomes selected; mSelectedMove still holds the tile chosen at drag
		// start, so both sides stay highlighted.
		mSelectedSlot = tdts.ID;
		UpdateSelectedCursor();
		UpdateEquipedIcon();
		RefreshOverlay();
	}

	/// <summary>
	/// While a tile is dragged, hovering a slot highlights it as the drop spot; leaving it redraws
	/// highlights from the stored selection.
	/// </summary>
	public void OnPointerEnter(MoveTileScript _tile)
	{
		if (TileDragHandler.ItemBeingDragged != null)
		{
			int slot = mEquipedTiles.IndexOf(_tile);
			mEquipedTiles[slot].SetSelectedStatus(true);
		}
	}

	public void OnPointerExit(MoveTileScript _tile)
	{
		if (TileDragHandler.ItemBeingDragged != null)
		{
			UpdateSelectedCursor();
		}		
	}

	public void MenuInitializeFunc()
	{

	}

	public void MenuShowFunc()
	{
		// Opening the menu rebuilds everything and resets the selection to the mode's default.
		Populate();
	}

	public void MenuHideFunc()
	{

	}

	/// <summary>
	/// Fills in whichever index is unset from the one that is set, by matching Form.ID between the
	/// selected move and the slot contents; if several match the last wins, and with no match the
	/// index stays -1. Then redraws the highlight on every slot and list tile.
	/// </summary>
	void UpdateSelectedCursor()
	{
		// Update Selection
		if (mSelectedSlot < 0 && mSelectedMove >= 0)
		{
			for (int i=0; i<mEquipedTiles.Length; i++)
			{
				if (mEquipedTiles[i].AItem != null && mEquipedTiles[i].AItem.Form.ID == mMoveTileList[mSelectedMove].mAbility.Form.ID)
				{
					mSelectedSlot = i;
				}
			}
		}
		else if (mSelectedMove < 0 && mSelectedSlot >= 0)
		{
			for (int i=0; i<mMoveTileList.Count; i++)
			{
				if (mEquipedTiles[mSelectedSlot].AItem != null && mMoveTileList[i].mAbility.Form.ID == mEquipedTiles[mSelectedSlot].AItem.Form.ID)
				{
					mSelectedMove = i;
				}
			}
		}

		for (int i=0; i<mEquipedTiles.Length; i++)
		{
			mEquipedTiles[i].SetSelectedStatus(mSelectedSlot == i);
		}
		for (int i=0; i<mMoveTileList.Count; i++)
		{
			mMoveTileList[i].SetSelectStatus(mSelectedMove == i);
		}
	}

	/// <summary>
	/// Re-reads equip state from save data for each listed move, using mAbilities[i] as the move of
	/// tile i.
	/// </summary>
	void UpdateEquipedIcon()
	{
		for (int i=0; i<mMoveTileList.Count; i++)
		{
			if (mMoveTileList[i].mAbility == null)
				continue;

			bool isEquiped = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.IsCardEquiped(mAbilities[i], mWrestler);
			mMoveTileList[i].SetEquipStatus(isEquiped);
		}
	}

	public void OnMiniTileClick(MoveMiniTileScript tile)
	{
		// Clearing the slot lets UpdateSelectedCursor pick the slot, if any, that holds this move.
		mSelectedMove = mMoveTileList.IndexOf(tile);
		mSelectedSlot = -1;

		UpdateSelectedCursor();

		for (int i=0; i<mMoveTileList.Count; i++)
		{
			if (i == mSelectedMove)
				continue;

			mMoveTileList[i].SetSelectStatus(false);
		}

		RefreshOverlay();
	}

	/// <summary>
	/// Locked tiles do not stay selected; the popup body is the rarity message set in Populate.
	/// </summary>
	public void OnMiniLockedTileClick(MoveMiniTileScript tile)
	{
		tile.SetSelectStatus(false);
		Singleton<SimplePopupController>.Instance.ShowMessage(LORNETIALocalization.Get("!!MOVE_LOCKED_TITLE"), tile.LockedDescription);
	}

	public void OnEquipedTileClick(MoveTileScript tile)
	{
		// Clearing the move lets UpdateSelectedCursor highlight the list tile of this slot's move;
		// an empty slot leaves no move selected and RefreshOverlay returns early.
		mSelectedSlot = mEquipedTiles.IndexOf(tile);
		mSelectedMove = -1;

		UpdateSelectedCursor();
		
		RefreshOverlay();
	}

	public void RefreshOverlay()
	{
		// The slot's move overrides the list move when both indices are set; with nothing to show,
		// the overlay is left as it was.
		AbilityItem refAbility = null;
		
		if (mSelectedMove >= 0)
		{
			refAbility = mMoveTileList[mSelectedMove].mAbility;
		}
		
		if (mSelectedSlot >= 0)
		{
			refAbility = mEquipedTiles[mSelectedSlot].AItem;
		}

		if (refAbility == null)
			return;
		
		switch (mMode)
		{
		case MoveTileMode.Roster:
			{
				// Roster mode reuses the focus slot tile as a display-only preview of the
				// reference move.
				if( mEquipedTiles[mCurrentFocusSlot] != null )
				{
					mEquipedTiles[mCurrentFocusSlot].CardType = MoveCardType.DisplayOnly;

					mEquipedTiles[mCurrentFocusSlot].Populate( refAbility, -1 );
				}
			}
			break;
		case MoveTileMode.PrepDisplay:
			{
				// PrepDisplay redraws every slot from the wrestler's AbilitySet, picking up equip
				// changes.
				for (int i=0; i<mEquipedTiles.Length; i++)
				{
					AbilityItem item = mWrestler.AbilitySet[i];

					mEquipedTiles[i].Populate(item, i);
					mEquipedTiles[i].CardType = MoveCardType.PrepDisplay;
				}
			}
			break;
		}

		// The reference is read again because the slot tiles were just repopulated, and a selected
		// slot's AItem may now differ.
		if (mSelectedMove >= 0)
		{
			refAbility = mMoveTileList[mSelectedMove].mAbility;
		}
		if (mSelectedSlot >= 0)
		{
			refAbility = mEquipedTiles[mSelectedSlot].AItem;
		}

		if (refAbility.Form != null)
		{
			mTextTitle.text 		= refAbility.Form.Name + " " + LORNETIALocalization.Get("!!LV") + refAbility.AbilityLevel;
			mTextDesc.text 			= refAbility.GetParsedDescription();
			// The shown cost is Cost1 after BoostController applies the form's reduction.
			mTextCostValue.text 	= Singleton<BoostController>.Instance.ApplyAbilityCostReduce( mWrestler.Form, refAbility.Cost1 ).ToString();
			mTextMoveLevel.text 	= "(" +LORNETIALocalization.Get("!!MAX_LV")+" "+refAbility.AbilityMaxLevel(mTier) + ")";

			mGemCostImage.sprite 	= Singleton<SharedSpritesHolder>.Instance.GetGemSprite(refAbility.Form.CType);

			Singleton<MoveUpgradeController>.Instance.StartColorBannerTween(FrameBannerFG, FrameBannerFG.color, refAbility.Form.GetGemColor());
			Singleton<MoveUpgradeController>.Instance.StartColorBannerTween(FrameBanner, FrameBanner.color, refAbility.Form.GetGemColor());
		}
	}

	public void RefreshOverlayForAll()
	{
		MoveTileScript[] spawnedScripts = gameObject.GetComponentsInChildren<MoveTileScript>();

		foreach( var script in spawnedScripts )
		{
			script.RefreshOverlay();
		}
	}

	public void OnClickBack()
	{
		Singleton<BottomMenuController>.Instance.BackToAboveLayerMenu();
	}

	/// <summary>
	/// Indexes mAbilities with mSelectedMove, so a list move must be selected. A move at max level
	/// for the tier shows an error; otherwise the upgrade screen gets the move and wrestler, and
	/// the upgrade menu paired with the current management menu opens, while any other current menu
	/// opens nothing.
	/// </summary>
	public void OnClickTrain()
	{
		if( mAbilities[ mSelectedMove ].IsAtMaxLevel(mTier) == true )
		{
			string strTitle = LORNETIALocalization.Get("!!Err_Ability_Max_Level_Title");
			string strBody = LORNETIALocalization.Get("!!Err_Ability_Max_Level");
			Singleton<SimplePopupController>.Instance.ShowMessage(strTitle, strBody);
		}
		else
		{
			Singleton<MoveUpgradeController>.Instance.SetUpgradeInformation( mAbilities[ mSelectedMove ], mWrestler );
			MenuType currentMenu = Singleton<BottomMenuController>.Instance.GetCurrentMenu();

			switch (currentMenu)
			{
			case MenuType.Move_Management:
				Singleton<BottomMenuController>.Instance.ShowSingleMenu(MenuType.Move_Upgrade);
				break;

			case MenuType.Move_Management_OffensiveSS:
				Singleton<BottomMenuController>.Instance.ShowSingleMenu(MenuType.Move_Upgrade_OffensiveSS);
				break;

			case MenuType.Move_Management_PvE:
				Singleton<BottomMenuController>.Instance.ShowSingleMenu(MenuType.Move_Upgrade_PvE);
				break;
			case MenuType.Move_Management_PvP:
				Singleton<BottomMenuController>.Instance.ShowSingleMenu(MenuType.Move_Upgrade_PvP);
				break;
			case MenuType.Move_Management_DefensiveSS:
				Singleton<BottomMenuController>.Instance.ShowSingleMenu(MenuType.Move_Upgrade_DefensiveSS);
				break;
			case MenuType.Move_Management_PvE_Mission_NoTour:
				Singleton<BottomMenuController>.Instance.ShowSingleMenu(MenuType.Move_Upgrade_PvE_Mission_NoTour);
				break;
			}
		}
	}
}
