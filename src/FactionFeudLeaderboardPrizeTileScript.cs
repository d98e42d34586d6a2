/*
 * Shows a reward's image and, for amounts above one, a count such as "x5"; an amount of one or
 * less shows no text.
 */
using UnityEngine;
using UnityEngine.UI;

public class FactionFeudLeaderboardPrizeTileScript : MonoBehaviour 
{
	public Image 					prizeImage; 
	public Text						val_prizeAmt; 

	public void Populate(RewardEntry rewardEntry)
	{
		rewardEntry.LoadItemTextureToImage(prizeImage);
		if (rewardEntry.Amount > 1)
		{
			val_prizeAmt.text = "x" + rewardEntry.Amount.ToString();
		}
		else
		{
			val_prizeAmt.text = string.Empty;
		}
	}
}
