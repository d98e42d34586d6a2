/*
 * Shows one purchasable currency package and keeps its sale and discount panels current. Setup
 * copies the product values into properties, fills names and descriptions from StoreDataManager
 * data, then draws the sale and discount panels. While either is active, Update redraws both
 * panels about once a second. It clears each flag once StoreMain.GetTimeLeft reports that
 * saleEndDate has passed. GetCurrencyCount repeats that expiry check, so a caller gets the normal
 * count after a sale ends, even between updates.
 */
using System;
using UnityEngine;
using UnityEngine.UI;


public class StoreCashTile : StoreTile
{
    public Text ProductName;
    public Text ProductDescription;
    public Text UpsellText;
    public Text CostLabel;
    public Button ButtonBuyOffer;
    public Image ProductImage;

    /// <summary>
    /// Alternate names for three serialized fields; the description text also serves as the
    /// currency count label.
    /// </summary>
    public Text currencyCountLabel { get { return ProductDescription; } }
    public Text packageCostLabel { get { return CostLabel; } }
    public Image packageImage { get { return ProductImage; } }

    public LORNETIAText packageNameLabel;
    public GameObject saleRoot;
    public GameObject bonusRoot;
    public GameObject upsellRoot;
    public LORNETIAText currencyCountLabel_Bonus;
    public LORNETIAText currencyCountLabel_Sale;
    public GameObject saleTimerRoot;
    public LORNETIAText saleTimerLabel;
    public LORNETIAText saleEndsLabel;
    public GameObject popularChoiceRoot;
    public Image saleCountSlash;
    public LORNETIAText freeLabel;

    public GameObject discountRoot;
    public GameObject discountTimerRoot;
    public LORNETIAText discountSaleTimerLabel;
    public LORNETIAText discountSaleEndsLabel;
    public Image discountPriceSlash;
    public LORNETIAText discountPriceLabel;
    public LORNETIAText bonusLabel;

    public AudioClip clickSound;

    /// <summary>
    /// A negative value means no refresh has run yet, so the first Update with an active sale or
    /// discount refreshes at once.
    /// </summary>
    private float lastUpdate = -1f;

    // Properties of the StoreItem.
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
    public DateTime saleEndDate { get; set; }
    public bool popularChoice { get; set; }
    public KFFIAPProduct itemData { get; set; }
    public int mPriceInUSD { get; set; }
    public int replacedPrice { get; set; }

    public void Populate()
    {
    }

    // Action when 'Buy' is pressed.
    public void OnBuyButtonClicked()
    {
        OnClick();

        // Play sound.
        Singleton<LORNETIASoundPlayer>.Instance.Play(clickSound);
    }

    // Fills fields for a StoreTile.
    public void Setup(OnProcess process, int itemindex, string packageid,
        string packageimage, string productid, string packagename, string formattedprice, string formattedreplacedprice,
        int currencycount, bool popularchoice, bool _sale, bool _discount, int salecount, DateTime saleenddate, KFFIAPProduct itemdata,
        int usd_price, int replaced_price)
    {
        base.Setup(process, itemindex);

        packageID = packageid;
        productID = productid;
        packageImageFilename = packageimage;
        packageName = packagename;
        formattedPrice = formattedprice;

        formattedReplacedPrice = formattedreplacedprice;
        currencyCount = currencycount;
        sale = _sale;
        discount = sale ? false : _discount;		//NOTE: Sale is priority event, discount will be disabled when sale is enable.
        saleCount = salecount;
        saleEndDate = saleenddate;
        popularChoice = popularchoice;
        itemData = itemdata;

        mPriceInUSD = usd_price;
        replacedPrice = replaced_price;

        // Store data can be missing, in which case each label below falls back to an empty string.
        StoreData store_data = StoreDataManager.Instance.GetData(packageid, true);

        if (ProductName != null)
        {
            ProductName.text = store_data != null ? store_data.Name : string.Empty;
        }

        if (ProductDescription != null)
        {
            ProductDescription.text = store_data != null ? store_data.Description : string.Empty;
        }

        if (UpsellText != null)
        {
            UpsellText.text = store_data != null ? store_data.UpsellText : string.Empty;
        }

        if (upsellRoot != null)
        {
            // The upsell block shows only when the upsell text has non-space content.
            upsellRoot.SetActive(UpsellText != null && !string.IsNullOrEmpty(UpsellText.text.Trim()));
        }

        if (packageNameLabel != null)
        {
            packageNameLabel.text = packagename;
        }

        if (currencyCountLabel != null)
        {
            // Without a dedicated sale label, the main count label shows the sale amount.
            // Otherwise it keeps the normal amount, and the sale label shows the sale one.
            // Example: 1000 normal and 1200 on sale, with no sale label, gives "1200" here.
            if (sale && currencyCountLabel_Sale == null)
            {
                currencyCountLabel.text = LORNETIALocalization.GetFormattedNumber(salecount);
            }
            else
            {
                currencyCountLabel.text = LORNETIALocalization.GetFormattedNumber(currencycount);
            }
        }

        if (packageCostLabel != null)
        {
            packageCostLabel.text = formattedPrice;
        }

        if (packageImage != null)
        {
            LORNETIASingleton<LORNETIAResourceManager>.Instance.LoadOnDemandLooseTextureToImage(packageImageFilename, packageImage);
        }

        UpdateSalePanel();
        UpdateDiscountPanel();

        if (popularChoiceRoot != null)
        {
            popularChoiceRoot.SetActive(popularChoice);
        }
    }

    /// <summary>
    /// UpdateSaleStatus runs first, so an expired sale is cleared before the count is chosen.
    /// </summary>
    public int GetCurrencyCount()
    {
        UpdateSaleStatus();
        return (sale) ? saleCount : currencyCount;
    }

    private void UpdateSalePanel()
    {
        if (saleRoot != null)
        {
            saleRoot.SetActive(sale);
        }

        if (sale)
        {
            int days;
            int hours;
            int minutes;
            int seconds;
            // The success result is ignored here; UpdateSaleStatus handles expiry.
            GetTimeLeft(out days, out hours, out minutes, out seconds);

            if (currencyCountLabel_Bonus != null)
            {
                // The bonus label shows the extra amount (for example 1200 - 1000 = 200) and is
                // hidden when the sale amount is not larger.
                currencyCountLabel_Bonus.gameObject.SetActive(saleCount > currencyCount);
                currencyCountLabel_Bonus.text = LORNETIALocalization.GetFormattedNumber(saleCount - currencyCount);
            }

            if (saleCountSlash != null)
            {
                saleCountSlash.gameObject.SetActive(saleCount > currencyCount);
            }

            if (freeLabel != null)
            {
                freeLabel.gameObject.SetActive(saleCount > currencyCount);
            }

            if (currencyCountLabel_Sale != null)
            {
                currencyCountLabel_Sale.text = LORNETIALocalization.GetFormattedNumber(saleCount);
            }

            if (saleTimerRoot != null)
            {
                // DateTime.MaxValue marks a sale with no end, so the countdown parts are hidden.
                saleTimerRoot.gameObject.SetActive(saleEndDate != DateTime.MaxValue);
            }

            if (saleEndsLabel != null)
            {
                saleEndsLabel.gameObject.SetActive(saleEndDate != DateTime.MaxValue);
            }

            if (saleTimerLabel != null)
            {
                if (saleEndDate == DateTime.MaxValue)
                {
                    saleTimerLabel.text = string.Empty;
                }
                else
                {
                    // Days fold into the hour field: 1 day, 3 h, 5 min and 9 s prints "27:05:09".
                    saleTimerLabel.text = string.Format("{0}:{1:D2}:{2:D2}", days * 24 + hours, minutes, seconds);
                }
            }
        }
    }

    private void UpdateDiscountPanel()
    {
        if (discountRoot != null)
        {
            discountRoot.SetActive(discount);
        }

        if (discount)
        {
            int days;
            int hours;
            int minutes;
            int seconds;
            GetTimeLeft(out days, out hours, out minutes, out seconds);

            if (discountPriceSlash != null)
            {
                // The strike-through shows only when the replaced USD price is above the current
                // one.
                discountPriceSlash.gameObject.SetActive(replacedPrice > mPriceInUSD);
            }

            // With both labels present, the discount label gets the current price and the cost
            // label gets the replaced price. With only the cost label, it keeps the current price.
            if ((discountPriceLabel != null) && (packageCostLabel != null))
            {
                discountPriceLabel.text = formattedPrice;
                packageCostLabel.text = formattedReplacedPrice;

            }
            else if (packageCostLabel != null)
            {
                packageCostLabel.text = formattedPrice;
            }


            if (discountTimerRoot != null)
            {
                // The discount countdown also reads saleEndDate, since GetTimeLeft always measures
                // to that date.
                discountTimerRoot.gameObject.SetActive(saleEndDate != DateTime.MaxValue);
            }

            if (discountSaleEndsLabel != null)
            {
                discountSaleEndsLabel.gameObject.SetActive(saleEndDate != DateTime.MaxValue);
            }

            if (discountSaleTimerLabel != null)
            {
                if (saleEndDate == DateTime.MaxValue)
                {
                    discountSaleTimerLabel.text = string.Empty;
                }

                else
                {
                    discountSaleTimerLabel.text = string.Format("{0}:{1:D2}:{2:D2}", days * 24 + hours, minutes, seconds);
                }
            }
        }
        else if (packageCostLabel != null)
        {
            // Without a discount, the cost label is reset to the current price, which undoes the
            // label swap above once a discount ends.
            packageCostLabel.text = formattedPrice;
        }
    }

    private void UpdateSaleStatus()
    {
        int days;
        int hours;
        int minutes;
        int seconds;

        // GetTimeLeft is only evaluated while sale is on. A false result ends the sale and redraws
        // the panel, which hides saleRoot.
        if (sale && !GetTimeLeft(out days, out hours, out minutes, out seconds))
        {
            sale = false;
            UpdateSalePanel();
        }
    }

    private void UpdateDiscountStatus()
    {
        int days;
        int hours;
        int minutes;
        int seconds;

        // Works like UpdateSaleStatus: a false time-left result clears discount and redraws, which
        // hides discountRoot and restores the cost label.
        if (discount && !GetTimeLeft(out days, out hours, out minutes, out seconds))
        {
            discount = false;
            UpdateDiscountPanel();
        }
    }

    private bool GetTimeLeft(out int days, out int hours, out int minutes, out int seconds)
    {
        return StoreMain.GetTimeLeft(saleEndDate, out days, out hours, out minutes, out seconds);
    }

    /// <summary>
    /// Time.realtimeSinceStartup ignores Time.timeScale, so countdowns keep moving when time scale
    /// is zero. Once both flags are off, refreshing stops.
    /// </summary>
    private void Update()
    {
        if (sale || discount)
        {
            if (lastUpdate < 0 ||
                (Time.realtimeSinceStartup - lastUpdate >= 1.0f))
            {
                lastUpdate = Time.realtimeSinceStartup;

                // Each panel is drawn before its status check. When a check clears its flag, it
                // redraws that panel again in the off state.
                UpdateSalePanel();
                UpdateSaleStatus();
                UpdateDiscountPanel();
                UpdateDiscountStatus();
            }
        }
    }
}
