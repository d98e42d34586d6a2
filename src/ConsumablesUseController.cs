/*
 * Runs the in-battle screen for choosing and using one of three consumable slots. Pushing the
 * screen calls Populate, which builds or reuses one tile per slot, fills each from the player's
 * selected consumable IDs, picks a default selection, and then refreshes the description and the
 * use buttons. The selection lives in static fields on ConsumableTileScript (SelectedTile,
 * SelectedSlot), so tiles and this screen read and change the same state. The use buttons hand the
 * slot to BattleHudController; PlayUseAnimation then flies a copy of the selected tile to the
 * ability VFX spawn point and closes the screen, and DestroyDupTile later removes that copy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ConsumablesUseController : UIScreen
{
	public const string prefabName = "battle_consumable_use";

	public GameObject[] consumTileParents;
	public GameObject consumTilePrefab;
	public Button useButton;
	public Button cantUseButton;
	public Text Description;
	public Text Name;
	public Text Quantity;
	public Image GemIcon;
	public GameObject WarningIcon;
	public AnimationCurve useTileCurve;

	/// <summary>
	/// Copy of the selected tile made by PlayUseAnimation; DestroyDupTile destroys it.
	/// </summary>
	private GameObject dupTileObj;

	/// <summary>
	/// One cached tile per slot, created on the first Populate and reused afterwards, so pushing
	/// the screen again does not create duplicate tiles; consumTileParents needs at least three
	/// entries.
	/// </summary>
	private ConsumableTileScript[] mConsumableTiles = new ConsumableTileScript[3];
	/// <summary>
	/// Angle input, in degrees, that the curve scales each frame of the use flight.
	/// </summary>
	public float totalRotation = 180;
	/// <summary>
	/// Length of the use flight in seconds.
	/// </summary>
	public float totalTime = 5;

	public override void Setup() //virtual function in UIScreen.
	{
	}

	public override System.Collections.IEnumerator PushRoutine(ScreenInfo info) //virtual function in UIScreen.
	{
		// Populate runs before the base push routine starts, so texts and tiles are already filled
		// when the screen appears.
		Populate();

		return base.PushRoutine(info);
	}

	public override System.Collections.IEnumerator PopRoutine() //virtual function in UIScreen.
	{
		return base.PopRoutine();
	}

	public void Start()
	{
	}


	public void Populate()
	{
		// Each push registers the back call again; CloseScreen removes it.
		BackButtonManager.Instance.AddBackCall(CloseScreen);

		// The loop below reads indices 0 to 2 of SelectedConsumableIDs, so it relies on this call
		// leaving at least three entries.
		ConsumableSelectionManager.FillSelectionsToMax();

		ConsumableTileScript defaultSelection = null;
		int defaultSlot = 0; //not mandatory to default select a slot with a consumable in it

		List<string> ConsumablesList = PlayerInfoScript.Instance.SaveData.PlayerData.SelectedConsumableIDs;

		for (int slotIndex = 0; slotIndex < 3; slotIndex++)
		{
			GameObject dupTileObj;
			ConsumableTileScript dupTile;
			if (mConsumableTiles[slotIndex] == null)
			{
				dupTileObj = consumTileParents[slotIndex].InstantiateAsChild(consumTilePrefab);
				dupTile = dupTileObj.GetComponent<ConsumableTileScript>();
				mConsumableTiles[slotIndex] = dupTile;
			}

			string consumableId = ConsumablesList[slotIndex];
			// An empty slot gives null data; the tile is still populated with it, but it is never
			// chosen as the default.
			ConsumableData data = ConsumableDataManager.Instance.GetData(consumableId);

			//if this is the first filled slot, select it!
			mConsumableTiles[slotIndex].Populate(data, ConsumableTileMode.Battle, slotIndex);
			if (defaultSelection == null && data != null)
			{
				defaultSelection = mConsumableTiles[slotIndex];
				defaultSlot = slotIndex;
            }
        }

		//after selection, if we still have nothing selected, choose the first 
		//filled slot in the list
		if (ConsumableTileScript.SelectedTile == null && defaultSelection != null)
		{
			// A selection left over from earlier is kept; otherwise the first filled slot is used,
			// e.g. slots [empty, A, B] select slot 1.
			ConsumableTileScript.SelectedTile = defaultSelection;
			ConsumableTileScript.SelectedSlot = defaultSlot;
		}

		UpdateSelectedDescription();
		RefreshAllIconStatus();
	}

	public void UpdateSelectedDescription()
	{
		// A missing tile and a tile without a consumable both fall back to the empty-slot texts.
		ConsumableData consumable = ConsumableTileScript.SelectedTile == null ? null : ConsumableTileScript.SelectedTile.Consumable;

		if (consumable == null)
		{
			ResetDescription();
			return;
		}

		AbilityItem item = new AbilityItem(consumable.ConsumableAbility);

		Description.text = item.GetParsedDescription();
		Name.text = consumable.ConsumableCurrency.CurrencyName;
		Quantity.text = LORNETIALocalization.Get("!!QTY") + ": " + ConsumableTileScript.SelectedTile.EquipAmount.ToString();
		if (GemIcon != null)
		{
			LoadGemSprites();
        }

		ConsumableData.UsefulReason reason;
		// The warning shows when the consumable is not useful in the current player state; the
		// reason is not used.
		WarningIcon.SetActive(!consumable.IsUsefulUniversal(PlayerInfoScript.Instance.StateData, out reason));
	}
	private void LoadGemSprites()
	{
		// The gem icon comes from team 0's battle consumable at SelectedSlot, not from the tile's
		// data, so SelectedSlot must be a valid index into that list.
		AbilityData data = WPGame.Instance.Teams[0].Consumables[ConsumableTileScript.SelectedSlot].abilityState.Item.Form;
		if (!string.IsNullOrEmpty(data.MoveCardIconTexture))
		{
			GemIcon.gameObject.SetActive(true);
			GemIcon.sprite = (Sprite)LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(data.MoveCardIconTexture, typeof(Sprite));
		}
		else
		{
			GemIcon.gameObject.SetActive(true);
			GemIcon.sprite = null;
		}
	}

	public void ResetDescription()
	{
		Description.text = LORNETIALocalization.Get("!!CONSUMABLE_USE_EMPTY_SLOT_DESC");
		Name.text = LORNETIALocalization.Get("!!CONSUMABLE_USE_EMPTY_SLOT_TITLE");
		Quantity.text = string.Empty;
		if (GemIcon != null)
		{
			GemIcon.gameObject.SetActive(false);
		}

		WarningIcon.SetActive(false);
	}

	public void RefreshAllIconStatus()
	{
		// Refreshes every tile component under this screen, not only the cached slot tiles.
		foreach (ConsumableTileScript tile in GetComponentsInChildren<ConsumableTileScript>())
		{
			tile.RefreshIconState();
		}

		bool isTileSelected = ConsumableTileScript.SelectedTile != null && ConsumableTileScript.SelectedTile.Consumable != null;
		// Usable needs a selected consumable and a positive count for that slot in team 0.
		bool isTileUsable = isTileSelected && (WPGame.Instance.Teams[0].GetConsumableInfo(ConsumableTileScript.SelectedSlot).count > 0);

		// Without a cantUseButton, the use button is the only control and is enabled for any
		// selected consumable, whatever its count or usefulness.
		if (cantUseButton == null)
		{
			useButton.gameObject.SetActive(true);
			useButton.interactable = isTileSelected;
		}
		else if (!isTileSelected)
		{
			useButton.gameObject.SetActive(true);
			useButton.interactable = false;
			cantUseButton.gameObject.SetActive(false);
		}
		else if (isTileUsable && ConsumableTileScript.SelectedTile.Consumable.IsUseful())
		{
			useButton.gameObject.SetActive(true);
			useButton.interactable = true;
			cantUseButton.gameObject.SetActive(false);
		}
		else
		{
			// A selected consumable with no count left or that is not useful swaps in
			// cantUseButton, which stays clickable.
			useButton.gameObject.SetActive(false);
			cantUseButton.gameObject.SetActive(true);
			cantUseButton.interactable = true;
		}
	}

	public override void CloseScreen()
	{
		// The back call is removed only when a manager instance exists.
		if (BackButtonManager.HasInstance)
		{
			BackButtonManager.Instance.RemoveBackCall(CloseScreen);
		}

		BattleHudController.Instance.FadeInWrestlerFight();
		base.CloseScreen();
	}

	public void OnClickUse()
	{
		// Ignores a selected slot beyond team 0's consumables, e.g. slot 2 when only two are
		// equipped.
		if (ConsumableTileScript.SelectedSlot >= WPGame.Instance.Teams[0].Consumables.Count)
		{
			return; //nothing to be done
		}

		BattleHudController.Instance.UseConsumablePopup(ConsumableTileScript.SelectedSlot);
	}

	public void OnClickCantUse()
	{
		// Both buttons take the same path to the use popup.
		OnClickUse();
	}

	public IEnumerator PlayUseAnimation()
	{
		WPGame.TeamInfo.ConsumableInfo con = WPGame.Instance.Teams[0].GetConsumableInfo(ConsumableTileScript.SelectedSlot);
		BattleHudController.Instance.PlayAbilityBanner(con.abilityState.Item);
		ConsumableTileScript.SelectedTile.PlayUseAnimation();
		// Gives the tile's own use animation half a second before the copy takes over.
		yield return new WaitForSeconds(0.5f);
		Transform spawnPoint = ParticleCanvasController.Instance.VFXSpawnPointAbility;
		// The copy is parented to the spawn point and placed where the original tile was, and the
		// original is hidden.
		dupTileObj = spawnPoint.InstantiateAsChild(ConsumableTileScript.SelectedTile.gameObject);
		BattleHudAbilityEffectsController.Instance.ConsumableDupTile = dupTileObj;
		ConsumableTileScript.SelectedTile.gameObject.SetActive(false);
		Vector3 startPos = ConsumableTileScript.SelectedTile.transform.position;
		dupTileObj.transform.position = startPos;
		Vector3 endPos = spawnPoint.position;
		Vector3 startScale = dupTileObj.transform.localScale;
		// The copy ends at about two thirds of its starting scale.
		Vector3 endScale = startScale * 0.667f;
		CloseScreen();


		float elapsedTime = 0f;
		// Offset from the spawn point to the start position, which the loop keeps rotating.
		Vector3 v = startPos-endPos;
		while (elapsedTime < totalTime)
		{
			elapsedTime += Time.deltaTime;


			// The offset is rotated about the z axis by totalRotation times the curve value and
			// stays rotated for the next frame, so the turns add up; the tile is then pulled
			// toward endPos by the same curve value, so at a curve value of 1 it sits on the spawn
			// point at endScale.
			v = Quaternion.AngleAxis(totalRotation * useTileCurve.Evaluate(elapsedTime / totalTime), Vector3.forward) * v;
			Vector3 posOnCircle = endPos + v;
			Vector3 alteredPos = Vector3.Lerp(posOnCircle, endPos, useTileCurve.Evaluate(elapsedTime / totalTime));
			Vector3 alteredScale = Vector3.Lerp(startScale, endScale, useTileCurve.Evaluate(elapsedTime / totalTime));
			dupTileObj.transform.position = alteredPos;
			dupTileObj.transform.localScale = alteredScale;
			yield return null;
		}
		// After the flight, the copy plays its shatter effect and pulse.
		ConsumableTileScript dupTile = dupTileObj.GetComponent<ConsumableTileScript>();
		dupTile.ShatterFX.SetActive(true); 
		dupTile.QuickPulseTween.Play();
		// Waits one frame before the HUD slots are rebuilt.
		yield return null;
		
		//run this at the end
		BattleHudController.Instance.PopulateConsumableSlotsOnHud();
	}


	//The cleanup call for the "disappearance":
	public void DestroyDupTile()
	{
		// This checks the field, which PlayUseAnimation sets to its copied tile.
		if (dupTileObj != null)
		{
			// Unity treats a destroyed object as null, so a later call after this frame neither
			// destroys it again nor spawns a second effect.
			Destroy(dupTileObj);
			BattleHudAbilityEffectsController.Instance.SpawnDestroyConsumableFX();
		}
	}
}
