/*
 * Fills a trophy tile with a title, an optional faction flag and one prize tile per reward entry.
 * Populate clears the old prize tiles and stores the rewards. Update then waits a frame before
 * PopulateTiles builds the new tiles. Each new tile is filled by a coroutine once its
 * PrizeButtonTileScript is present.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FactionFeudLeaderboardTrophyTileScript : MonoBehaviour 
{
	public GameObject TrophyHeader;
	public UnityEngine.UI.Text val_trophyName;
	public GameObject PrizeTileTemplate;
	public GameObject PrizeGridRoot;
	public GameObject[] Spacers;

    public GameObject MyFactionFlagRoot;

	private int populateWaitTicks = 0;
	private bool isPopulating = false;

	private RewardEntry[] rewardArray;

    public void Populate (string trophyName, RewardEntry[] rewardArray, bool isMyRank = false)
	{
        // The template is reloaded on every call, so any value set in the inspector is replaced.
        PrizeTileTemplate = UIPrefabs.GetPrefab("frontEnd_prize_button_tile");
        if (string.IsNullOrEmpty(trophyName))
        {
            if (TrophyHeader != null)
            {
                TrophyHeader.SetActive(false);
            }
        }
        else if (val_trophyName != null)
        {
            val_trophyName.text = trophyName;
        }

        if (MyFactionFlagRoot != null)
        {
            if (isMyRank)
            {
                MyFactionFlagRoot.SetActive(true);
            }
            else
            {
                MyFactionFlagRoot.SetActive(false);
            }
        }


		// Spacers needs at least two entries. Hiding them first keeps them out of the clearing
		// loop below, which destroys only active children.
		Spacers [0].SetActive (false);
		Spacers [1].SetActive (false);
		// clear old prize goodies
		foreach (Transform tile in PrizeGridRoot.transform)
		{
			if(tile.gameObject.activeSelf)
				Destroy(tile.gameObject);
		}
		// Destroy takes effect at the end of the frame, so tile creation is put off. The first
		// Update raises the counter to 1, and the second calls PopulateTiles.
		populateWaitTicks = 0;
		isPopulating = true;

        this.rewardArray = rewardArray;

    }

	private void Update()
	{
		if (isPopulating)
		{
			if (populateWaitTicks < 1)
			{
				populateWaitTicks++;
			}
			else 
			{
				PopulateTiles ();
				isPopulating = false;
			}
		}
	}

	public void PopulateTiles ()
	{
        if (rewardArray != null) {
            for (int i = 0; i < rewardArray.Length; i++) {
                GameObject newTile = PrizeGridRoot.InstantiateAsChild (PrizeTileTemplate);
                newTile.SetActive (true);
                StartCoroutine (PopulatePrizeTile (newTile, rewardArray[i]));
            }
        }


		Spacers [0].SetActive (true);
		Spacers [1].SetActive (true);
		// The spacers are moved to the first and last child slots so that they bracket the newly
		// created tiles.
		Spacers [0].transform.SetSiblingIndex (0);
		Spacers [1].transform.SetSiblingIndex (Spacers [1].transform.parent.childCount - 1);
	}

	IEnumerator PopulatePrizeTile (GameObject tile, RewardEntry rewardEntry)
	{
		while (tile.GetComponent<PrizeButtonTileScript>() == null)
		{
			yield return 0;
		}

		tile.GetComponent<PrizeButtonTileScript>().Populate(rewardEntry);
	}

}
