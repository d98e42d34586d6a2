/*
 * Drives the consumable equip screen: on push and on each refocus it lays out the wrestler
 * portraits for both sides, fills the three equipped-consumable slots from the saved selection
 * IDs, shows the description of ConsumableTileScript.SelectedTile, and rebuilds the scrolling
 * inventory list of consumables the player owns. The inventory list is a set of ConsumableTileCell
 * data objects handed to the scroller, whose views are filled back through PopulateListItem.
 * Leaving the screen can be held up by a warning popup while any selection is flagged useless. The
 * get-more button either queues a grab bag modal or opens the store, with hideOnFocusLost linking
 * that flow to OnFocus.
 */
using System.Collections;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;

public class ConsumablesSlotScript : UIScreen
{
	[Header ("Consumable Panel")]
	public UITweenController ShowListTween;

	public UITweenController HideListTween;

	public ConsumablesWrestlerItemScript[] playerWrestlers;

	public ConsumablesWrestlerItemScript[] oppWrestlers;

	public LORNETIAText consumableNameText;

	public LORNETIAText consumableDescText;

	public LORNETIAText consumableQtyText;

	public GameObject emptyListPrompt;

	public GameObject warningButton;

	public GameObject[] equippedConsumableParents;

	public GameObject consumableTilePrefab;

	public ScrollerController scroller;

	public Text Description;

	public Text Name;

	public Text Quantity;

	public Image EffectIcon;

	/// <summary>
	/// One tile per equip slot, created on the first PopulateConsumables call and reused
	/// afterwards; the size matches the fixed loop count of three there and the
	/// equippedConsumableParents entries it indexes.
	/// </summary>
	private ConsumableTileScript[] EquippedConsumableTiles = new ConsumableTileScript[3];

	/// <summary>
	/// Backing list for the scroller data, cleared and rebuilt on every ShowInventoryList call.
	/// </summary>
	private List<ConsumableTileCell> mCellList = new List<ConsumableTileCell> ();

	public override IEnumerator PushRoutine (ScreenInfo info)
	{
		PopulateWrestlers ();
		PopulateConsumables ();
		UpdateSelectedDescription ();
		ShowInventoryList ();
		yield return base.PushRoutine (info);
	}

	public void PopulateWrestlers ()
	{
		// num counts the non-null opponents; it decides both whether opponent slots are mirrored
		// and how many player slots are shown.
		int num = 0;
		WrestlerItem[] opponentWrestlers = Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers;
		foreach (WrestlerItem wrestlerItem in opponentWrestlers)
		{
			if (wrestlerItem != null)
			{
				num++;
			}
		}
		for (int j = 0; j < oppWrestlers.Length; j++)
		{
			WrestlerItem wrestlerItem2 = null;
			// Slots past the end of the opponent array get a null entry and are hidden below.
			if (j < Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers.Length)
			{
				wrestlerItem2 = Singleton<PlayerInfoScript>.Instance.StateData.OpponentWrestlers[j];
			}
			int num2 = j;
			// With exactly one opponent the slot index is reversed, e.g. with two slots j=0 maps
			// to slot 1 and j=1 to slot 0, so a lone opponent in entry 0 lands in the last slot.
			if (num == 1)
			{
				num2 = oppWrestlers.Length - 1 - num2;
			}
			if (wrestlerItem2 != null)
			{
				oppWrestlers[num2].gameObject.SetActive(value: true);
				oppWrestlers[num2].Populate(wrestlerItem2);
			}
			else
			{
				oppWrestlers[num2].gameObject.SetActive(value: false);
			}
		}
		for (int k = 0; k < playerWrestlers.Length; k++)
		{
			WrestlerItem wrestlerItem3 = Singleton<PlayerInfoScript>.Instance.StateData.PlayerWrestlers[k];
			// Player slots are shown to match the opponent count: two opponents show player slots
			// 0 and 1, one opponent shows only slot 0.
			if (k < num)
			{
				playerWrestlers[k].gameObject.SetActive(value: true);
				playerWrestlers[k].Populate(wrestlerItem3);
			}
			else
			{
				playerWrestlers[k].gameObject.SetActive(value: false);
			}
		}
	}

	public void PopulateConsumables ()
	{
		// The loop below reads entries 0 to 2 of SelectedConsumableIDs straight after this call.
		ConsumableSelectionManager.FillSelectionsToMax ();
		List<string> selectedConsumableIDs = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedConsumableIDs;
		for (int i = 0; i < 3; i++)
		{
			if ((UnityEngine.Object)EquippedConsumableTiles[i] == (UnityEngine.Object)null)
			{
				// Falls back to loading the tile prefab by name when none is assigned; the loaded
				// prefab stays in the field for the remaining slots and later calls.
				if ((UnityEngine.Object)consumableTilePrefab == (UnityEngine.Object)null)
				{
					consumableTilePrefab = UIPrefabs.GetPrefab("frontEnd_consumable_tile");
				}
				GameObject gameObject = equippedConsumableParents[i].InstantiateAsChild(consumableTilePrefab);
				ConsumableTileScript component = gameObject.GetComponent<ConsumableTileScript>();
				EquippedConsumableTiles[i] = component;
			}
			ConsumableData data = ConsumableDataManager.Instance.GetData(selectedConsumableIDs[i], true);
			// Only slot 0 is flagged to its tile as the first slot.
			bool isFirstSlot = i == 0;
			EquippedConsumableTiles[i].Populate(data, ConsumableTileMode.EquipSlot, i, isFirstSlot);
		}
	}

	public void ShowInventoryList ()
	{
		mCellList.Clear ();
		List<ConsumableData> database = ConsumableDataManager.Instance.GetDatabase ();
		List<KeyValuePair<ConsumableData, int>> list = new List<KeyValuePair<ConsumableData, int>> ();
		foreach (ConsumableData item in database)
		{
			// Owned quantity is the currency amount tied to the consumable; entries with no
			// currency count as zero, and any zero-quantity entry is left out.
			int num = (item.ConsumableCurrency == null) ? 0 : Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount (item.ConsumableCurrency.ID);
			if (num > 0)
			{
				list.Add (new KeyValuePair<ConsumableData, int> (item, num));
			}
		}
		// Sorts by quantity, highest first: for 5 and 2, b - a = -3 puts the 5 ahead.
		list.Sort ((KeyValuePair<ConsumableData, int> a, KeyValuePair<ConsumableData, int> b) => b.Value - a.Value);
		foreach (KeyValuePair<ConsumableData, int> item2 in list)
		{
			ConsumableTileCell consumableTileCell = new ConsumableTileCell (item2.Key);
			consumableTileCell.DataPopulateCallback = PopulateListItem;
			mCellList.Add (consumableTileCell);
		}
		scroller.SetData (mCellList.ToArray ());
		scroller.Reset ();
		ShowListTween.Play ();
		// The empty prompt appears when the player owns none of any consumable.
		emptyListPrompt.SetActive (list.Count == 0);
	}

	public void PopulateListItem (EnhancedScrollerCellView _cellview, ScrollerDataBase _data, GameObject _go)
	{
		// Called back by the scroller for a cell view; the cell's ConsumableData is pushed into
		// the tile component on that view in inventory mode rather than equip-slot mode.
		ConsumableTileCell consumableTileCell = _data as ConsumableTileCell;
		if (_go != null)
		{
			ConsumableTileScript component = _go.GetComponent<ConsumableTileScript> ();
			if (component != null)
			{
				component.Populate (consumableTileCell.Data, ConsumableTileMode.PrepInventory);
			}
		}
	}

	public void HideInventoryList ()
	{
		HideListTween.Play ();
	}

	public override void Setup ()
	{
	}

	public void OnClickGetMore ()
	{
		Singleton<GrabBagManager>.Instance.RequestPurchasableBags (GrabBagManager.RequestBagsFilter.Currency, RequestPurchaseableBagsCallback);
	}

	private void RequestPurchaseableBagsCallback (bool success)
	{
		string grabBagUpSell_Consumable = MiscParams.GrabBagUpSell_Consumable;
		// The upsell bag is looked up by the key from MiscParams; a failed request or a missing
		// key sends the player to the store's Offers tab instead.
		if (success && Singleton<GrabBagManager>.Instance.purchaseableGrabBags.ContainsKey (grabBagUpSell_Consumable))
		{
			// When the UI is busy, has queued screens or already shows a grab bag modal, the click
			// does nothing at all, with no store fallback.
			if (Singleton<UIManager>.Instance.isScreenBusy || Singleton<UIManager>.Instance.QueueCount > 0)
			{
				return;
			}
			if ((UnityEngine.Object)Singleton<UIManager>.Instance.TryGetScreen<GrabBagModalScript> () != (UnityEngine.Object)null)
			{
				return;
			}
			GrabBagInfo grabBagInfo = new GrabBagInfo ();
			grabBagInfo.SetAvailableGrabBag (Singleton<GrabBagManager>.Instance.purchaseableGrabBags [grabBagUpSell_Consumable]);
			grabBagInfo.GeneratePool ();
			// Set so that OnFocus, on coming back from the queued modal, reactivates
			// hideFocusRoot.
			hideOnFocusLost = true;
			ScreenInfo screenInfo = new ScreenInfo ();
			screenInfo.Add ("grabbag", grabBagInfo);
			Singleton<UIManager>.Instance.QueuePush ("frontEnd_grabBag", screenInfo);
		}
		else
		{
			StoreMain.TabType storeTab = StoreMain.TabType.Offers;
			Singleton<TopMenuController>.Instance.ShowStore (storeTab.ToString ());
		}
	}

	public void OnClickContinue ()
	{
		Singleton<TopMenuTitleBarController>.Instance.OnClickBack ();
	}

	public override void Back ()
	{
		// The warning is skipped once the flag at index 3 of DisableWarnings is set; otherwise any
		// useless selection routes the exit through the popup, whose confirm action is base.Back.
		if (!Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.DisableWarnings[3] && ConsumableSelectionManager.HasAnyUselessSelections())
		{
			Singleton<SimplePopupController>.Instance.ShowWarning(LORNETIALocalization.Get("!!CONSUMABLE_USELESS_WARNING_CONFIRM_TITLE"), LORNETIALocalization.Get("!!CONSUMABLE_USELESS_WARNING_CONFIRM_DESC"), base.Back, UselessWarningCancelCallback, UselessWarningCallback);
		}
		else
		{
			base.Back();
		}
	}

	/// <summary>
	/// Stores the popup's toggle state in the same flag Back checks, so turning it on suppresses
	/// the warning on later exits.
	/// </summary>
	private static void UselessWarningCallback (bool isToggledOn)
	{
		Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.DisableWarnings[3] = isToggledOn;
	}

	/// <summary>
	/// Cancelling clears the flag again, so the warning returns next time even if the toggle was
	/// on.
	/// </summary>
	private static void UselessWarningCancelCallback ()
	{
		Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.DisableWarnings[3] = false;
	}

	public void UpdateSelectedDescription ()
	{
		// Reads the static selection shared by all ConsumableTileScript instances; a selection
		// with no consumable shows the empty-slot text instead.
		ConsumableData consumable = ConsumableTileScript.SelectedTile.Consumable;
		if (consumable == null)
		{
			ResetDescription ();
			return;
		}
		AbilityItem abilityItem = new AbilityItem ((AbilityData)consumable.ConsumableAbility, isActive: false, isEquipCard: true);
		Description.text = abilityItem.GetParsedDescription ();
		Name.text = consumable.ConsumableCurrency.CurrencyName.ToUpper ();
		// Quantity shows the selected tile's EquipAmount, not the owned amount used to build the
		// inventory list.
		Quantity.text = LORNETIALocalization.Get("!!QTY") + ": " + ConsumableTileScript.SelectedTile.EquipAmount;
		if ((UnityEngine.Object)EffectIcon != (UnityEngine.Object)null)
		{
			AbilityData consumableAbility = consumable.ConsumableAbility;
			// The icon is shown and loaded only when the ability names a texture; otherwise it is
			// hidden and its sprite cleared.
			if (!string.IsNullOrEmpty (consumableAbility.MoveCardIconTexture))
			{
				EffectIcon.gameObject.SetActive (value: true);
				EffectIcon.sprite = (Sprite)LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource (consumableAbility.MoveCardIconTexture, typeof(Sprite));
			}
			else
			{
				EffectIcon.gameObject.SetActive (value: false);
				EffectIcon.sprite = null;
			}
		}
		// The warning button appears when the consumable reports that it is not useful.
		warningButton.SetActive (!consumable.IsUseful ());
	}

	public void ResetDescription ()
	{
		Description.text = LORNETIALocalization.Get ("!!CONSUMABLE_EQUIP_EMPTY_SLOT_DESC");
		Name.text = LORNETIALocalization.Get ("!!CONSUMABLE_EQUIP_EMPTY_SLOT_TITLE").ToUpper ();
		Quantity.text = string.Empty;
		if ((UnityEngine.Object)EffectIcon != (UnityEngine.Object)null)
		{
			EffectIcon.gameObject.SetActive (value: false);
		}
		warningButton.SetActive (value: false);
	}

	public void RefreshAllIconStatus ()
	{
		// GetComponentsInChildren without includeInactive returns only components on active
		// objects, so tiles under hidden parents are not refreshed.
		ConsumableTileScript[] componentsInChildren = GetComponentsInChildren<ConsumableTileScript> ();
		foreach (ConsumableTileScript consumableTileScript in componentsInChildren)
		{
			consumableTileScript.RefreshIconState ();
		}
	}

	/// <summary>
	/// Fades every visible portrait on both sides, then restores one: indexes 0 and 1 address
	/// player slots and 2 upward address opponent slots, e.g. index 3 unfades oppWrestlers[1].
	/// </summary>
	public void SetSSHighlighted (int index)
	{
		ConsumablesWrestlerItemScript[] array = playerWrestlers;
		foreach (ConsumablesWrestlerItemScript consumablesWrestlerItemScript in array)
		{
			if (consumablesWrestlerItemScript.gameObject.activeSelf)
			{
				consumablesWrestlerItemScript.SetFaded ();
			}
		}
		ConsumablesWrestlerItemScript[] array2 = oppWrestlers;
		foreach (ConsumablesWrestlerItemScript consumablesWrestlerItemScript2 in array2)
		{
			if (consumablesWrestlerItemScript2.gameObject.activeSelf)
			{
				consumablesWrestlerItemScript2.SetFaded ();
			}
		}
		if (index < 2)
		{
			playerWrestlers[index].SetUnFaded ();
		}
		else
		{
			oppWrestlers[index - 2].SetUnFaded ();
		}
	}

	/// <summary>
	/// Undoes SetSSHighlighted by restoring every visible portrait on both sides.
	/// </summary>
	public void ResetSSHighlights ()
	{
		ConsumablesWrestlerItemScript[] array = playerWrestlers;
		foreach (ConsumablesWrestlerItemScript consumablesWrestlerItemScript in array)
		{
			if (consumablesWrestlerItemScript.gameObject.activeSelf)
			{
				consumablesWrestlerItemScript.SetUnFaded ();
			}
		}
		ConsumablesWrestlerItemScript[] array2 = oppWrestlers;
		foreach (ConsumablesWrestlerItemScript consumablesWrestlerItemScript2 in array2)
		{
			if (consumablesWrestlerItemScript2.gameObject.activeSelf)
			{
				consumablesWrestlerItemScript2.SetUnFaded ();
			}
		}
	}

	public override void OnFocus ()
	{
		base.OnFocus();
		// Brings back hideFocusRoot only if the grab bag flow set hideOnFocusLost, then clears the
		// flag so later refocuses leave it alone.
		if (hideOnFocusLost && (bool)hideFocusRoot)
		{
			hideFocusRoot.SetActive (value: true);
		}
		hideOnFocusLost = false;
		// Selections are cleaned and auto-equipped before the slots, description and list are
		// rebuilt, so the redraw reflects the adjusted selection.
		ConsumableSelectionManager.CleanSelectedConsumables ();
		ConsumableSelectionManager.AutoEquipConsumables ();
		PopulateConsumables ();
		UpdateSelectedDescription ();
		ShowInventoryList ();
	}
}
