/*
 * Shows the current wrestler's innate moves in up to ten fixed spawn nodes and switches their
 * tiles between equip and upgrade card types. Init runs once and looks up nodes by a two-digit
 * name suffix; Populate then creates each node's tile on first use, reuses it afterwards, and
 * hides tiles whose move is missing.
 */
using UnityEngine;
using UnityEngine.UI;

public class MoveToggleController : MonoBehaviour {

	public Transform InnateCardSpawnParent;
	public Transform LeanredCardsSpawnParent;

	Transform[] mInnateCardSpawnNodes = new Transform[10];
	GameObject[] mInnateCardsObjects = new GameObject[10];

	Transform[] mLearnedCardsSpawnNodes = new Transform[5];

	bool mIsInitDone = false;

	public Text EquipLearnToggleButton;

	public bool IsEquipMode = false;

	void OnEnable()
	{
	}

	/// <summary>
	/// Node i is a descendant, inactive ones and the parent included, whose name ends with i+1 in
	/// two digits: index 0 matches "01", index 9 matches "10". Nodes with no match stay null and
	/// are skipped by Populate.
	/// </summary>
	void Init()
	{
		if (mIsInitDone == true)
			return;

		Transform[] innateCardsChildren = null;

		if (InnateCardSpawnParent != null)
		{
			innateCardsChildren = InnateCardSpawnParent.GetComponentsInChildren<Transform>(true);

			for (int i=0; i<mInnateCardSpawnNodes.Length; i++)
			{
				string name = string.Format( "{0:D2}", i+1 );

				var child = innateCardsChildren.Find( m => m.name.EndsWith(name) );
				
				if (child != null)
				{
					mInnateCardSpawnNodes[i] = child;
				}
			}
		}

		if (LeanredCardsSpawnParent != null)
		{
			innateCardsChildren = LeanredCardsSpawnParent.GetComponentsInChildren<Transform>(true);
			
			for (int i=0; i<mLearnedCardsSpawnNodes.Length; i++)
			{
				string name = string.Format( "{0:D2}", i+1 );

				var child = innateCardsChildren.Find( m => m.name.EndsWith(name) );

				if (child != null)
				{
					mLearnedCardsSpawnNodes[i] = child;
				}
			}
		}

		mIsInitDone = true;
	}

	public void Populate(int slot = 0)
	{
		if (mIsInitDone == false)
		{
			Init();
		}

		WrestlerItem currentWres = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler();

		AbilityItem[] allAbilities = currentWres.InnateCards;

		// Tiles are created once per node and reused; a node with no move at its index keeps its
		// tile hidden.
		for (int i=0; i<mInnateCardSpawnNodes.Length; i++)
		{
			if (mInnateCardSpawnNodes[i] == null)
				continue;

			if (allAbilities[i] == null)
			{
				if (mInnateCardsObjects[i] != null)
					mInnateCardsObjects[i].SetActive(false);
				continue;
			}

			Transform thisSpawnNode = mInnateCardSpawnNodes[i];

			if (mInnateCardsObjects[i] == null)
			{
				mInnateCardsObjects[i] = thisSpawnNode.InstantiateAsChild( Singleton<RosterCustomizeController>.Instance.MoveTilePrefab );
			}

			mInnateCardsObjects[i].SetActive(true);

			MoveTileScript tile = mInnateCardsObjects[i].GetComponent<MoveTileScript>();

			tile.Wrestler = currentWres;

			// Equip mode gives Equip tiles, otherwise Upgrade; slot is passed through to each
			// tile.
			if (IsEquipMode)
			{
				tile.CardType = IsEquipMode ? MoveCardType.Equip : MoveCardType.Upgrade;
			}
			else
			{
				tile.CardType = MoveCardType.Upgrade;
			}
			tile.Populate( allAbilities[i], slot );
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

	/// <summary>
	/// Flips the mode and applies the new card type to every tile below this object, refreshing
	/// overlays without repopulating.
	/// </summary>
	public void OnClickToggleEquipLearn()
	{
		IsEquipMode = !IsEquipMode;

		ToggleButtonText();

		MoveCardType cardType = IsEquipMode ? MoveCardType.Equip : MoveCardType.Upgrade;

		MoveTileScript[] scripts = gameObject.GetComponentsInChildren<MoveTileScript>();
		
		foreach (var script in scripts)
		{
			script.CardType = cardType;
			script.RefreshOverlay();
		}
	}

	public void ToggleButtonText()
	{
		// The label names the other mode: "Learn" while in equip mode, "Equip" otherwise.
		string text = IsEquipMode ? "Learn" : "Equip";

		EquipLearnToggleButton.text = text;
	}
}
