/*
 * Plays the stamp animation that shows an ability or gem-modifier effect landing on its targets in
 * the battle HUD. Two front overloads of StampEffectSequenceCo turn ability-tray tiles, the pin
 * meter, the pin count or board cells into StampInfo records and pass them to the list overload.
 * That overload shows a burst, then flies one icon per record along a curved iTween path. When
 * each flight completes, SpawnStamp swaps the icon for a stamp. Stamps stay registered in
 * stampedLists across sequences: non-board stamps are cleared at the end of a sequence, while
 * board-cell stamps remain until DestroyStampsOnBoard removes them one block at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BattleHudAbilityEffectsController : Singleton<BattleHudAbilityEffectsController>
{
	public bool DisableStampEffect;

	public PZGameGemModifierIcon GemIcon;

	public GameObject ConsumableTileDestroyVFX;

	public UITweenController StampEffectStartShow;

	public UITweenController StampEffectStartHide;

	public GameObject StampEffectFlyPrefab;

	public GameObject StampEffectStampPrefab;

	public AbilityData AbilitySelected;

	public GameObject ConsumableDupTile;

	public AudioClip DestroySound;

	public AudioClip BurstSound;

	/// <summary>
	/// Set only by the dictionary overload and consumed once by the list overload after all stamps
	/// land, then cleared.
	/// </summary>
	private Action<object> mAbilityEffectDoneCallback;

	private object mAbilityEffectDoneCallbackParam;

	/// <summary>
	/// One list per sequence, registered by SpawnStamp; entries stay here until a destroy method
	/// removes them.
	/// </summary>
	private List<List<StampInfo>> stampedLists = new List<List<StampInfo>>();

	/// <summary>
	/// Duration of each icon's flight and of its shrink to TargetScale.
	/// </summary>
	public float MinimumFlyTime = 0.2f;

	/// <summary>
	/// Delay between launching successive icons, so flights overlap when it is shorter than
	/// MinimumFlyTime.
	/// </summary>
	public float FlyInterval = 0.2f;

	public float DestroyDelayAfterStamp = 0.5f;

	public float TargetScale = 0.67f;

	/// <summary>
	/// Uses the Opponent tray (index 1) for Opponent and tray 0 otherwise, keeping only tiles whose
	/// form gem type matches color. A zero charge takes every matching tile, a positive charge only
	/// tiles not yet full, and a negative charge only tiles with some fill. For example, with
	/// charge 2 a tile at 5 of max 5 is skipped, while one at 3 of 5 is kept. Each result is the
	/// tile's FlyingTarget object.
	/// </summary>
	public List<GameObject> GetAbilityTargets(PlayerType targetPlayer, GemType color, int abilityChargeAmount = 0)
	{
		List<GameObject> list = new List<GameObject>();
		int index = (targetPlayer != PlayerType.Opponent) ? 0 : 1;
		AbilityTrayScript abilityTrayScript = Singleton<BattleHudController>.Instance.AbilityTrays[index];
		foreach (AbilityFillTileScript abilityFillTileScript in abilityTrayScript.TileScripts)
		{
			if (abilityFillTileScript.Ability.Item.Form.CType == color)
			{
				if (abilityChargeAmount == 0 || (abilityChargeAmount > 0 && abilityFillTileScript.Ability.CostFilled < abilityFillTileScript.Ability.GetMaxFillAmount()) || (abilityChargeAmount < 0 && abilityFillTileScript.Ability.CostFilled > 0))
				{
					Transform flyingTarget = abilityFillTileScript.FlyingTarget;
					list.Add(flyingTarget.gameObject);
				}
			}
		}
		return list;
	}

	private List<GameObject> GetPinMeterTargets()
	{
		List<GameObject> list = new List<GameObject>();
		// Targets the handle of the first Scrollbar found under the pin meter.
		Scrollbar componentInChildren = PinMeter.Instance.GetComponentInChildren<Scrollbar>();
		list.Add(componentInChildren.handleRect.gameObject);
		return list;
	}

	private List<GameObject> GetPinCountTargets()
	{
		List<GameObject> list = new List<GameObject>();
		list.Add(Singleton<BattleHudController>.Instance.pinnedDamageModifierParent.gameObject);
		return list;
	}

	private void Awake()
	{
		this.ConsumableTileDestroyVFX = (LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(this.ConsumableTileDestroyVFX, false) as GameObject);
		this.StampEffectFlyPrefab = (LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(this.StampEffectFlyPrefab, false) as GameObject);
		this.StampEffectStampPrefab = (LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(this.StampEffectStampPrefab, false) as GameObject);
	}

	/// <summary>
	/// When DisableStampEffect is set, waits one frame and ends without storing or calling
	/// callback. Otherwise the User tray is used unless the selected ability's trigger script is
	/// DepleteAbility. For ability targets, values must hold a GemType under TriggerMinVal2.
	/// </summary>
	public IEnumerator StampEffectSequenceCo(Dictionary<string, object> values, Action<object> callback = null, StampTargetEnum target = StampTargetEnum.Ability, int abilityChargeAmount = 0)
	{
		if (this.DisableStampEffect)
		{
			yield return null;
		}
		else
		{
			this.mAbilityEffectDoneCallback = callback;
			// The callback later receives this whole values dictionary.
			this.mAbilityEffectDoneCallbackParam = values;
			PlayerType targetPlayer = PlayerType.User;
			if (Singleton<BattleHudController>.Instance.SelectedAbility.Item.Form.TriggerScript == "DepleteAbility")
			{
				targetPlayer = PlayerType.Opponent;
			}
			List<GameObject> objects = null;
			if (target == StampTargetEnum.PinMeter)
			{
				objects = this.GetPinMeterTargets();
			}
			else if (target == StampTargetEnum.Ability)
			{
				GemType color = (GemType)values["TriggerMinVal2"];
				objects = this.GetAbilityTargets(targetPlayer, color, abilityChargeAmount);
			}
			else if (target == StampTargetEnum.PinCount)
			{
				objects = this.GetPinCountTargets();
			}
			List<StampInfo> stampList = new List<StampInfo>();
			foreach (GameObject stampTarget in objects)
			{
				StampInfo item = new StampInfo();
				item.stampTarget = stampTarget;
				stampList.Add(item);
			}
			yield return base.StartCoroutine(this.StampEffectSequenceCo(stampList, false));
		}
		yield break;
	}

	/// <summary>
	/// isShuffle replaces the per-cell stamps with a single stamp at the cells' average position
	/// and no target object. Otherwise each cell gets a record carrying its grid cell, which keeps
	/// that stamp alive past the end of the sequence.
	/// </summary>
	public IEnumerator StampEffectSequenceCo(List<PZGameGridCell> targets, bool forceDestroy = false, bool forceDisable = false, bool isShuffle = false)
	{
		if (this.DisableStampEffect || forceDisable)
		{
			yield return null;
		}
		else
		{
			List<StampInfo> stampList = new List<StampInfo>();
			if (isShuffle)
			{
				StampInfo item = new StampInfo();
				item.stampPos = this.GetShuffleCenterPoint(targets);
				stampList.Add(item);
			}
			else
			{
				foreach (PZGameGridCell pzgameGridCell in targets)
				{
					StampInfo item2 = new StampInfo();
					item2.gc = pzgameGridCell;
					item2.stampTarget = pzgameGridCell.gameObject;
					stampList.Add(item2);
				}
			}
			yield return base.StartCoroutine(this.StampEffectSequenceCo(stampList, forceDestroy));
		}
		yield break;
	}

	/// <summary>
	/// Sets GemIcon from gem-modifier data while the board runs its gem-mod spawn interval effect,
	/// and from the selected ability's form otherwise. It then plays the show tween, waits 0.75 s,
	/// and plays the hide tween with the burst sound. The same icon choice is repeated for each
	/// flying icon and each stamp.
	/// </summary>
	public IEnumerator StampEffectSequenceCo(List<StampInfo> stampList, bool forceDestroy = false)
	{
		List<StampInfo> stampedList = new List<StampInfo>();
		Transform stampPoint = Singleton<ParticleCanvasController>.Instance.VFXSpawnPointAbility;
		if (PZGameBoard.Instance.isExecutingGemModSpawnIntervalEffect)
		{
			// GemModifierID must name a GemModifier value or Enum.Parse throws. Texture strength
			// is 1 except for Multiplier, which uses the match's GemModStrength; RandomMod always
			// uses a fixed texture.
			GemModifier gemModifier = (GemModifier)Enum.Parse(typeof(GemModifier), Singleton<WPGame>.Instance.CurrentMatchGemModSpawnData.GemModifierID);
			GemModifierData data = GemModifierDataManager.Instance.GetData(gemModifier.ToString(), true);
			int strength = 1;
			if (gemModifier == GemModifier.Multiplier)
			{
				strength = Singleton<WPGame>.Instance.CurrentMatchGemModSpawnData.GemModStrength;
			}
			string texturePath = data.GetTexturePath(1, strength);
			if (gemModifier == GemModifier.RandomMod)
			{
				texturePath = "VFX/Textures/VFX_UI_RandomModifier";
			}
			this.GemIcon.SetSprite(LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(texturePath, typeof(Sprite)) as Sprite);
		}
		else
		{
			this.GemIcon.SetSprite(Singleton<BattleHudController>.Instance.SelectedAbility.Item.Form);
		}
		this.DestroyDupTile();
		this.StampEffectStartShow.Play();
		yield return new WaitForSeconds(0.75f);
		this.StampEffectStartHide.Play();
		Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(this.BurstSound, false);
		float speed = this.MinimumFlyTime;
		for (int i = 0; i < stampList.Count; i++)
		{
			GameObject stampTarget = stampList[i].stampTarget;
			GameObject flyng = stampPoint.InstantiateAsChild(this.StampEffectFlyPrefab);
			stampList[i].flyObj = flyng;
			PZGameGemModifierIcon componentInChildren = flyng.GetComponentInChildren<PZGameGemModifierIcon>(true);
			if (componentInChildren != null)
			{
				if (PZGameBoard.Instance.isExecutingGemModSpawnIntervalEffect)
				{
					GemModifier gemModifier2 = (GemModifier)Enum.Parse(typeof(GemModifier), Singleton<WPGame>.Instance.CurrentMatchGemModSpawnData.GemModifierID);
					GemModifierData data2 = GemModifierDataManager.Instance.GetData(gemModifier2.ToString(), true);
					int strength2 = 1;
					if (gemModifier2 == GemModifier.Multiplier)
					{
						strength2 = Singleton<WPGame>.Instance.CurrentMatchGemModSpawnData.GemModStrength;
					}
					string texturePath2 = data2.GetTexturePath(1, strength2);
					if (gemModifier2 == GemModifier.RandomMod)
					{
						texturePath2 = "VFX/Textures/VFX_UI_RandomModifier";
					}
					componentInChildren.SetSprite(LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(texturePath2, typeof(Sprite)) as Sprite);
				}
				else
				{
					componentInChildren.SetSprite(Singleton<BattleHudController>.Instance.SelectedAbility.Item.Form);
				}
			}
			flyng.ChangeLayer(stampPoint.gameObject.layer);
			Vector3 source = flyng.transform.position;
			// Records with no target object, such as the shuffle center, fly to stampPos instead.
			Vector3 dest = (!(stampTarget == null)) ? stampTarget.transform.position : stampList[i].stampPos;
			if (flyng != null)
			{
				int num = 3;
				Vector3[] vectors = new Vector3[num];
				vectors[0] = source;
				// The middle waypoint sits halfway between source and dest except on x, where it
				// is only 30% of the way, which bends the path. For example, source (0,0,0) to
				// dest (10,10,0) gives (3,5,0).
				vectors[1] = Vector3.Lerp(source, dest, 0.5f);
				vectors[1].x = Mathf.Lerp(source.x, dest.x, 0.3f);
				vectors[2] = dest;
				Hashtable hashtable = new Hashtable();
				hashtable.Add("path", vectors);
				hashtable.Add("time", speed);
				hashtable.Add("easeType", iTween.EaseType.linear);
				// When the flight ends, iTween sends SpawnStamp2 to this object, passing a
				// hashtable with this record and the shared stampedList.
				hashtable.Add("oncomplete", "SpawnStamp2");
				Hashtable hashtable2 = new Hashtable();
				hashtable2.Add("stampInfo", stampList[i]);
				hashtable2.Add("stampedList", stampedList);
				hashtable.Add("oncompleteparams", hashtable2);
				hashtable.Add("oncompletetarget", base.gameObject);
				Vector3 vectorShrink = new Vector3(this.TargetScale, this.TargetScale, 1f);
				iTween.MoveTo(flyng, hashtable);
				iTween.ScaleTo(flyng, vectorShrink, speed);
			}
			yield return new WaitForSeconds(this.FlyInterval);
		}
		// Waits until SpawnStamp has added a record for every flight; an empty stampList passes
		// straight through.
		while (stampedList.Count != stampList.Count)
		{
			yield return null;
		}
		yield return new WaitForSeconds(this.DestroyDelayAfterStamp);
		if (this.mAbilityEffectDoneCallback != null)
		{
			this.mAbilityEffectDoneCallback(this.mAbilityEffectDoneCallbackParam);
			this.mAbilityEffectDoneCallback = null;
			this.mAbilityEffectDoneCallbackParam = null;
		}
		// Runs after the callback, so this sequence's non-board stamps are still on screen while
		// the callback runs.
		this.DestroyNonPuzzleStamps(forceDestroy);
		yield break;
	}

	/// <summary>
	/// Unpacks the single iTween completion parameter into the record and the list it must be
	/// reported to.
	/// </summary>
	private void SpawnStamp2(Hashtable parameters)
	{
		StampInfo info = parameters["stampInfo"] as StampInfo;
		List<StampInfo> stampedList = parameters["stampedList"] as List<StampInfo>;
		this.SpawnStamp(info, stampedList);
	}

	/// <summary>
	/// Replaces the flying icon with a stamp at the icon's final position, scaled to TargetScale.
	/// It then adds the record to stampedList, which releases the sequence's wait once all records
	/// arrive. The list is registered in stampedLists only once.
	/// </summary>
	private void SpawnStamp(StampInfo info, List<StampInfo> stampedList)
	{
		Transform transform = Singleton<ParticleCanvasController>.Instance.VFXSpawnPointAbility;
		Vector3 position = info.flyObj.transform.position;
		UnityEngine.Object.Destroy(info.flyObj);
		GameObject gameObject = transform.InstantiateAsChild(this.StampEffectStampPrefab);
		gameObject.transform.position = position;
		gameObject.transform.localScale = new Vector3(this.TargetScale, this.TargetScale, 1f);
		gameObject.ChangeLayer(transform.gameObject.layer);
		info.stampObj = gameObject;
		PZGameGemModifierIcon componentInChildren = gameObject.GetComponentInChildren<PZGameGemModifierIcon>(true);
		if (componentInChildren != null)
		{
			if (PZGameBoard.Instance.isExecutingGemModSpawnIntervalEffect)
			{
				GemModifier gemModifier = (GemModifier)Enum.Parse(typeof(GemModifier), Singleton<WPGame>.Instance.CurrentMatchGemModSpawnData.GemModifierID);
				GemModifierData data = GemModifierDataManager.Instance.GetData(gemModifier.ToString(), true);
				int num = 1;
				if (gemModifier == GemModifier.Multiplier)
				{
					num = Singleton<WPGame>.Instance.CurrentMatchGemModSpawnData.GemModStrength;
				}
				string texturePath = data.GetTexturePath(1, num);
				if (gemModifier == GemModifier.RandomMod)
				{
					texturePath = "VFX/Textures/VFX_UI_RandomModifier";
				}
				componentInChildren.SetSprite(LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadResource(texturePath, typeof(Sprite)) as Sprite);
			}
			else
			{
				componentInChildren.SetSprite(Singleton<BattleHudController>.Instance.SelectedAbility.Item.Form);
			}
		}
		stampedList.Add(info);
		if (!this.stampedLists.Contains(stampedList))
		{
			this.stampedLists.Add(stampedList);
		}
	}

	/// <summary>
	/// Removes at most one stamp: the first record, across every registered list, whose grid cell
	/// is the block's. A list emptied this way is unregistered, and setting i to the count ends the
	/// outer loop. A null block does nothing.
	/// </summary>
	public void DestroyStampsOnBoard(PZGameBlock block = null)
	{
		StampInfo info = null;
		if (block != null)
		{
			for (int i = 0; i < this.stampedLists.Count; i++)
			{
				List<StampInfo> list = this.stampedLists[i];
				for (int j = 0; j < list.Count; j++)
				{
					if (list[j].gc == block.gridCell)
					{
						info = list[j];
						list.RemoveAt(j);
						if (list.Count <= 0)
						{
							this.stampedLists.Remove(list);
						}
						i = this.stampedLists.Count;
						break;
					}
				}
			}
		}
		if (info != null)
		{
			UnityEngine.Object.Destroy(info.stampObj);
			info = null;
		}
	}

	/// <summary>
	/// Walks both lists backward so RemoveAt never skips an entry. Without forceDestroyAll only
	/// records with no grid cell are removed, leaving board-cell stamps registered; with it every
	/// stamp is destroyed. Emptied lists are unregistered.
	/// </summary>
	private void DestroyNonPuzzleStamps(bool forceDestroyAll = false)
	{
		for (int i = this.stampedLists.Count - 1; i >= 0; i--)
		{
			List<StampInfo> list = this.stampedLists[i];
			for (int j = list.Count - 1; j >= 0; j--)
			{
				bool flag = false;
				if (forceDestroyAll)
				{
					flag = true;
				}
				else if (list[j].gc == null)
				{
					flag = true;
				}
				if (flag)
				{
					UnityEngine.Object.Destroy(list[j].stampObj);
					list.RemoveAt(j);
				}
			}
			if (list.Count <= 0)
			{
				this.stampedLists.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Averages the cells' world positions; for example, cells at x 0 and 4 give x 2. An empty list
	/// divides zero by zero and yields NaN components.
	/// </summary>
	private Vector3 GetShuffleCenterPoint(List<PZGameGridCell> targets)
	{
		Vector3 a = Vector3.zero;
		foreach (PZGameGridCell pzgameGridCell in targets)
		{
			a += pzgameGridCell.transform.position;
		}
		a /= (float)targets.Count;
		return a;
	}

	public void SpawnDestroyConsumableFX()
	{
		Transform vfxspawnPointAbility = Singleton<ParticleCanvasController>.Instance.VFXSpawnPointAbility;
		vfxspawnPointAbility.InstantiateAsChild(this.ConsumableTileDestroyVFX);
		Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(this.DestroySound, false);
	}

	/// <summary>
	/// Acts only while ConsumableDupTile refers to a live object: it destroys that object and plays
	/// the destroy effect and sound.
	/// </summary>
	public void DestroyDupTile()
	{
		if (this.ConsumableDupTile != null)
		{
			UnityEngine.Object.Destroy(this.ConsumableDupTile);
			Singleton<BattleHudAbilityEffectsController>.Instance.SpawnDestroyConsumableFX();
		}
	}
}
