using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tile of one look (skin) of a wrestler: its icon and name, marked when worn and locked when the
/// player does not own it. A click on an owned look calls the select callback; on a locked one it
/// opens the skin popup (SkinModalController), which offers to unlock it when the tile has an
/// unlock callback and else to look for it in loot.
/// </summary>
public class RosterSkinSelectTileScript : MonoBehaviour
{
	/// <summary>
	/// The popup prefab the tile opens.
	/// </summary>
	public const string SKIN_MODAL_PREFAB = "frontEnd_skin_modal";

	public Image SkinIcon;
	public Text SkinName;
	public GameObject EquippedGroup;
	public GameObject LockedGroup;

	private WrestlerItem mWrestler;
	private Action<RosterSkinSelectTileScript> mOnSelect;
	private Action<RosterSkinSelectTileScript> mOnUnlock;
	private int mIconLoadId = -1;

	/// <summary>
	/// The look shown.
	/// </summary>
	public SkinVisualData Visual { get; private set; }

	void Awake()
	{
		Button button = GetComponent<Button>();
		if (button != null)
		{
			button.onClick.AddListener(OnClick);
		}
	}

	void OnDestroy()
	{
		if (mIconLoadId >= 0 && LORNETIAResourceManager.HasInstance)
		{
			LORNETIAResourceManager.Instance.StopLoadResourceCoroutine(mIconLoadId);
		}
	}

	/// <summary>
	/// Shows the wrestler's look. onSelect is called when an owned look is clicked, onUnlock when
	/// the player confirms unlocking a locked one in the popup; either may be null.
	/// </summary>
	public void Populate(WrestlerItem wrestler, SkinVisualData visual, Action<RosterSkinSelectTileScript> onSelect, Action<RosterSkinSelectTileScript> onUnlock)
	{
		mWrestler = wrestler;
		Visual = visual;
		mOnSelect = onSelect;
		mOnUnlock = onUnlock;
		if (visual == null)
		{
			return;
		}
		if (SkinIcon != null)
		{
			mIconLoadId = LORNETIAResourceManager.Instance.LoadOnDemandLooseTextureToImage(visual.SkinIcon, SkinIcon, null, null, false, true);
		}
		if (SkinName != null)
		{
			SkinName.text = visual.SkinName;
		}
		if (EquippedGroup != null)
		{
			EquippedGroup.SetActive(IsEquipped());
		}
		if (LockedGroup != null)
		{
			LockedGroup.SetActive(!IsOwned());
		}
	}

	public void OnClick()
	{
		if (Visual == null || mWrestler == null)
		{
			return;
		}
		if (IsOwned())
		{
			if (mOnSelect != null)
			{
				mOnSelect(this);
			}
			return;
		}
		if (Singleton<UIManager>.Instance.isScreenBusy || Singleton<UIManager>.Instance.QueueCount > 0)
		{
			return;
		}
		UIScreen.ScreenInfo info = new UIScreen.ScreenInfo();
		info.Add(SkinModalController.KEY_WRESTLER, mWrestler);
		info.Add(SkinModalController.KEY_SKIN_VISUAL, Visual);
		info.Add(SkinModalController.KEY_MODE, mOnUnlock != null ? SkinModalController.Mode.Purchase : SkinModalController.Mode.Loot);
		info.Add(SkinModalController.KEY_SKIN_SELECT_TILE, this);
		Singleton<UIManager>.Instance.QueuePush(SKIN_MODAL_PREFAB, info);
	}

	/// <summary>
	/// The popup's "find in loot": opens the loot menu.
	/// </summary>
	public void OnClickLootConfirmed()
	{
		BottomMenuController.Instance.OnClickButton(MenuType.Gacha);
	}

	/// <summary>
	/// The popup's "unlock": hands the look to the unlock callback.
	/// </summary>
	public void OnClickUnlockConfirmed()
	{
		if (mOnUnlock != null)
		{
			mOnUnlock(this);
		}
	}

	/// <summary>
	/// The wrestler's own look is always owned; a skin when its ID is among the wrestler's.
	/// </summary>
	private bool IsOwned()
	{
		string skinID = Visual.GetSkinDataID();
		if (string.IsNullOrEmpty(skinID))
		{
			return true;
		}
		return mWrestler != null && mWrestler.acquiredSkinIDs != null && Array.IndexOf(mWrestler.acquiredSkinIDs, skinID) >= 0;
	}

	private bool IsEquipped()
	{
		if (mWrestler == null)
		{
			return false;
		}
		string worn = mWrestler.EquipedSkinVisual != null ? mWrestler.EquipedSkinVisual.ID : string.Empty;
		return worn == Visual.ID;
	}
}
