using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InventoryTileScript : MonoBehaviour
{
	#region Tile Prefab References
	public Image ItemImage;
	public Text ItemAmount;
	public Text ItemAmountRed;
	public Text TPBonusAmount;
	public Text HealpackTimerText;
	public GameObject HealthpackTimerObject;
	public GameObject tpRoot;		//TP UI element to be hidden if it's a fuse item. By default this is set to the TP display on the poster UI object.
	public GameObject FuseGO;
	public GameObject[] RarityStars;
	public GameObject HighlightRoot;
	public GameObject StackObjectBlack;
	public GameObject StackObjectRed;
	#endregion

	#region Evo token objects
	public Text label;
	#endregion

	#region UI Tweens
	public UITweenController RevealTPBonusTween;
	public UITweenController PulseTween;
	public UITweenController EnbiggenTween;
	public UITweenController DebiggenTween;
	public UITweenController FadeOutTween;
	#endregion

	private bool wasActive = false;

	public LORNETIAText HealthPack_Timer;
	public GameObject HealthPackTimerObject;

	public AudioClip clickSound;

	public const string sFactionTokenID = "FactionToken";

	[NonSerialized]
	public int index;

	/// <summary>
	/// The object that populated this tile.
	/// </summary>
	public object data { get; private set; }

	public int quantity { get; private set; }

	System.Action<InventoryTileScript> mOnClick;

	/// <summary>
	/// Show/hide the stack display
	/// </summary>
	/// <param name="show"></param>
	public void ToggleStackDisplay(bool show)
	{
		if (show)
		{
			SwitchStackDisplay();
		}
		else
		{
			StackObjectBlack.SetActive(false);
			StackObjectRed.SetActive(false);
			ItemAmount.gameObject.SetActive(false);
			ItemAmountRed.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Bag tokens show the red stack and count; every other item, including non-currency data,
	/// shows the black ones.
	/// </summary>
	public void SwitchStackDisplay()
	{
		bool isBagToken = false;
		CurrencyData currency = data as CurrencyData;
		if (currency != null)
		{
			if (currency.CurrencyCategory == CurrencyCategoryEnum.BagToken)
			{
				isBagToken = true;
			}
		}

		if (StackObjectBlack != null)
		{
			StackObjectBlack.SetActive(!isBagToken);
		}
		if (StackObjectRed != null)
		{
			StackObjectRed.SetActive(isBagToken);
		}
		ItemAmount.gameObject.SetActive(!isBagToken);
		if (ItemAmountRed != null)
		{
			ItemAmountRed.gameObject.SetActive(isBagToken);
		}
	}

	/// <summary>
	/// Plays or stops the pulse only when the state changes, so repeated calls with the same value
	/// do nothing.
	/// </summary>
	public void SetHighlightActive(bool aActive)
	{
		if (PulseTween != null)
		{
			if (aActive && !wasActive)
			{
				PulseTween.Play();
				HighlightRoot.SetActive(true);
			}
			else if(!aActive && wasActive)
			{
				PulseTween.ForceEnd();
				HighlightRoot.SetActive(false);
			}
		}

		wasActive = aActive;
	}

	/// <summary>
	/// Stores the click callback and writes the count to both the black and red labels;
	/// SwitchStackDisplay decides which one is visible.
	/// </summary>
	protected void PopulateBase(int aQuantity, System.Action<InventoryTileScript> click)
	{
		mOnClick = click;

		quantity = aQuantity;
		if (ItemAmount)
		{
			ItemAmount.text = quantity.ToString();
		}
		if (ItemAmountRed)
		{
			ItemAmountRed.text = quantity.ToString();
		}
	}

	/// <summary>
	/// Populates this inventory tile with token data.
	/// </summary>
	/// <param name="token">The TokenData that populates this</param>
	/// <param name="aQuantity">The number of tokens in our inventory.</param>
	/// <param name="click">Callback for when our tile is clicked.</param>
	public void Populate(TokenData token, int aQuantity, System.Action<InventoryTileScript> click)
	{
		PopulateBase(aQuantity, click);
		data = token;

		if (ItemImage)
		{
			LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(
				token.TokenTexture,
				ItemImage);
		}
	}

	/// <summary>
	/// Populates this inventory tile with poster data.
	/// </summary>
	/// <param name="poster">InventoryPosterData that we will populate this tile with.</param>
	/// <param name="click">Callback for when our tile is clicked</param>
	public void Populate(InventoryPosterData poster, System.Action<InventoryTileScript> click = null)
	{
		PopulateBase(poster.tp, click);
		data = poster;

		if (poster.poster != null && ItemImage)
		{
			LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(
				poster.poster.PosterTexture, ItemImage);
		}

		if (FuseGO)
		{
			FuseGO.SetActive(poster.isFuse);
			if (poster.isFuse)
			{
				if (RarityStars != null)
				{
					// Shows one star per rarity point, capped at the number of star objects; for
					// example rarity 5 with 3 stars shows all 3.
					int len = Mathf.Min(RarityStars.Length, poster.rarity);
					for (int i = 0; i < len; i++)
					{
						if (RarityStars[i])
						{
							Image rarityImage = RarityStars[i].GetComponentInChildren<Image>();
							if (rarityImage != null && poster.poster != null && poster.poster.WrestlerToRecruit != null)
							{
								rarityImage.sprite = Singleton<SharedSpritesHolder>.Instance.GetRarityStarSprite(poster.poster.WrestlerToRecruit.Tier);
							}

							RarityStars[i].SetActive(true);
						}
					}


					//Disable the rest of the stars
					for (int i = len; i < RarityStars.Length; i++)
					{
						if (RarityStars[i])
						{
							RarityStars[i].SetActive(false);
						}
					}
				}

				if (tpRoot)
				{
					tpRoot.SetActive(false);
				}
			}
			else
			{
				if (tpRoot)
				{
					tpRoot.SetActive(true);
				}

			}
		}
	}

	/// <summary>
	/// Populate this invventory tile with CorrencyData.
	/// Sets the Image and starts the currency timers.
	/// </summary>
	/// <param name="gachaToken">Generic token to fill tile info with. (Can be FightCardTicket, GachaToken, FactionToken)</param>
	/// <param name="aQuantity">Quantity of this token we have in our inventory.</param>
	/// <param name="click">Callback used when clicking on this tile.</param>
	public void Populate(CurrencyData gachaToken, int aQuantity, System.Action<InventoryTileScript> click)
	{
		PopulateBase(aQuantity, click);
		data = gachaToken;

		// Must come after data is set, because the stack colour is chosen from data.
		SwitchStackDisplay();

		if (ItemImage)
		{
			gachaToken.LoadTextureToImage(ItemImage);
		}

		// Starts at once if the tile is already enabled; otherwise OnEnable starts the timer
		// later.
		BeginCurrencyTimers();
	}

	/// <summary>
	/// Populates this tile with Boost data.
	/// </summary>
	/// <param name="boost">BootData used to populate this tile.</param>
	/// <param name="aQuantity">Quantity of boosts we have in our invventory</param>
	/// <param name="click">Callback used when this tile is clicked.</param>
	public void Populate(BoostData boost, int aQuantity, System.Action<InventoryTileScript> click)
	{
		// Only the count and click are set; data and image stay as they were.
		PopulateBase(aQuantity, click);
	}

	public void PopulateEvoTokens(TokenData token, int requiredAmount, System.Action<InventoryTileScript> click)
	{
		PopulateBase(requiredAmount, click);
		data = token;

		if (ItemImage)
		{
			LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(
				token.TokenTexture,
				ItemImage);
		}

		int currentTokenAmount = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetTokenCount(token);
		ToggleStackDisplay(false);
		label.gameObject.SetActive(true);
		// Colours the owned count green when it covers the requirement and red when it does not;
		// for example 3/5 shows 3 in red.
		if (requiredAmount <= currentTokenAmount)
		{
			// you have enough
			label.text = string.Format("<color=#00ff00>{0}</color>/{1}", currentTokenAmount, requiredAmount);
		}
		else
		{
			// you don't have enough
			label.text = string.Format("<color=#ff0000>{0}</color>/{1}", currentTokenAmount, requiredAmount);
		}
	}

	/// <summary>
	/// Update the evolution tokens amount when we use them.
	/// This function just updates the amount on the inventory tile, it does not update player state.
	/// </summary>
	/// <param name="requiredAmount">Number of tokens we use.</param>
	public void UpdateEvoTokensAmount(int requiredAmount)
	{
		TokenData token = data as TokenData;
		if (token != null)
		{
			int currentTokenAmount = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetTokenCount(token); 
			if (requiredAmount <= currentTokenAmount)
			{
				// you have enough
				label.text = string.Format("<color=#00ff00>{0}</color>/{1}", currentTokenAmount, requiredAmount);
			}
			else
			{
				// you don't have enough
				label.text = string.Format("<color=#ff0000>{0}</color>/{1}", currentTokenAmount, requiredAmount);
			}
		}
	}

	/// <summary>
	/// Callback for touching one of these invventory tiles.
	/// </summary>
	public void OnClickItem()
	{
		if (mOnClick != null)
		{
			mOnClick(this);
			Singleton<LORNETIASoundPlayer>.Instance.PlayOneShot(clickSound, false);
		}
	}

	public void OnTriggerTPBonus()
	{
	}

	Coroutine mRout = null;

	/// <summary>
	/// Only the coroutine kept in mRout is stopped; UpdateRegenerationTimer runs are started
	/// without being kept, so they keep going.
	/// </summary>
	void ClearRoutine()
	{
		if (mRout != null)
		{
			StopCoroutine(mRout);
			mRout = null;
		}
	}

	/// <summary>
	/// Tiles reused from a pool restart their countdown when shown again, because OnDisable stops
	/// it.
	/// </summary>
	void OnEnable()
	{
		BeginCurrencyTimers();
	}

	void OnDisable()
	{
		ClearRoutine();
	}

	void Awake()
	{
		SetHighlightActive(false);
	}

	/// <summary>
	/// Any running timer is stopped first so one tile never runs two countdown loops; nothing
	/// starts on an inactive tile because StartCoroutine would fail there.
	/// </summary>
	void BeginCurrencyTimers()
	{
		//Determine which function to announce
		ClearRoutine();

		CurrencyData currency = data as CurrencyData;
		if (currency != null && isActiveAndEnabled)
		{
			switch (currency.CurrencyCategory)
			{
				case CurrencyCategoryEnum.HealthPack:
					mRout = StartCoroutine(HealthPackUpdateCoRoutine());
					break;

				case CurrencyCategoryEnum.FightCardToken:
					mRout = StartCoroutine(FightTicketUpdateCoRoutine(currency));
					break;
			}

			//Special handling for Dev Faction Tokens
			if (currency.ID == sFactionTokenID)
			{
				mRout = StartCoroutine(FactionTokenUpdateCoRoutine());
			}
		}
	}

	IEnumerator HealthPackUpdateCoRoutine()
	{
		LORNETIAText header = null;
		if (HealthPackTimerObject != null)
		{
			HealthPackTimerObject.SetActive(true);
			header = HealthPackTimerObject.GetComponent<LORNETIAText>();
		}

		bool done = false;
		bool max = false;
		// Loops once a second until the tile is disabled; done is never set.
		while (!done)
		{
			max = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.IsHealthPackBankMax();
			if (header != null)
			{
				header.enabled = !max;
			}

			if (max)
			{
				if (HealthPack_Timer != null)
				{
					HealthPack_Timer.text = LORNETIALocalization.Get("!!MAX");
				}
			}
			else
			{
				int time = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetTimeToRefillHealthPack();
				// The RegenTimerUpdating flag stops a new refresh from starting every second while
				// one is still pending.
				if (time <= 0 && !RegenTimerUpdating)
				{
					if (this.gameObject.activeInHierarchy)
					{
						StartCoroutine(UpdateRegenerationTimer());		//Make sure to check in on our health pack timer if we hit 0.
					}
				}
				else if (HealthPack_Timer != null)
				{
					HealthPack_Timer.text = PlayerInfoScript.BuildSeasonDaysString(time);
				}
			}

			if (ItemAmount)
			{
				ItemAmount.text = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(
					"HealthPack").ToString();
			}
			yield return new WaitForSeconds(1.0f);
		}
	}

	private bool RegenTimerUpdating = false;

	IEnumerator UpdateRegenerationTimer()
	{
		RegenTimerUpdating = true;
		// Slightly longer than the one-second tick so the refreshed time is in place before the
		// next display.
		yield return new WaitForSeconds(1.10f);		//Waiting for a second to allow our recover all to update so we don't get a flash of 00:00.  Request for updated time should never be at 00:00.
		// We are going to get this at some point and not every 10ish seconds in multiplayer.
		while (Singleton<ICMultiplayer>.Instance.IsBlocked())
		{
			yield return null;
		}
	
		// RegenTimerUpdating is cleared only when the needed screen exists; otherwise it stays
		// true and no further refresh starts from this tile.
		if (Singleton<UIManager>.Instance.DevFactionV2_Active)
		{
			Singleton<CurrencyManager>.Instance.RefreshAllCurrencyRegenerationTimer(CurrencyRegenerationTimerCallback);
		}
		else
		{
			UIScreen screen = Singleton<UIManager>.Instance.TryGetScreen<RosterInventoryController>();
			if (screen != null)
			{
				RegenTimerUpdating = false;
			}
		}
	}

	void CurrencyRegenerationTimerCallback(bool success, Dictionary<string, object> dict)
	{
		UIScreen screen = Singleton<UIManager>.Instance.TryGetScreen<InventoryController>();
		if (screen != null)
		{
			RegenTimerUpdating = false;
		}
		Singleton<SessionManager>.Instance.RequestCurrencyUpdate();
	}

	IEnumerator FightTicketUpdateCoRoutine(CurrencyData data)
	{
		LORNETIAText header = null;
		if (HealthPackTimerObject != null)
		{
			HealthPackTimerObject.SetActive(true);
			header = HealthPackTimerObject.GetComponent<LORNETIAText>();
		}

		DateTime nextTicketDate = MiscParams.FightCardTicketRestoreDate;
		uint nextTicketTStamp = nextTicketDate.UnixTimestamp();

		bool done = false;
		bool max = false;
		while (!done)
		{
			// Non-generic tickets keep max false, so they always show a countdown or hide it.
			if (data.ID.Equals("FightCardGenericTicket"))		//Only the generic ticket has a bank maximum.
			{
				max = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.IsFightTicketBankMax();
			}

			if (header != null)
			{
				header.enabled = !max;
			}

			if (max)
			{
				if (HealthPack_Timer != null)
				{
					HealthPack_Timer.text = LORNETIALocalization.Get("!!MAX");
				}
			}
			else if (HealthPack_Timer != null)
			{
				if (data.ID.Equals("FightCardPremiumTicket"))
				{
					//Do none of our timer stuff.
					HealthpackTimerObject.SetActive(false);
				}
				else
				{
					uint nowTStamp = TFUtils.ServerTimeUtc.UnixTimestamp();
					// Clamps at zero so the unsigned subtraction cannot wrap around once the
					// restore date has passed.
					uint nowDiff = nowTStamp > nextTicketTStamp ? 0u : nextTicketTStamp - nowTStamp;
					int time = (int)nowDiff;
					if (time > 0)
					{
						HealthPackTimerObject.SetActive(true);
						HealthPack_Timer.text = PlayerInfoScript.BuildSeasonDaysString(time);
					}
					else
					{
						HealthPackTimerObject.SetActive(false);
					}
				}
			}

			if (ItemAmount)
			{
				ItemAmount.text = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(
					data.ID).ToString();
			}
			yield return new WaitForSeconds(1.0f);
		}
	}

	IEnumerator FactionTokenUpdateCoRoutine()
	{
		LORNETIAText header = null;
		if (HealthPackTimerObject != null)
		{
			HealthPackTimerObject.SetActive(true);
			header = HealthPackTimerObject.GetComponent<LORNETIAText>();
		}

		CurrencyData cdata = CurrencyDataManager.Instance.GetData(sFactionTokenID, true);

		bool done = false;
		bool max = false;
		while (!done)
		{
			int count = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(sFactionTokenID);
			// At or above the regeneration cap the countdown is replaced by the MAX text.
			max = count >= cdata.RegenerationMax;

			if (header != null)
			{
				header.enabled = !max;
			}

			if (max)
			{
				if (HealthPack_Timer != null)
				{
					if (HealthPackTimerObject != null)
					{
						HealthPackTimerObject.SetActive(true);
					}
					HealthPack_Timer.text = LORNETIALocalization.Get("!!MAX");
				}
			}
			else
			{
				int time = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetTimeToRefillRegenerationCurrency(sFactionTokenID, cdata.RegenerationTimeInMin);
				if (HealthPackTimerObject != null)
				{
					// Only a negative time triggers a refresh; zero still shows a countdown.
					if (time < 0)
					{
						HealthPackTimerObject.SetActive(false);

						if (this.gameObject.activeInHierarchy)
						{
							StartCoroutine(UpdateRegenerationTimer());		//Make sure to check in on our health pack timer if we hit 0.
						}
					}
					else
					{
						if (HealthPack_Timer != null)
						{
							HealthPack_Timer.text = PlayerInfoScript.BuildSeasonDaysString(time);
						}

						HealthPackTimerObject.SetActive(true);
					}
				}
			}

			if (ItemAmount)
			{
				ItemAmount.text = count.ToString();
			}
			yield return new WaitForSeconds(1.0f);
		}
	}
}
