/*
 * Shows one purchasable currency package as a store tile, filling its name, amount, price and
 * image, and switching sale, discount and bonus promo panels on or off. SetupForConversionItem
 * copies its arguments into the tile's properties, writes the labels, then redraws the sale,
 * discount and bonus panels. The sale and discount states share the single saleEndDate, read
 * through StoreMain.GetTimeLeft. While either flag is set, Update redraws both panels about once
 * per real second and clears a flag once GetTimeLeft reports no time left.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class StoreGoldTile : StoreTile
{
	
	public Text ProductName;
	/// <summary>
	/// The currencyCountLabel, packageCostLabel and packageImage properties return RewardLabel,
	/// CostLabel and GoldImage, so writing through either name changes the same component.
	/// </summary>
	public Text currencyCountLabel { get { return RewardLabel; } }
	public Text RewardLabel;
	public Text RewardName;
	public Text CostLabel;
	public Text packageCostLabel { get { return CostLabel; } }
	public Button ButtonBuyOffer;
	public Image CashImage;
	public Image GoldImage;
	public Image packageImage { get { return GoldImage; } }
	public LORNETIAText packageNameLabel;
	public GameObject saleRoot;							// shows sale promo parts
	public GameObject bonusRoot;
	public LORNETIAText currencyCountLabel_Bonus;			// amount given above sale
	public LORNETIAText currencyCountLabel_Sale;				// amount given in total
	public GameObject saleTimerRoot;					// shows sale end timer parts
	public LORNETIAText saleTimerLabel;						// time remaining displayed here
	public LORNETIAText saleEndsLabel;						// sale ending in (or expired label)
	public GameObject popularChoiceRoot;
	public Image saleCountSlash;
	public LORNETIAText freeLabel;
	public GameObject discountRoot;						// shows discount promo parts
	public GameObject discountTimerRoot;				// shows discount end timer parts
	public LORNETIAText discountSaleTimerLabel;				// time remaining displayed here
	public LORNETIAText discountSaleEndsLabel;				// discount ending in (or expired label)
	public Image discountPriceSlash;
	public LORNETIAText discountPriceLabel;					// discounted price shown here
	public LORNETIAText bonusLabel;
	public AudioClip clickSound;

	/// <summary>
	/// A negative value means the panels have not been refreshed yet, so Update refreshes on its
	/// first call.
	/// </summary>
	private float lastUpdate = -1f;
	public string packageID { get; set; }
	public string packageImageFilename { get; set; }
	public string productID { get; set; }
	public string packageName { get; set; }
	public string formattedPrice { get; set; }
	public int currencyCount { get; set; }
	public bool sale { get; set; }
	public bool discount { get; set; }
	public int saleCount { get; set; }
	public string formattedReplacedPrice { get; set; }
	/// <summary>
	/// DateTime.MaxValue is treated as an open-ended sale or discount: timer parts are hidden and
	/// the timer text is emptied.
	/// </summary>
	public DateTime saleEndDate { get; set; }
	public bool popularChoice{ get; set; }
	public KFFIAPProduct itemData { get; set; }
	public int mPriceInUSD { get ; set ; }
	public int replacedPrice { get; set; }

	public void Populate()
	{
	}

	public void OnBuyButtonClicked()
	{
		OnClick();
		// Plays the click sound after OnClick has run.
		Singleton<LORNETIASoundPlayer>.Instance.Play(clickSound, false);
	}

	//used by conversion items
	public void SetupForConversionItem(StoreTile.OnProcess process, int itemindex, string packageid, string packageimage, 
	                                   int currencycount, int usd_price, float bonus, string _currency_id_from, string _currency_id_to)
	{
		base.Setup(process, itemindex);
		packageID = packageid;
		currencyCount = currencycount;
		packageImageFilename = packageimage;
		CurrencyData _datafrom = CurrencyDataManager.Instance.GetData(_currency_id_from, true);
		CurrencyData _datato = CurrencyDataManager.Instance.GetData(_currency_id_to, true);
		// The price label shows only the integer as text, e.g. 5 becomes "5", with no currency
		// sign added.
		formattedPrice = usd_price.ToString();
		StoreData _data = StoreDataManager.Instance.GetData(packageID, true);

		if(ProductName != null)
		{
			ProductName.text = _data != null ? _data.Name : String.Empty;
		}
		if(currencyCountLabel != null)
		{
			currencyCountLabel.text = LORNETIALocalization.GetFormattedNumber(currencycount);
			// Health pack currencies put their name after the count in this label and leave
			// RewardName empty; other categories show the name in RewardName instead.
			if(_datato.CurrencyCategory == CurrencyCategoryEnum.HealthPack)
				currencyCountLabel.text+=" "+_datato.CurrencyName;
		}
		if(RewardName != null)
		{
			RewardName.text = _datato.CurrencyCategory != CurrencyCategoryEnum.HealthPack ? _datato.CurrencyName:String.Empty;
		}
		if(packageCostLabel != null)
		{
			packageCostLabel.text = formattedPrice;
		}
		if(packageImage != null)
		{
			LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(packageImageFilename, packageImage, null, null, false, true, null, false);
		}
		// The discount panel runs after the cost label was set above, so an active discount
		// replaces that text with formattedReplacedPrice.
		UpdateSalePanel();
		UpdateDiscountPanel();
		UpdateConversionBonus(bonus);
		if(popularChoiceRoot != null)
		{
			popularChoiceRoot.SetActive(popularChoice);
		}
	}

	public void UpdateConversionBonus(float _bonus = 0)
	{
		// If no bonusRoot object, we no longer care about showing anything, so go no further
		if(bonusLabel == null || bonusRoot == null || _bonus <= 0)
		{
			return;
		}
		bonusRoot.SetActive(true);
		if(bonusLabel!=null)
		{
			// The bonus is shown with float ToString, e.g. 10 becomes "10", inserted into the
			// localized format.
			bonusLabel.text = string.Format(LORNETIALocalization.Get("!!PERCENT_BONUS"),_bonus.ToString());
		}
	}

	public int GetCurrencyCount()
	{
		// Re-checks expiry first, so an ended sale returns the base currencyCount.
		UpdateSaleStatus();
		
		return ((sale) ? saleCount : currencyCount);
	}

	private void UpdateSalePanel()
	{
		if(saleRoot != null)
		{
			saleRoot.SetActive(sale);
		}
		
		if(sale)
		{
			int days, hours, minutes, seconds;
			GetTimeLeft(out days, out hours, out minutes, out seconds);

			if(currencyCountLabel_Bonus != null)
			{
				// Shows the extra amount, e.g. saleCount 1200 and currencyCount 1000 give 200;
				// when the sale adds nothing the label, slash and free label are hidden.
				currencyCountLabel_Bonus.gameObject.SetActive(saleCount > currencyCount);
				currencyCountLabel_Bonus.text = LORNETIALocalization.GetFormattedNumber(saleCount - currencyCount);
			}
			
			if(saleCountSlash != null)
			{
				saleCountSlash.gameObject.SetActive(saleCount > currencyCount);
			}
			if(freeLabel != null)
			{
				freeLabel.gameObject.SetActive(saleCount > currencyCount);
			}
			
			if(currencyCountLabel_Sale != null)
			{
				currencyCountLabel_Sale.text = LORNETIALocalization.GetFormattedNumber(saleCount);
			}
			
			if(saleTimerRoot != null)
			{
				saleTimerRoot.gameObject.SetActive(saleEndDate != DateTime.MaxValue);
			}
			if(saleEndsLabel != null)
			{
				saleEndsLabel.gameObject.SetActive(saleEndDate != DateTime.MaxValue);
			}
			if(saleTimerLabel != null)
			{
				if(saleEndDate == DateTime.MaxValue)
				{
					saleTimerLabel.text = string.Empty;
				}
				else
				{
					// Days are folded into hours, e.g. 1 day, 3 h, 5 m, 9 s shows "27:05:09".
					saleTimerLabel.text = String.Format("{0}:{1:D2}:{2:D2}", (int) (days * 24 + hours), minutes, seconds);
				}
			}
		}
	}
	
	private void UpdateDiscountPanel()
	{
		if(discountRoot != null)
		{
			discountRoot.SetActive(discount);
		}
		
		if(discount)
		{
			int days, hours, minutes, seconds;
			GetTimeLeft(out days, out hours, out minutes, out seconds);

			if(discountPriceSlash != null)
			{
				// The slash over the old price shows only when replacedPrice is above mPriceInUSD.
				discountPriceSlash.gameObject.SetActive(replacedPrice > mPriceInUSD);
			}
			if(discountPriceLabel != null)
			{
				discountPriceLabel.text = formattedPrice;
			}

			if(discountTimerRoot != null)
			{
				discountTimerRoot.gameObject.SetActive(saleEndDate != DateTime.MaxValue);
			}
			if(discountSaleEndsLabel != null)
			{
				discountSaleEndsLabel.gameObject.SetActive(saleEndDate != DateTime.MaxValue);
			}
			if(discountSaleTimerLabel != null)
			{
				if(saleEndDate == DateTime.MaxValue)
				{
					discountSaleTimerLabel.text = string.Empty;
				}
				else
				{
					discountSaleTimerLabel.text = String.Format("{0}:{1:D2}:{2:D2}", (int) (days * 24 + hours), minutes, seconds);
				}
			}

			if(packageCostLabel != null)
			{
				// During a discount the cost label shows formattedReplacedPrice while
				// discountPriceLabel shows formattedPrice.
				packageCostLabel.text = formattedReplacedPrice;
			}
		}
		else if(packageCostLabel != null)
		{
			packageCostLabel.text = formattedPrice;
		}
	}
	
	private void UpdateSaleStatus()
	{
		int days, hours, minutes, seconds;
		// GetTimeLeft is only asked when sale is set; a false result ends the sale and the redraw
		// hides saleRoot.
		if(sale && !GetTimeLeft(out days, out hours, out minutes, out seconds))
		{
			sale = false;
			UpdateSalePanel();
		}
	}
	
	private void UpdateDiscountStatus()
	{
		int days, hours, minutes, seconds;
		// Same check as for the sale, using the same saleEndDate, so both expire together.
		if(discount && !GetTimeLeft(out days, out hours, out minutes, out seconds))
		{
			discount = false;
			UpdateDiscountPanel();
		}
	}

	private bool GetTimeLeft( out int days, out int hours, out int minutes, out int seconds)
	{
		// A true result is taken to mean time is still left before saleEndDate.
		return StoreMain.GetTimeLeft(saleEndDate, out days, out hours, out minutes, out seconds);
	}

	void Update()
	{
		if(sale || discount)
		{
			// realtimeSinceStartup ignores Time.timeScale, so countdowns keep ticking while the
			// game is paused. Each panel is redrawn before its status check, so an expiry found in
			// this pass is shown hidden in the same pass.
			if(lastUpdate < 0 || Time.realtimeSinceStartup - lastUpdate >= 1)
			{
				lastUpdate = Time.realtimeSinceStartup;
				UpdateSalePanel();
				UpdateSaleStatus();
				UpdateDiscountPanel();
				UpdateDiscountStatus();
			}
		}
	}
}
