/*
 * Shows a wrestler's move cards as mini tiles alongside the equipped-slot tiles, and lets the
 * player select a card, equip or unequip it, drag it onto a slot in PrepDisplay mode, or open the
 * upgrade menu. Selection lives in two indexes: mSelectedMove into mMoveTileList and mSelectedSlot
 * into mEquipedTiles. Picking one sets the other to -1, and UpdateSelectedCursor then infers it by
 * matching ability form IDs. Populate rebuilds the mini tiles on every call but creates the slot
 * tiles only once, and all equip changes go through ResourcesData before the display is refreshed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RosterMoveToggleController : MonoBehaviour
{
	public UITweenController ShowTween;
	public UITweenController HideTween;

	[SerializeField] private Transform mMoveNodeRoot;
	[SerializeField] private GameObject[] mEquipTileRoots;
	[SerializeField] private Button mEquip;
	[SerializeField] private Button mTrain;
	[SerializeField] private Text mTextTitle;
	[SerializeField] private Text mTextDesc;
	[SerializeField] private Text mTextCostValue;
	[SerializeField] private Text mTextEquip;
	[SerializeField] private Text mTextMoveLevel;
	[SerializeField] private Image mGemCostImage;
	[SerializeField] private GameObject mMoveTilePrefab;
	[SerializeField] private GameObject mMoveMiniTilePrefab;
	[SerializeField] private Image	FrameBanner;
	/// <summary>
	/// Roster or PrepDisplay; this chooses the starting selection, whether mini tiles can be
	/// dragged, and how RefreshOverlay fills the slot tiles.
	/// </summary>
	[SerializeField] private MoveTileMode mMode;
	
	// Selected Wrestler
	[SerializeField] private LORNETIAText mSSSubtitle;
	[SerializeField] private LORNETIAText mSSName;
	[SerializeField] private Image mSSImage;

	private MoveTileScript[] mEquipedTiles;
	private int mCurrentFocusSlot;
	private List<MoveMiniTileScript> mMoveTileList = new List<MoveMiniTileScript>();
	private AbilityItem[] mAbilities;
	private WrestlerItem mWrestler;
	private WrestlerTier mTier = WrestlerTier.Gold;
	/// <summary>
	/// -1 means no selection, for this field and the next.
	/// </summary>
	private int mSelectedMove = -1;
	private int mSelectedSlot = -1;
	private bool mIsInitDone;

	public void PlayShowTween()
	{
		ShowTween.Play();
	}

	/// <summary>
	/// Runs once per instance. Roster starts with the first move selected; PrepDisplay starts with
	/// the first slot selected.
	/// </summary>
	private void Init()
	{
		if (mIsInitDone) return;
		mIsInitDone = true;
		switch (mMode) {
		case MoveTileMode.Roster:
			mSelectedMove = 0;
			mSelectedSlot = -1;
			break;
		case MoveTileMode.PrepDisplay:
			mSelectedMove = -1;
			mSelectedSlot = 0;
			break;
		}
	}

	public void Populate(WrestlerItem _wrestler=null)
	{
		if (!mIsInitDone) Init();

		// Falls back to the save's current wrestler when no wrestler is passed in.
		WrestlerItem _wIns = PlayerInfoScript.Instance.SaveData.ResourcesData.GetCurrentWrestler();
		if(_wrestler != null)
		{
			_wIns = _wrestler;
		}
		mWrestler 	= _wIns;
		mAbilities 	= mWrestler.InnateCards;
		mTier 		= mWrestler.Form.Tier;
		
		mMoveNodeRoot.DestroyAllChildren();
		mMoveTileList.Clear();
		
		for(int i=0 ;i<mAbilities.Length; i++)
		{
			// Null abilities get no tile, so a tile's position in mMoveTileList can be lower than
			// its index in mAbilities.
			if (mAbilities[i] == null) continue;
			
			GameObject _go = mMoveNodeRoot.InstantiateAsChild(mMoveMiniTilePrefab);
			MoveMiniTileScript _miniTile = _go.GetComponent<MoveMiniTileScript>();
			_miniTile.Populate(mAbilities[i]);
			_miniTile.SetEquipStatus(PlayerInfoScript.Instance.SaveData.ResourcesData.IsCardEquiped(mAbilities[i], _wIns));
			if (mSelectedMove == i)
			{
				_miniTile.SetSelectStatus(true);
			}

			switch(mMode)
			{
			case MoveTileMode.Roster:
				break;
			case MoveTileMode.PrepDisplay:
				// In PrepDisplay, mini tiles become draggable. A drop outside a slot calls
				// OnFailToEquip, and starting a drag selects the tile.
				TileDragHandler _dragHandler = _miniTile.gameObject.AddComponent<TileDragHandler>() as TileDragHandler;
				if (_dragHandler!=null)
				{
					_dragHandler.IsDraggable = true;
					_dragHandler.OnBackToListCallback = OnFailToEquip;
	                _dragHandler.OnBeginDragCallback = OnBeginDragCallback;
				}
				break;
			}
			_miniTile.SetOnClickCallback(OnMiniTileClick);
			mMoveTileList.Add(_miniTile);
		}
		
		// The equipped tiles are built only on the first Populate. Later calls reuse them, and
		// their drop-slot IDs are set only here.
		if (mEquipedTiles == null)
		{
			mEquipedTiles = new MoveTileScript[mEquipTileRoots.Length];
	
			for(int i=0; i<mEquipedTiles.Length; ++i)
			{
				mEquipTileRoots[i].transform.DestroyAllChildren();
	
				GameObject _go = mEquipTileRoots[i].InstantiateAsChild(mMoveTilePrefab);
				mEquipedTiles[i] = _go.GetComponent<MoveTileScript>();
				mEquipedTiles[i].CardType = MoveCardType.PrepDisplay;
				mEquipedTiles[i].SetOnClickCallback(OnEquipedTileClick); 
				mEquipedTiles[i].OnPointerEnterCallback = OnPointerEnter; 
				mEquipedTiles[i].OnPointerExitCallback = OnPointerExit; 
				mEquipedTiles[i].Wrestler = _wIns;
				if(_wIns.AbilitySet[i] != null)
				{
					mEquipedTiles[i].Populate(_wIns.AbilitySet[i], 0);
				}
				
				TileDropTargetSlot _slot = _go.GetComponent<TileDropTargetSlot>();
				if (_slot == null)
				{
					
					// A drop slot is added only if the prefab lacks one, and only then are its ID
					// and drop callback set.
					_slot = _go.gameObject.AddComponent<TileDropTargetSlot>() as TileDropTargetSlot;
					if (_slot != null)
					{
						_slot.ID = i;
						_slot.OnDroppedToTargetCallback = OnDraggedToEquip;
					}
				}
			}
		}
		else
		{
			// On later calls the existing slot tiles are pointed at the current wrestler and
			// refilled from its AbilitySet.
			for(int i=0; i<mEquipedTiles.Length; ++i)
			{
				mEquipedTiles[i].Wrestler = _wIns;
				mEquipedTiles[i].Populate(_wIns.AbilitySet[i], 0);
			}
		}

		if(mSSName != null)
		{
			mSSName.text = mWrestler.Form.Name;
		}

		if(mSSSubtitle != null)
		{
			mSSSubtitle.text = mWrestler.Form.Title;
			if (mWrestler.InnateCards[0] != null)
			{
				mSSSubtitle.color = mWrestler.InnateCards[0].Form.GetGemColorForText();
			}
		}

		if(mSSImage != null)
		{
			mSSImage.sprite = LORNETIAResourceManager.Instance.LoadResource(mWrestler.Form.PortraitTexture, typeof(Sprite), null) as Sprite;
		}

		switch (mMode)
		{
		case MoveTileMode.Roster:
			// If the selected index is past the end of a rebuilt, shorter list, selection falls
			// back to the first tile.
			if(mSelectedMove >= mMoveTileList.Count)
			{
				mSelectedMove = 0;
				mMoveTileList[mSelectedMove].SetSelectStatus(true);
			}
			// Reapplies the current selection so the overlay shows the newly built tiles.
			if (mSelectedMove>=0) OnMiniTileClick(mMoveTileList[mSelectedMove]);
			break;
		case MoveTileMode.PrepDisplay:
			if (mSelectedSlot>=0) OnEquipedTileClick(mEquipedTiles[mSelectedSlot]);
			break;
		}

		UpdateSelectedCursor();
	}

	private void OnFailToEquip(GameObject go)
	{
		// Restores raycast blocking and moves the tile back to where its drag started.
		CanvasGroup _group = go.gameObject.GetComponent<CanvasGroup>();
		if(_group!=null)
		{
			_group.blocksRaycasts = true;
		}

		TileDragHandler _dragHandler = go.gameObject.GetComponent<TileDragHandler>();
		if (_dragHandler!=null)
		{
			go.transform.position = _dragHandler.StartPosition;
		}
	}

	void OnBeginDragCallback(GameObject _item)
	{
		MoveMiniTileScript _mmts = _item.GetComponent<MoveMiniTileScript>();
		if (_mmts != null)
		{
			OnMiniTileClick(_mmts);
		}
	}

	private void OnDraggedToEquip(GameObject _target, GameObject _item)
	{
		TileDropTargetSlot _slot = _target.GetComponent<TileDropTargetSlot>();

		MoveMiniTileScript _mmts = _item.GetComponent<MoveMiniTileScript>();

		// Dropping a card that is already equipped swaps slots. For example, a card in slot 2
		// dropped on slot 0 holding X clears both slots, equips X into slot 2 and the card into
		// slot 0. Dropping onto its own slot does nothing.
		int _toSlot = _slot.ID;
		bool _isEquipped = PlayerInfoScript.Instance.SaveData.ResourcesData.IsCardEquiped(_mmts.mAbility, mWrestler);
		int _fromSlot = -1;

		if (_isEquipped)
		{
			_fromSlot = PlayerInfoScript.Instance.SaveData.ResourcesData.GetEquipedSlotForCard(_mmts.mAbility, mWrestler);

			// same slot, don't bother
			if (_toSlot == _fromSlot)
			{
				return;
			}

			// otherwise swap
			AbilityItem _originalEquipOfTargetSlot = mWrestler.AbilitySet[_toSlot];
			PlayerInfoScript.Instance.SaveData.ResourcesData.UnequipCardOnSlot(_fromSlot, mWrestler);
			PlayerInfoScript.Instance.SaveData.ResourcesData.UnequipCardOnSlot(_toSlot, mWrestler);

			PlayerInfoScript.Instance.SaveData.ResourcesData.EquipCard(_originalEquipOfTargetSlot, _fromSlot, mWrestler);
		}
		
		// A card that was not equipped is simply equipped into the target slot.
		PlayerInfoScript.Instance.SaveData.ResourcesData.EquipCard(_mmts.mAbility, _toSlot, mWrestler);

		// The drop target becomes the selected slot, and the move index is kept.
		mSelectedSlot = _toSlot;

		UpdateSelectedCursor();
		UpdateEquipedIcon();
		RefreshOverlay();
	}

	public void OnPointerEnter(MoveTileScript _tile)
	{
		if (TileDragHandler.ItemBeingDragged != null)
		{
			// While a drag is under way, hovering a slot highlights it; OnPointerExit restores the
			// real selection.
			int _slot = mEquipedTiles.IndexOf(_tile);
			mEquipedTiles[_slot].SetSelectedStatus(true);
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
	}

	public void MenuHideFunc()
	{
	}

	void UpdateSelectedCursor()
	{
		// When only a move is selected, this finds the slot holding the same ability form ID. The
		// loop does not stop at the first match, so the last matching slot wins. The next branch
		// does the reverse and finds the move tile for a selected slot.
		if (mSelectedSlot < 0 && mSelectedMove >= 0)
		{
			for (int i=0; i<mEquipedTiles.Length; ++i)
			{
				if (mEquipedTiles[i].AItem != null && mEquipedTiles[i].AItem.Form.ID == mMoveTileList[mSelectedMove].mAbility.Form.ID)
				{
					mSelectedSlot = i;
				}
			}
		}
		else if (mSelectedMove < 0 && mSelectedSlot >= 0)
		{
			for (int i=0; i<mMoveTileList.Count; ++i)
			{
				if (mEquipedTiles[mSelectedSlot].AItem != null && mMoveTileList[i].mAbility.Form.ID == mEquipedTiles[mSelectedSlot].AItem.Form.ID)
				{
					mSelectedMove = i;
				}
			}
		}

		// After inference, highlights exactly one slot and one move tile, or none where an index
		// is -1.
		for (int i=0; i<mEquipedTiles.Length; ++i)
		{
			mEquipedTiles[i].SetSelectedStatus(mSelectedSlot == i);
		}
		for (int i=0; i<mMoveTileList.Count; ++i)
		{
			mMoveTileList[i].SetSelectStatus(mSelectedMove == i);
		}
	}

	void UpdateEquipedIcon()
	{
		for (int i=0; i<mMoveTileList.Count; ++i)
		{
			if (mMoveTileList[i].mAbility != null)
			{
				bool isEquip = PlayerInfoScript.Instance.SaveData.ResourcesData.IsCardEquiped(mMoveTileList[i].mAbility, mWrestler);
				mMoveTileList[i].SetEquipStatus(isEquip);
			}
		}
	}

	public void OnMiniTileClick(MoveMiniTileScript tile)
	{
		// IndexOf gives -1 for a tile not in the list, which leaves no move selected.
		mSelectedMove = mMoveTileList.IndexOf(tile);
		mSelectedSlot = -1;
		UpdateSelectedCursor();
		
		for (int i=0; i<mMoveTileList.Count; ++i)
		{
			if (i != mSelectedMove)
			{
				mMoveTileList[i].SetSelectStatus(false);
			}
		}

		RefreshOverlay();
	}
	
	public void OnEquipedTileClick(MoveTileScript tile)
	{
		mSelectedSlot = mEquipedTiles.IndexOf(tile);
		mSelectedMove = -1;
		UpdateSelectedCursor();

		RefreshOverlay();
	}

	public void RefreshOverlay()
	{
		// A selected slot's ability overrides a selected move's, because it is assigned second.
		AbilityItem _ability = null;
		
		if (mSelectedMove >=0)
		{
			_ability = mMoveTileList[mSelectedMove].mAbility;
		}
		if (mSelectedSlot >=0)
		{
			_ability = mEquipedTiles[mSelectedSlot].AItem;
		}

		if (_ability==null) return;

		switch (mMode)
		{
		// In Roster mode, the focus slot tile is turned into a display-only preview of the chosen
		// ability.
		case MoveTileMode.Roster:
			if (mEquipedTiles[mCurrentFocusSlot] != null)
			{
				mEquipedTiles[mCurrentFocusSlot].CardType = MoveCardType.DisplayOnly;
				mEquipedTiles[mCurrentFocusSlot].Populate(_ability, -1);
			}
			break;
		case MoveTileMode.PrepDisplay:
			// In PrepDisplay, every slot tile is refilled from the wrestler's current AbilitySet.
			for(int i=0; i<mEquipedTiles.Length; ++i)
			{
				AbilityItem _equiped = mWrestler.AbilitySet[i];
				mEquipedTiles[i].Populate(_equiped, i);
				mEquipedTiles[i].CardType = MoveCardType.PrepDisplay;
			}
			break;
		}

		// The ability is read again because refilling the slot tiles above can change what the
		// selected slot holds.
		if (mSelectedMove >=0)
		{
			_ability = mMoveTileList[mSelectedMove].mAbility;
		}
		if (mSelectedSlot >=0)
		{
			_ability = mEquipedTiles[mSelectedSlot].AItem;
		}
		
		if(_ability.Form != null)
		{
			mTextTitle.text = _ability.Form.Name;
			mTextDesc.text = _ability.GetParsedDescription();
			// The cost shown is after BoostController's reduction for this wrestler.
			mTextCostValue.text = BoostController.Instance.ApplyAbilityCostReduce(mWrestler.Form, _ability.Cost1).ToString();

			// A maxed ability shows "MAX" in its gem color; otherwise the text reads level/max for
			// this tier in white.
			if(_ability.IsAtMaxLevel(mTier))
			{
				mTextMoveLevel.text = LORNETIALocalization.Get("!!LV") + " MAX";
				mTextMoveLevel.color = _ability.Form.GetGemColorForText();
			}
			else
			{
				mTextMoveLevel.text = LORNETIALocalization.Get("!!LV") + _ability.AbilityLevel + "/" + _ability.AbilityMaxLevel(mTier);
				mTextMoveLevel.color = Color.white;
			}

			mGemCostImage.sprite = SharedSpritesHolder.Instance.GetGemSprite(_ability.Form.CType);
			
			MoveUpgradeController.Instance.StartColorBannerTween(FrameBanner, FrameBanner.color, _ability.Form.GetGemColor() );
		}

		switch (mMode)
		{
		case MoveTileMode.Roster:
			// In Roster mode the button label follows the selected mini tile: Unequip when it is
			// equipped, Equip when it is not.
			if (mMoveTileList[mSelectedMove].EquipStatus)
			{
				mTextEquip.text = LORNETIALocalization.Get("!!BTN_UNEQUIP");
			}
			else
			{
				mTextEquip.text = LORNETIALocalization.Get("!!BTN_EQUIP");
			}

			break;
		case MoveTileMode.PrepDisplay:
			mTextEquip.text = LORNETIALocalization.Get("Upgrade");
			break;
		}
	}

    public void RefreshOverlayForAll()
    {
        // Without includeInactive, only tiles on active objects are refreshed.
        MoveTileScript[] _tiles = gameObject.GetComponentsInChildren<MoveTileScript>();
        foreach (MoveTileScript _tile in _tiles)
        {
            _tile.RefreshOverlay();
        }
    }

	public void OnClickEquip()
	{
		int _move = mSelectedMove;

		// The current slot is needed only by the unequip branch; the equip branch replaces it.
		int _slot = PlayerInfoScript.Instance.SaveData.ResourcesData.GetEquipedSlotForCard(mMoveTileList[_move].mAbility, mWrestler);

		if(mMoveTileList[mSelectedMove].EquipStatus)
		{
			PlayerInfoScript.Instance.SaveData.ResourcesData.UnequipCard(mMoveTileList[_move].mAbility, _slot, mWrestler);
		}
		else
		{
			// Equips into the first free slot. With none free (a negative result), slot 0 is
			// cleared and reused.
			_slot = PlayerInfoScript.Instance.SaveData.ResourcesData.GetAvailableSlot(mWrestler);
			
			if (_slot < 0)
			{
				_slot = 0;
				PlayerInfoScript.Instance.SaveData.ResourcesData.UnequipCardOnSlot( _slot, mWrestler);
			}

			PlayerInfoScript.Instance.SaveData.ResourcesData.EquipCard( mMoveTileList[_move].mAbility, _slot, mWrestler);
		}
		
		mMoveTileList[mSelectedMove].SetEquipStatus(PlayerInfoScript.Instance.SaveData.ResourcesData.IsCardEquiped(mMoveTileList[_move].mAbility, mWrestler));

		// A full Populate rebuilds the tiles and selection from the updated equip state.
		Populate(mWrestler);
	}

	public void OnClickBack()
	{
		HideTween.Play();
	}

	public void OnClickTrain()
	{
		// A maxed ability only shows an error popup. Otherwise the upgrade target is set and the
		// Move_Upgrade menu variant for the current menu is opened; from any other menu nothing
		// opens.
		if (mMoveTileList[mSelectedMove].mAbility.IsAtMaxLevel(mTier))
		{
			string _title = LORNETIALocalization.Get("!!Err_Ability_Max_Level_Title");
			string _desc = LORNETIALocalization.Get("!!Err_Ability_Max_Level");
			SimplePopupController.Instance.ShowMessage(_title, _desc);
		}
		else
		{
			MoveUpgradeController.Instance.SetUpgradeInformation(mMoveTileList[mSelectedMove].mAbility, mWrestler);
			
			MenuType _currentMenu = BottomMenuController.Instance.GetCurrentMenu();
			switch (_currentMenu)
			{
			case MenuType.Roster: BottomMenuController.Instance.ShowSingleMenu(MenuType.Move_Upgrade, false); break;
			case MenuType.PVEVSScreen: BottomMenuController.Instance.ShowSingleMenu(MenuType.Move_Upgrade_PvE, false); break;
			case MenuType.PVPVSScreen: BottomMenuController.Instance.ShowSingleMenu(MenuType.Move_Upgrade_PvP, false); break;
			case MenuType.PVPOffensiveSS: BottomMenuController.Instance.ShowSingleMenu(MenuType.Move_Upgrade_OffensiveSS, false); break;
			}
		}
	}

	public void OnClickToggleEquipLearn()
	{
	}

}
