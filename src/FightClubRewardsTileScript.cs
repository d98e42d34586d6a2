/*
 * Fills one node of a fight-card reward ladder. Populate sets the match number, prize icon and
 * amount, rarity stars, opponent and player portrait tiles, channel lines and colors, then darkens
 * the portraits so they are ready to be revealed. After that, ShowRevealSequence tints the
 * portraits after a short delay, and ChangeTier either jumps the node tweens to their end state
 * according to the State value or rewinds them. Populate stores either a currency or a
 * RewardEntry, and OnClickItem uses whichever one was stored to open the matching inventory modal.
 * Wrestler tiles are kept in two lists and reused across Populate calls, matched by wrestler
 * unique id.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using DG.Tweening;
 
public class FightClubRewardsTileScript : MonoBehaviour 
{
	public Text matchTitleText;
	public Text prizeAmountText;
	public GameObject mainBG;					// Main background image so we can flip it

	public GameObject wrestlerItemPrefab;		// The prefab from which to create the opponent and player wrestler tiles
	public Image prizeImage;					// The image which will display the cash, gear or poster
	public Image playerSSPortrait;				// When the player doesn't know the opponent, the player will be shown this image instead
	public Image oppSSPortrait;					// Same for the Opp wrestler
	public Image upperChannelImage;             // The image of the line coming into the main node
	public Image lowerChannelImage;             // The image of the line leaving the main node

	public GameObject RarityStarGroup; 			// even if there is a single star image, still have this group to show/hide it
	public GameObject[] RarityStars;
	/// <summary>
	/// Tiles created by PopulateWrestlerTile under the matching SS portrait; kept so later Populate
	/// calls can hide or reuse them and the reveal code can tint them.
	/// </summary>
	private List<WrestlerTileScript> oppTileScripts = new List<WrestlerTileScript>();
	private List<WrestlerTileScript> playerTileScripts = new List<WrestlerTileScript>();
	
	// Tween colored assets
	public Image[] BGColor1Images;
	public Image[] BGColor2Images; 	
	public Image[] AccentColor2Images; 	

	public GameObject fxAttachNode;
	public GameObject fxPrefab;

	public GameObject colorTweenTarget;
	/// <summary>
	/// Cached by Populate; SetColorTweens retargets only TweenColor components whose target equals
	/// this rect, and it stays null until Populate finds a colorTweenTarget.
	/// </summary>
	private RectTransform colorTweenTargetRect;

	//state for button behavior here

	private bool isFightCardJoined = false;

	public UITweenController FirstNodeStopTween;
	public UITweenController FirstNodeContTween;
	public UITweenController FirstNodeVictoryTween;
	public UITweenController MiddleNodeTween;
	public UITweenController CurrentNodeTween;
	public UITweenController FinalNodeVictoryTween;

	/// <summary>
	/// Set by Populate: odd values mirror the background and zero hides the lower channel line.
	/// </summary>
	public int index { get; private set; }

	public AudioClip clickSound;

	/// <summary>
	/// Both are cleared at the start of Populate and at most one is set again, only when prizeImage
	/// exists; OnClickItem checks rewardEntry first.
	/// </summary>
	private CurrencyData rewardCurrency = null;
	private RewardEntry rewardEntry = null;

	public float tweenDuration = 0.4f;
	
	private Action<InventoryTileScript> mOnClick;
	
	private Color mAccentColor2 = Color.white;

	/// <summary>
	/// Copied from data.reward.Amount, or 0 when there is no reward, and passed to the generic
	/// modal on click.
	/// </summary>
	private int RewardAmount =0;
	
	private void Awake()
	{
		// Replaces fxPrefab with whatever the prefab manager's FixPrefab returns, so FireNodeFX
		// instantiates that result.
		fxPrefab = LORNETIASingleton<LORNETIAPrefabManager>.Instance.FixPrefab(fxPrefab, false) as GameObject;
	}
	
	public enum State
	{
		Unset,
		Locked,
		NextMatch,
		Collected
	}
	
	private State mState;
	/// <summary>
	/// The setter only stores a changed value; ChangeTier reads the backing field to choose which
	/// tween to force to its end.
	/// </summary>
	public State state
	{
		get { return mState; }
		set
		{
			if (mState != value)
			{
				mState = value;
				switch (mState)
				{
					case State.Locked:
					break;
					
					case State.NextMatch:
					break;
					
					case State.Collected:
						break;
				}
			}
		}
	}

	// this function fits the prize img evenly in whichever dimension of its original dimensions set
	void FitPrizeImage(Vector2 iconOrigSize)
	{
		// Keeps the sprite's aspect ratio: the dominant side keeps its original size and the other
		// is scaled. Sprite bounds 2x1 in a 100x80 rect give 100x50; bounds 1x2 give 40x80.
		Vector2 rescaledRect;
		if (prizeImage.sprite.bounds.size.x > prizeImage.sprite.bounds.size.y) // width dominant
		{
			if (prizeImage.rectTransform != null)
			{
				rescaledRect = new Vector2(iconOrigSize.x, iconOrigSize.x * prizeImage.sprite.bounds.size.y / prizeImage.sprite.bounds.size.x);
				prizeImage.rectTransform.sizeDelta = rescaledRect;
			}
		}
		else
		{
			// A sprite with zero height and no larger width is skipped, so the height division
			// never divides by zero.
			if (prizeImage.sprite.bounds.size.y > 0 && prizeImage.rectTransform != null)// height dominant
			{
				rescaledRect = new Vector2(iconOrigSize.y * prizeImage.sprite.bounds.size.x / prizeImage.sprite.bounds.size.y, iconOrigSize.y);
				prizeImage.rectTransform.sizeDelta = rescaledRect;
			}
		}
	}

	/// <summary>
	/// Must run before ShowRevealSequence or ChangeTier, since it builds the tiles those methods
	/// tint. For each side, a non-null item list takes priority and the sprite list for that side
	/// is then ignored; only the first entry of either list is used.
	/// </summary>
	public void Populate(int aIndex, FightCardRewardsData.RewardItem data, Color BGColor1, Color BGColor2, Color AccentColor2, bool isLast, List<Sprite> oppPortraits, List<Sprite> playerPortraits, List<WrestlerItem> oppItems = null, List<WrestlerItem> playerItems = null, bool isJoined = false)
	{
		rewardEntry = null;
		rewardCurrency = null;
		if (data.reward != null)
			RewardAmount = data.reward.Amount;
		else
			RewardAmount = 0;
		
        index = aIndex;
        isFightCardJoined = isJoined;

        // Only odd indices change the scale here, e.g. index 3 gives (-1,1,1); an even index
        // leaves whatever scale the object already has.
        if (mainBG && index % 2 != 0)
        {
            mainBG.transform.localScale = new Vector3(-1, 1, 1);
        }

        if (lowerChannelImage)
        {
            // Index 0 hides the lower line and the last node hides the upper line.
            lowerChannelImage.gameObject.SetActive(index != 0);
        }

        if (upperChannelImage)
        {
            upperChannelImage.gameObject.SetActive(!isLast);
        }
        
		RarityStarGroup.SetActive(false);
		// If this reward is not a wrestler, let's default if off
		
		if (prizeImage)
		{
			// Currency icons load straight into prizeImage without refitting; every other reward
			// goes through a RewardEntry below.
			if (data.reward != null && data.reward.ItemRewarded.Currency != null) 
			{
				data.reward.ItemRewarded.Currency.LoadTextureToImage(prizeImage);
				rewardCurrency = data.reward.ItemRewarded.Currency;
			}
			else
			{
				// Captured before loading so FitPrizeImage scales against the layout size.
				Vector2 iconOrigSize = new Vector2(prizeImage.rectTransform.rect.width, prizeImage.rectTransform.rect.height);
				// We're actually using strings as IDs as we load both cash and wrestler rewards. 

				if (data.stringID.Contains(":")) // use as skin
				{
					var split = data.stringID.Split(':');
					rewardEntry = new RewardEntry(split[0], split[1]);
				}
				else // using for posters
				{
					rewardEntry = new RewardEntry(data.stringID, 1);
				}

				// The refit runs in the load callback, once the sprite's bounds are known.
				rewardEntry.LoadItemTextureToImage(prizeImage, (textureName, loadedTexture, loadTextureCallbackParam) => 
				{
					FitPrizeImage(iconOrigSize);
                });

                if (rewardEntry.ItemRewarded != null && rewardEntry.ItemRewarded.Poster != null)
                {
					WrestlerTier tier = WrestlerTier.Gold ;//Legacy has no tier concept
					if (rewardEntry.ItemRewarded.Poster.WrestlerToRecruit != null) 
					{
						tier = rewardEntry.ItemRewarded.Poster.WrestlerToRecruit.Tier;
					}
					
					int newRarity = rewardEntry.ItemRewarded.Poster.GetPosterRarity(); 
                    RarityStarGroup.SetActive(true);
					// light up the images, use appropriate art based on tier
					bool hide = true;
					// Stars below index newRarity are shown with the tier's sprite, and the rest
					// are hidden. With 5 stars and rarity 3, stars 0 to 2 show; a rarity at or
					// past the array length shows all of them.
					for (int i=0; i < RarityStars.Length; ++i)
					{
						if (i == newRarity)
							hide = false;
						RarityStars[i].SetActive(hide);
						if (hide == true)
						{
							UnityEngine.UI.Image img = RarityStars[i].GetComponent<UnityEngine.UI.Image>();
							if ( img != null)
							{
								img.sprite = Singleton<SharedSpritesHolder>.Instance.GetRarityStarSprite(tier);
							}
						}
					}
                }
			}
		}

		// load opponent wrestler tiles
		for (int i = 0; i < oppTileScripts.Count; ++i)
		{
			// Every earlier tile is hidden first, so only the one re-activated by
			// PopulateWrestlerTile stays visible.
			if (oppTileScripts[i])
				oppTileScripts[i].gameObject.SetActive(false);
		}
		if (oppItems != null)
		{
			if (oppItems != null && oppSSPortrait != null && oppItems.Count > 0)
			{
				PopulateWrestlerTile(oppTileScripts, oppSSPortrait.gameObject, oppItems[0], WrestlerTileMode.MapPortrait);
			}
		}
		else
		{
			// With no items, the first portrait sprite is shown on the SS portrait instead.
			if (oppPortraits != null && oppPortraits[0] != null && oppSSPortrait != null)
				oppSSPortrait.sprite = oppPortraits[0];
		}
		
		// load player wrestler tiles
		for (int i = 0; i < playerTileScripts.Count; ++i)
		{
			if (playerTileScripts[i])
				playerTileScripts[i].gameObject.SetActive(false);
		}
		if (playerItems != null)
		{
			if (playerItems != null && playerSSPortrait != null && playerItems.Count > 0)
			{
				PopulateWrestlerTile(playerTileScripts, playerSSPortrait.gameObject, playerItems[0], WrestlerTileMode.MapPortrait);
			}
		}
		else
		{
			if (playerPortraits != null)
				playerSSPortrait.sprite = playerPortraits[0];
		}

		PrepareForRevealSequence();
		
		// set color tweens. there can only be one at each tween element	
		if (colorTweenTarget != null)
			colorTweenTargetRect = colorTweenTarget.GetComponent<Transform>() as RectTransform;
		
		// Must be assigned before the SetColorTweens calls, which read it.
		mAccentColor2 = AccentColor2;
		
		SetColorTweens(MiddleNodeTween);
		SetColorTweens(FirstNodeStopTween);
		SetColorTweens(FirstNodeContTween);
		SetColorTweens(CurrentNodeTween);
		SetColorTweens(FinalNodeVictoryTween);
		SetColorTweens(FirstNodeVictoryTween);
		
		if (matchTitleText)
			matchTitleText.text = (aIndex + 1).ToString();
		
		if (prizeAmountText)
		{
			// An amount of 3 shows "x3"; an amount of 1 or no reward leaves the text empty.
			if (data.reward != null && data.reward.Amount > 1)
				prizeAmountText.text = "x" + data.reward.Amount.ToString();
			else
				prizeAmountText.text = string.Empty;
		}
		
		if (BGColor1Images != null)
		{
			for (int i = 0; i < BGColor1Images.Length; i++ )
			{
				if (BGColor1Images[i])
					BGColor1Images[i].color = BGColor1;
			}
		}
		
		if (BGColor2Images != null)
		{
			for (int i = 0; i < BGColor2Images.Length; i++ )
			{
				if (BGColor2Images[i])
					BGColor2Images[i].color = BGColor2;
			}
		}
		
		if (AccentColor2Images != null)
		{
			for (int i = 0; i < AccentColor2Images.Length; i++ )
			{
				if (AccentColor2Images[i])
					AccentColor2Images[i].color = AccentColor2;
			}
		}
	}

	/// <summary>
	/// Reuses the tile in list whose wrestler UniqueId matches the item; otherwise instantiates the
	/// prefab under _go and adds it to list. Returns null when there is no prefab or the instance
	/// lacks WrestlerTileScript, and that instance is not added. The tile is then shown, populated
	/// and scaled to 0.8.
	/// </summary>
	private WrestlerTileScript PopulateWrestlerTile(List<WrestlerTileScript> list, GameObject _go, WrestlerItem _item, WrestlerTileMode _mode)
	{
		if (wrestlerItemPrefab == null)
			return null;
		
		WrestlerTileScript cardScript = null;
		// check already created card for this battle
		for (int i = 0; i < list.Count; ++i)
		{
			if (list[i].Wrestler.UniqueId == _item.UniqueId)
			{
				cardScript = list[i];
				break;
			}
		}
		
		if (!cardScript)
		{
			GameObject go = (_go.InstantiateAsChild(wrestlerItemPrefab) as GameObject);
			cardScript = go.GetComponent<WrestlerTileScript>();
			if (cardScript)
			{
				list.Add(cardScript);
			}
		}
		
		
		if (cardScript)
		{
			cardScript.gameObject.SetActive(true);
			cardScript.TileMode = _mode;
			cardScript.Populate(_item);
			cardScript.transform.localScale = new Vector3(0.8f, 0.8f, 1.0f);
		}
		return cardScript;
	}
	 

	/// <summary>
	/// Blacks out tile portraits, hides their rarity groups and makes the SS portrait fully
	/// transparent; the SS portrait is touched only when its side has at least one tile.
	/// </summary>
	private void PrepareForRevealSequence( )
	{
		foreach (WrestlerTileScript script in oppTileScripts)
		{
			script.WrestlerPortrait.color = Color.black;
			oppSSPortrait.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
			if (script.RarityGroup)
				script.RarityGroup.SetActive(false);
			
		}
		foreach (WrestlerTileScript script in playerTileScripts)
		{
			script.WrestlerPortrait.color = Color.black;
			playerSSPortrait.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
			if (script.RarityGroup)
				script.RarityGroup.SetActive(false);
			
		}
	}

	/// <summary>
	/// StartCoroutine needs this GameObject to be active.
	/// </summary>
	public void ShowRevealSequence(bool isOppKnown, bool isCurrent = false)
	{
		StartCoroutine(RevealSequence(isOppKnown, isCurrent));
	}

	/// <summary>
	/// When isCurrent is set, only opponent tiles turn white and player tiles keep their color.
	/// Otherwise a known opponent turns red and player tiles turn white.
	/// </summary>
	private void RevealPortraits(bool isOppKnown, bool isCurrent)
	{
		if (isCurrent)
		{
			// Normal sequence, no tints, white, visible
			foreach (WrestlerTileScript oppScript in oppTileScripts)
			{
				oppScript.WrestlerPortrait.color = Color.white;
				oppSSPortrait.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
				if (oppScript.RarityGroup)
					oppScript.RarityGroup.SetActive(true);
			}
		}
		else
		{
			if (isOppKnown)
			{
				foreach (WrestlerTileScript oppScript in oppTileScripts)
				{
					oppScript.WrestlerPortrait.color = Color.red;
					oppSSPortrait.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
					if (oppScript.RarityGroup)
						oppScript.RarityGroup.SetActive(true);
				}
			}
			// The player's wrestler can always be revealed no matter what
			foreach (WrestlerTileScript playerScript in playerTileScripts)
			{
				playerScript.WrestlerPortrait.color = Color.white;
				playerSSPortrait.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
				if (playerScript.RarityGroup)
					playerScript.RarityGroup.SetActive(true);
			}
		}
	}

	private IEnumerator RevealSequence( bool isOppKnown, bool isCurrent)
	{	
		// WaitForSeconds uses scaled time, so a time scale of 0 holds the reveal.
		yield return new WaitForSeconds(0.15f);
		RevealPortraits(isOppKnown, isCurrent);
	}
	
	public void ChangeTier(bool currentTier, bool firstTile)
	{
		if (currentTier)
		{
			// Locked and Unset do nothing. NextMatch ends CurrentNodeTween for a joined card's
			// non-first tile and FirstNodeStopTween otherwise, then fully reveals the portraits.
			switch (mState)
			{
				case State.Locked:
					break;

				case State.NextMatch:
					if(!firstTile && isFightCardJoined)
						CurrentNodeTween.ForceEnd();
					else
						FirstNodeStopTween.ForceEnd();
			
					// Jump to active phase fully if the user has returned to this screen
					RevealPortraits(true, true);
					break;

				case State.Collected:
					if(!firstTile)
						MiddleNodeTween.ForceEnd();
					else
						// It's the first tile being displayed as a victory node
						FirstNodeContTween.ForceEnd();

					// This results in the opponent's portrait being immediately revealed when it's loaded into the victory state
					RevealPortraits(true, false);
					break;
			}
		}
		else
		{
			// Leaving the current tier rewinds only these two tweens.
			MiddleNodeTween.ResetToBeginning();
			CurrentNodeTween.ResetToBeginning();
		}
	}
	
	private void SetColorTweens(UITweenController cont)
	{
		// GetComponents reads only the controller's own GameObject, not its children.
		var tweenColors = cont.GetComponents<TweenColor>();

		foreach (TweenColor tc in tweenColors)
		{
			if (tc.target == colorTweenTargetRect)
			{
				tc.to = mAccentColor2;
			}
		}
	}
	
	public void FireNodeFX()
	{
		// Each call adds a new effect instance as a child of fxAttachNode.
		var go = fxAttachNode.InstantiateAsChild(fxPrefab) as GameObject;
	}
	
	public void OnClickItem()
	{
		Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(clickSound, false);

		if (rewardEntry != null)
		{
			if (rewardEntry.ItemRewarded != null && rewardEntry.ItemRewarded.Poster != null)
			{
				PosterData itemPoster = rewardEntry.ItemRewarded.Poster;
				// The poster modal is used when save data returns a wrestler for the poster's
				// WrestlerID; otherwise the description is overridden with the tagline key.
				WrestlerItem wrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetWrestlerFromFormId(itemPoster.WrestlerID);

				var posterData = new InventoryPosterData
				{
                    poster = itemPoster,
                    wrestler = wrestler,
                    tp = 0
				};

				if (wrestler != null)
				{
					InventoryModalsScript.ShowPoster(posterData);
				}
				else
				{
					InventoryModalsScript.ShowPosterOverrideDescription(posterData, "!!OFFERS_MOVEUPGRADE_100_TAGLINE");
				}
			}
			else if (rewardEntry.ItemRewarded != null && rewardEntry.ItemRewarded.Token != null)
			{
				InventoryModalsScript.ShowToken(rewardEntry.ItemRewarded.Token, rewardEntry.ItemRewarded.Balance);
			}
			else if (rewardEntry.ItemRewarded != null && rewardEntry.ItemRewarded.Skin != null)
			{
				// For skins, cosmetics e.g. t-shirt
				InventoryModalsScript.ShowReward(rewardEntry);
			}
		}
		else if (rewardCurrency != null)
		{
			string title = LORNETIALocalization.Get(rewardCurrency.CurrencyName);
			string description = LORNETIALocalization.Get(rewardCurrency.Description);
			
			if (rewardCurrency.CurrencyCategory == CurrencyCategoryEnum.HealthPack)
			{
				string outString = description;
				outString = outString.Replace("<heal_value>", MiscParams.HealthPackHealAmount.ToString());
				// Integer division, so 300 gives 5 and 90 gives 1, followed by the localized
				// MIN_ABBREV text.
				int regenDuration = MiscParams.HealthPackReplenishRate / 60;

				outString = outString.Replace("<regenerate_duration>", regenDuration.ToString() + LORNETIALocalization.Get("!!MIN_ABBREV"));

				int maxHealthPackCapacity = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetHealthPackCapacity();

				outString = outString.Replace("<current_max_cap>", maxHealthPackCapacity.ToString());

				int maxBankCapacity = MiscParams.HealthPackBankMax;

				outString = outString.Replace("<max_cap>", maxBankCapacity.ToString());

				// With a ratio of 0.25, bankRatio is 4, so cap_increase is 4 and cap_increase_base
				// is 1; the int casts truncate.
				float bankRatio = 1.0f / MiscParams.HealthPackBankRatio; // since this is in reciprocal :(
				float healRatio = bankRatio * MiscParams.HealthPackBankRatio;
				int ratioIncrease = (int)bankRatio;
				int ratioIncreaseBase = (int)healRatio;

				outString = outString.Replace("<cap_increase>", ratioIncrease.ToString());
				outString = outString.Replace("<cap_increase_base>", ratioIncreaseBase.ToString());

				description = outString;				
			}

			// The icon comes from prizeImage's current sprite, which the currency load set in
			// Populate.
			InventoryModalsScript.ShowGeneric(prizeImage.sprite, title, description, false, null, string.Empty, RewardAmount);
		}
	}
}
