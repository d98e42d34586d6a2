/*
 * Shows one wrestler card on the consumable screen: portrait, class gem icon, one colored pip per
 * ability, and a help panel of display-only move tiles with their parsed descriptions. Given null,
 * it shows a mystery portrait and hides everything else. Move tiles are rebuilt from the prefab on
 * every Populate. The portrait tint can be switched between fadedColor and white for highlighting.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConsumablesWrestlerItemScript : MonoBehaviour
{
	public Image wrestlerPortrait;

	public Image classIcon;

	public Image[] movePips;

	public Color fadedColor;

	public GameObject[] helpMoveTileParents;

	public GameObject helpMoveTilePrefab;

	public LORNETIAText[] helpMoveDescriptions;

	public Button helpMoveButton;

	/// <summary>
	/// Filled by UpdateMoveTiles in the order of helpMoveTileParents.
	/// </summary>
	private MoveTileScript[] moveTiles = new MoveTileScript[3];

	public void Populate (WrestlerItem wrestler)
	{
		if (wrestler == null)
		{
			if ((UnityEngine.Object)wrestlerPortrait != (UnityEngine.Object)null)
			{
				// Tint is reset to white so a portrait left faded by SetFaded does not carry over.
				wrestlerPortrait.color = Color.white;
				string oDLPath = ODLMiscDataManager.Instance.GetODLPath ("Mystery");
				LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage (oDLPath, wrestlerPortrait);
			}
			if ((UnityEngine.Object)classIcon != (UnityEngine.Object)null)
			{
				classIcon.gameObject.SetActive (value: false);
			}
			for (int i = 0; i < movePips.Length; i++)
			{
				movePips[i].gameObject.SetActive (value: false);
			}
			if ((UnityEngine.Object)helpMoveButton != (UnityEngine.Object)null)
			{
				helpMoveButton.gameObject.SetActive (value: false);
			}
		}
		else
		{
			if ((UnityEngine.Object)wrestlerPortrait != (UnityEngine.Object)null)
			{
				wrestlerPortrait.color = Color.white;
				LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage (wrestler.PortraitTextureBig, wrestlerPortrait);
			}
			if ((UnityEngine.Object)classIcon != (UnityEngine.Object)null)
			{
				int[] gemFocusList = wrestler.GetGemFocusList ();
				string superstarStyle = wrestler.Form.SSGroup.SuperstarStyle;
				// The class icon uses only the first entry of the gem focus list together with the
				// superstar style.
				classIcon.sprite = Singleton<SharedSpritesHolder>.Instance.GetClassGemSprite (gemFocusList[0], superstarStyle);
				classIcon.gameObject.SetActive (value: true);
			}
			for (int j = 0; j < movePips.Length; j++)
			{
				// Pips beyond the wrestler's ability count are hidden, e.g. two abilities with
				// three pips hide the third.
				if (j < wrestler.AbilitySet.Length)
				{
					Color gemColor = Singleton<SharedSpritesHolder>.Instance.GetGemColor (wrestler.AbilitySet[j].Form.CType);
					movePips[j].color = gemColor;
					movePips[j].gameObject.SetActive (value: true);
				}
				else
				{
					movePips[j].gameObject.SetActive (value: false);
				}
			}
			if ((UnityEngine.Object)helpMoveButton != (UnityEngine.Object)null)
			{
				helpMoveButton.gameObject.SetActive (value: true);
			}
			UpdateMoveTiles ();
			for (int k = 0; k < moveTiles.Length; k++)
			{
				// Tiles are filled only up to the ability count and only where UpdateMoveTiles
				// produced one; the rest stay as freshly instantiated.
				if (k < wrestler.AbilitySet.Length && moveTiles[k] != (UnityEngine.Object)null)
				{
					moveTiles[k].Wrestler = wrestler;
					moveTiles[k].CardType = MoveCardType.DisplayOnly;
					moveTiles[k].Populate (wrestler.AbilitySet[k]);
					helpMoveDescriptions[k].text = wrestler.AbilitySet[k].GetParsedDescription ();
				}
			}
		}
	}

	public void UpdateMoveTiles ()
	{
		// Without parents or a prefab it returns early and leaves moveTiles as they were.
		if (helpMoveTileParents == null || (UnityEngine.Object)helpMoveTilePrefab == (UnityEngine.Object)null)
		{
			return;
		}
		int num = 0;
		GameObject[] array = helpMoveTileParents;
		foreach (GameObject gameObject in array)
		{
			// Clears the parent's existing children before adding a fresh tile from the prefab.
			gameObject.transform.DestroyAllChildren ();
			GameObject gameObject2 = gameObject.InstantiateAsChild (helpMoveTilePrefab);
			moveTiles[num] = gameObject2.GetComponent<MoveTileScript> ();
			num++;
		}
	}

	public void SetFaded ()
	{
		if ((UnityEngine.Object)wrestlerPortrait != (UnityEngine.Object)null)
		{
			wrestlerPortrait.color = fadedColor;
		}
	}

	public void SetUnFaded ()
	{
		if ((UnityEngine.Object)wrestlerPortrait != (UnityEngine.Object)null)
		{
			wrestlerPortrait.color = Color.white;
		}
	}
}
