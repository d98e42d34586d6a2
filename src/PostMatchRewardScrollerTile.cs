/*
 * Fills one reward tile. It sets the crate background from the crate type and open state, writes
 * the reward-type label, and spawns a PrizeButtonTileScript prefab under one of two anchors. The
 * loot spawn point is used for any crate type and the plain spawn point for None. Each Populate
 * call adds a new child without removing earlier ones.
 */
using UnityEngine;
using UnityEngine.UI;

public class PostMatchRewardScrollerTile : MonoBehaviour 
{
	#region Enums
	/// <summary>
	/// Only None, White, Silver and Gold have cases in SetLootCrateBGByType. Blue and Pink leave
	/// the background active with whatever sprite it already had.
	/// </summary>
	public enum LootCrateType
	{
		None,
		White,
		Silver,
		Gold,
		Blue,
		Pink,
	}
	#endregion

	#region Public Var
	public Image LootCrateBG;
	public Text val_RewardType;
	public GameObject RewardSpawnPoint;
	public GameObject LootRewardSpawnPoint;

	public Sprite LootCrateWhiteClosed;
	public Sprite LootCrateWhiteOpen;
	public Sprite LootCrateSilverClosed;
	public Sprite LootCrateSilverOpen;
	public Sprite LootCrateGoldClosed;
	public Sprite LootCrateGoldOpen;
	#endregion

	#region Public Func
	
	/// <summary>
	/// Always shows the open crate sprite and always spawns a prize tile, filled from a sprite,
	/// text and an optional click callback.
	/// </summary>
	public void Populate(LootCrateType lootCrateType, string rewardType, Sprite sprite, string text, bool spaceyLayout = false, bool showShadow = false, System.Action<GameObject> onClick = null)
	{
		SetLootCrateBGByType(lootCrateType, true);

		val_RewardType.text = rewardType;
		
		Transform spawnPoint =(lootCrateType != LootCrateType.None)? LootRewardSpawnPoint.transform : RewardSpawnPoint.transform;
		
		GameObject prefab = spawnPoint.InstantiateAsChild(UIPrefabs.GetPrefab(PrizeButtonTileScript.PREFAB_NAME));
		prefab.transform.localPosition = Vector3.zero;
		
		PrizeButtonTileScript script = prefab.GetComponent<PrizeButtonTileScript>();
		script.Populate(sprite, text, spaceyLayout, showShadow, onClick);
	}

	public void Populate(LootCrateType lootCrateType, string rewardType, RewardEntry reward = null, bool spaceyLayout = false, bool showShadow = false)
	{
		// The crate shows as open only when a reward is given. With a null reward, the closed
		// sprite shows and no prize tile is spawned.
		SetLootCrateBGByType(lootCrateType, (reward != null)? true : false);
		
		val_RewardType.text = rewardType;
		
		if (reward != null) 
		{
			Transform spawnPoint =(lootCrateType != LootCrateType.None)? LootRewardSpawnPoint.transform : RewardSpawnPoint.transform;
			
			GameObject prefab = spawnPoint.InstantiateAsChild(UIPrefabs.GetPrefab(PrizeButtonTileScript.PREFAB_NAME));
			prefab.transform.localPosition = Vector3.zero;
			
			PrizeButtonTileScript script = prefab.GetComponent<PrizeButtonTileScript>();
			script.Populate(reward, spaceyLayout, showShadow);
		}		
	}

	#endregion
	
	#region Private Func
	
	private void SetLootCrateBGByType (LootCrateType type, bool isOpen) 
	{
		// The background is activated first so each crate case shows; only the None case turns it
		// back off.
		LootCrateBG.gameObject.SetActive(true);
		
		switch (type) 
		{
			case LootCrateType.None: 
			{
				LootCrateBG.sprite = null;
				LootCrateBG.gameObject.SetActive(false);
				break;
			}
			case LootCrateType.White:
			{
				LootCrateBG.sprite = (!isOpen) ? LootCrateWhiteClosed : LootCrateWhiteOpen;
				break;
			}
			case LootCrateType.Silver:
			{
				LootCrateBG.sprite = (!isOpen) ? LootCrateSilverClosed : LootCrateSilverOpen;
				break;
			}
			case LootCrateType.Gold:
			{
				LootCrateBG.sprite = (!isOpen) ? LootCrateGoldClosed : LootCrateGoldOpen;
				break;
			}
		}
	}

	#endregion
}
