using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tile of one consumable: its icon and count, or an empty slot. One tile at a time is the
/// selected one (SelectedTile, with its slot in SelectedSlot), which the consumable screens
/// describe. What a click does depends on the mode (see OnClick).
/// </summary>
public class ConsumableTileScript : MonoBehaviour
{
	/// <summary>
	/// The selected tile and its slot; null until one is picked.
	/// </summary>
	public static ConsumableTileScript SelectedTile;
	public static int SelectedSlot;

	public Image IconImage;
	public Text AmountText;
	public GameObject EmptyGroup;
	public GameObject SelectedGroup;
	public GameObject DisabledGroup;
	public GameObject WarningIcon;
	public GameObject ShatterFX;
	public UITweenController QuickPulseTween;
	public UITweenController UseTween;

	private ConsumableTileMode mMode;
	private int mSlot = -1;

	/// <summary>
	/// The consumable shown; null for an empty slot.
	/// </summary>
	public ConsumableData Consumable { get; private set; }

	/// <summary>
	/// The count shown: in battle the uses left in the tile's slot, elsewhere the number owned.
	/// </summary>
	public int EquipAmount { get; private set; }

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
		if (SelectedTile == this)
		{
			SelectedTile = null;
		}
	}

	/// <summary>
	/// Shows the consumable (null for an empty slot) in this mode; slot is the loadout slot the
	/// tile stands for (-1 for a list entry). The first equip slot becomes the selected tile when
	/// no equip slot is selected.
	/// </summary>
	public void Populate(ConsumableData data, ConsumableTileMode mode, int slot = -1, bool isFirstSlot = false)
	{
		Consumable = data;
		mMode = mode;
		mSlot = slot;

		EquipAmount = 0;
		if (data != null)
		{
			if ((mode == ConsumableTileMode.Battle || mode == ConsumableTileMode.BattleHud) && WPGame.HasInstance)
			{
				WPGame.TeamInfo.ConsumableInfo info = Singleton<WPGame>.Instance.Teams[0].GetConsumableInfo(slot);
				EquipAmount = info != null ? (int)info.count : 0;
			}
			else if (data.ConsumableCurrency != null)
			{
				EquipAmount = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(data.ConsumableCurrency.ID);
			}
		}

		if (isFirstSlot && (SelectedTile == null || SelectedTile.mMode != ConsumableTileMode.EquipSlot))
		{
			Select();
		}

		if (EmptyGroup != null)
		{
			EmptyGroup.SetActive(data == null);
		}
		if (IconImage != null)
		{
			IconImage.gameObject.SetActive(data != null);
			if (data != null && data.ConsumableAbility != null && !string.IsNullOrEmpty(data.ConsumableAbility.MoveCardIconTexture))
			{
				IconImage.sprite = LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(data.ConsumableAbility.MoveCardIconTexture, typeof(Sprite)) as Sprite;
			}
		}
		if (AmountText != null)
		{
			AmountText.gameObject.SetActive(data != null);
			AmountText.text = "x" + EquipAmount.ToString();
		}
		if (ShatterFX != null)
		{
			ShatterFX.SetActive(false);
		}
		RefreshIconState();
	}

	/// <summary>
	/// Marks the selected tile, and greys out a consumable with no count left (a warning marks one
	/// of no use in this match).
	/// </summary>
	public void RefreshIconState()
	{
		if (SelectedGroup != null)
		{
			SelectedGroup.SetActive(SelectedTile == this);
		}
		if (DisabledGroup != null)
		{
			DisabledGroup.SetActive(Consumable != null && EquipAmount <= 0);
		}
		if (WarningIcon != null)
		{
			WarningIcon.SetActive(Consumable != null && !Consumable.IsUseful());
		}
	}

	public void PlayUseAnimation()
	{
		if (UseTween != null)
		{
			UseTween.Play();
		}
	}

	/// <summary>
	/// BattleHud opens the consumable use screen. Battle and EquipSlot select the tile and update
	/// their screen. PrepInventory equips the consumable in the selected equip slot (moving it
	/// there if another slot held it). PrepDisplay does nothing.
	/// </summary>
	public void OnClick()
	{
		switch (mMode)
		{
			case ConsumableTileMode.BattleHud:
			{
				Singleton<BattleHudController>.Instance.OnClickConsumables();
				break;
			}
			case ConsumableTileMode.Battle:
			{
				Select();
				ConsumablesUseController screen = Singleton<UIManager>.Instance.TryGetScreen<ConsumablesUseController>();
				if (screen != null)
				{
					screen.UpdateSelectedDescription();
					screen.RefreshAllIconStatus();
				}
				break;
			}
			case ConsumableTileMode.EquipSlot:
			{
				Select();
				RefreshSlotScreen(false);
				break;
			}
			case ConsumableTileMode.PrepInventory:
			{
				if (Consumable == null || SelectedTile == null || SelectedTile.mMode != ConsumableTileMode.EquipSlot)
				{
					return;
				}
				ConsumableSelectionManager.FillSelectionsToMax();
				List<string> selected = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedConsumableIDs;
				if (SelectedSlot < 0 || SelectedSlot >= selected.Count)
				{
					return;
				}
				int previous = selected.IndexOf(Consumable.ID);
				if (previous >= 0 && previous != SelectedSlot)
				{
					selected[previous] = selected[SelectedSlot];
				}
				selected[SelectedSlot] = Consumable.ID;
				RefreshSlotScreen(true);
				break;
			}
		}
	}

	private void Select()
	{
		SelectedTile = this;
		SelectedSlot = mSlot;
	}

	private void RefreshSlotScreen(bool repopulate)
	{
		ConsumablesSlotScript screen = Singleton<UIManager>.Instance.TryGetScreen<ConsumablesSlotScript>();
		if (screen == null)
		{
			return;
		}
		if (repopulate)
		{
			screen.PopulateConsumables();
		}
		screen.UpdateSelectedDescription();
		screen.RefreshAllIconStatus();
	}
}
