/*
 * Fills a match summary tile with the human player's remaining hit points, shown as a bar and as
 * text, and with their portrait. Populate does not touch the other text fields or the headers.
 */
using UnityEngine;
using UnityEngine.UI;

public class FactionFeudMatchSummaryTileScript : MonoBehaviour 
{
	public Text val_battle;
	public Text val_battlesWon;
	public Text val_injuries;
	public Text val_5ofAKindBonus;
	public Text val_movesBonuns;
	public Text val_lootBoxBonus;
	public Text val_completeVictory;

	public Image wrestlerPortrait;

	public Image healthBar;
	public Text val_hitPoints;

	public Text val_WarScore;

	public bool isVictory = false;

	public GameObject Header_Victory;
	public GameObject Header_Defeat;

	public UITweenController RevealTween;

	public void Populate()
	{
		// human player
		WrestlerItem selfWrestler = Singleton<WPGame>.Instance.Players [0].Wrestler;
		int cur = (int)Singleton<WPGame>.Instance.Players [0].HP;
		int max = selfWrestler.HP;
		// Current HP is truncated to an int first. For example, 45 of 60 gives a fill of 0.75 and
		// the text "45/60".
		float imageFillAmount = (float)cur / (float)max;
		healthBar.fillAmount = imageFillAmount;
		val_hitPoints.text = cur.ToString () + "/" + max.ToString ();

		LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage (selfWrestler.PortraitTextureBig, wrestlerPortrait, null);


	}
}
