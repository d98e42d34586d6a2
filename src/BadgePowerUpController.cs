/*
 * Drives the badge power-up panel. Populate takes a badge, shows its tile, builds a copy one level
 * higher, compares effect values between the two to fill a grid of bonus rows, and loads the price
 * and odds for the next level. OnClickPowerUp then checks the level cap and the player's soft
 * currency, deducts the cost, rolls 0–99 against the success chance and plays a success or fail
 * animation. On success the badge's level is raised and Populate runs again, so the panel
 * refreshes itself from the shared BadgeBefore, mBonusStats and mBadgePowerUpParam fields.
 * Populate must run before OnClickPowerUp, because the click reads the parameters it loads.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

public class BadgePowerUpController : Singleton<BadgePowerUpController>{

    /// <summary>
    /// One row of the power-up grid: an effect's value at the current and next level.
    /// GenerateBonusList fills it, and BadgePowerUpTileScript displays it.
    /// </summary>
    public class BonusStatInfo
    {
        public BadgeItem.ScriptType BonusType { get; set; }
        public WrestlerStat Stat { get; set; }
        public GemType GemColor { get; set; }
        public int LevelAfter { get; set; }
        public int BeforeVal { get; set; }
        public int AfterVal { get; set; }
        public string ParamName { get; set; }
        public string ParamUnit { get; set; }
    }

    public UITweenController ShowTween;
    public UITweenController HideTween;

    public UITweenController SuccessTween;
    public Transform SuccessTweenParent;
    
    public UITweenController FailTween;
    public Transform FailTweenParent;

    public GameObject TilePrefab;

    public VerticalLayoutGroup TileGrid;

    public BadgeItem BadgeBefore;
    public BadgeItem BadgeAfter;

    public Text CurrencyCost;
    public Text BadgeName;

    public Transform BadgeSpawnNode;
    /// <summary>
    /// The badge tile under BadgeSpawnNode is created on the first Populate and reused by later
    /// calls.
    /// </summary>
    GameObject mBadgeObj;

    public GameObject SuccessVFXPrefab;

    /// <summary>
    /// Holds the cost and success chance for going from the current level to the next. Populate
    /// sets it and OnClickPowerUp reads it.
    /// </summary>
    BadgePowerUpParamData mBadgePowerUpParam;

    List<BonusStatInfo> mBonusStats = new List<BonusStatInfo>();

    /// <summary>
    /// At max level this shows the badge and an error, then returns before the grid, cost and
    /// parameters are touched, so any values from an earlier call stay on screen.
    /// </summary>
    public void Populate(BadgeItem badge)
    {
        BadgeBefore = badge;

        if (mBadgeObj == null)
        {
            // The tile prefab comes from the roster train tab.
            mBadgeObj = BadgeSpawnNode.InstantiateAsChild(RosterTrainTabController.Instance.TilePrefab);
        }
        BadgeTileScript script = mBadgeObj.GetComponent<BadgeTileScript>();
        script.Populate(BadgeBefore);

        if (BadgeBefore.IsAtMaxLevel())
        {
            SimplePopupController.Instance.ShowMessage("can't level up anymore", string.Empty);
            LORNETIASoundPlayer.Instance.PlayErrorSound();

            return;
        }

        // A fresh badge of the same form, one level higher, used only to read what each effect
        // value would become. For example, a level 3 badge gets a level 4 preview.
        BadgeAfter = new BadgeItem(badge.Form);
        BadgeAfter.BadgeLevel = BadgeBefore.BadgeLevel + 1; //+1 for power up

        GenerateBonusList();

        // The grid is cleared first so that repeated Populate calls do not stack old rows.
        ClearGrid();

        foreach (BonusStatInfo info in mBonusStats)
        {
            GameObject Tile = TileGrid.transform.InstantiateAsChild(TilePrefab);

            BadgePowerUpTileScript tileScript = Tile.GetComponent<BadgePowerUpTileScript>();

            tileScript.Populate(info);
        }

        // The table is indexed by the current level: BadgeAfter.BadgeLevel - 1 equals
        // BadgeBefore.BadgeLevel, so a level 3 badge reads entry 3 for its upgrade to 4.
        mBadgePowerUpParam = BadgePowerUpParamDataManager.Instance.GetData(BadgeAfter.BadgeLevel - 1);

        CurrencyCost.text = mBadgePowerUpParam.CurrencyCost.ToString();

        BadgeName.text = BadgeBefore.Form.Name;

    }

    /// <summary>
    /// Walks the effects in order and adds a row only for those whose integer value grows at the
    /// next level.
    /// </summary>
    void GenerateBonusList()
    {
        mBonusStats.Clear();
         
        for (int i = 0; i < BadgeBefore.Form.Effects.Length; ++i)
        {
            // An empty effect script ends the whole scan, so effects after the first empty one are
            // never checked.
            if (BadgeBefore.Form.Effects[i].EffectScript == string.Empty)
            {
                return;
            }

            // Values are truncated to int before the comparison. For example, 2.9 → 3.4 becomes 2
            // → 3 and gets a row, while 2.1 → 2.8 becomes 2 → 2 and is skipped.
            int before = (int) BadgeBefore.GetEffectValue(i);
            int after = (int) BadgeAfter.GetEffectValue(i);

            if (after > before)
            {
                BonusStatInfo newInfo = new BonusStatInfo();

                // Enum.Parse throws if EffectType is not a GemType name.
                newInfo.GemColor = (GemType)Enum.Parse(typeof(GemType), BadgeBefore.Form.Effects[i].EffectType);
                newInfo.Stat = PlayerState.GetWrestlerStatForGemType(newInfo.GemColor);
                newInfo.BeforeVal = before;
                newInfo.AfterVal = after;
                newInfo.LevelAfter = BadgeAfter.BadgeLevel;

                string paramUnit = string.Empty;
                // These two scripts show a percent sign; every other script shows no unit.
                if (BadgeBefore.Form.Effects[i].EffectScript == "StatPercent" || BadgeBefore.Form.Effects[i].EffectScript == "GemWeight") paramUnit = "%";

                newInfo.ParamUnit = paramUnit;

                newInfo.BonusType = BadgeBefore.Form.Effects[i].ScriptType;

                mBonusStats.Add(newInfo);
            }

        }

    }

    public void OnClickPowerUp()
    {
        if (BadgeBefore.IsAtMaxLevel())
        {
            ShowAlreadyMaxPopup();
            return;
        }

        if (PlayerInfoScript.Instance.SaveData.ResourcesData.SoftCurrency < mBadgePowerUpParam.CurrencyCost)
        {
            ShowNoMoneyPopup();
            return;
        }

        // The cost is taken before the roll, so a failed attempt still spends the currency.
        PlayerInfoScript.Instance.SaveData.ResourcesData.SoftCurrency -= mBadgePowerUpParam.CurrencyCost;

        // With int arguments, Range returns 0–99, so SuccessChance works as a percentage. A chance
        // of 70 succeeds on rolls 0–69; 100 or more always succeeds, and 0 or less never does.
        int randRes = UnityEngine.Random.Range(0, 100);
        if (randRes < mBadgePowerUpParam.SuccessChance)
        {
            StartCoroutine(SuccessFlow());

            // StartCoroutine runs SuccessFlow up to its first wait, locking input and starting the
            // tween, before the level is raised and the panel redrawn.
            PowerUpBadge();
        }
        else
        {
            StartCoroutine(FailFlow());
        }
    }

    /// <summary>
    /// Input stays locked for the first half second of the tween. The success overlay's parent is
    /// hidden after another half second, one second in total.
    /// </summary>
    IEnumerator SuccessFlow()
    {
        InputLock.Lock();

        SuccessTween.Play();

        yield return new WaitForSeconds(0.5f);

        InputLock.Unlock();

        yield return new WaitForSeconds(0.5f);

        SuccessTweenParent.gameObject.SetActive(false);

    }

    /// <summary>
    /// Same timing as SuccessFlow, plus the error sound.
    /// </summary>
    IEnumerator FailFlow()
    {
        InputLock.Lock();

        FailTween.Play();
        LORNETIASoundPlayer.Instance.PlayErrorSound();

        yield return new WaitForSeconds(0.5f);

        InputLock.Unlock();

        yield return new WaitForSeconds(0.5f);

        FailTweenParent.gameObject.SetActive(false);

    }

    void ShowNoMoneyPopup()
    {
        string title = "Not Enough money";
        string message = "You do not have money to power up.";

        SimplePopupController.Instance.ShowMessage(title, message);

        LORNETIASoundPlayer.Instance.PlayErrorSound();

    }

    void ShowAlreadyMaxPopup()
    {
        string title = "The Badge is already at Max level";

        string message = "The Badge \n" +
                            BadgeBefore.Form.Name +
                            " \nis already at Max level";

        SimplePopupController.Instance.ShowMessage(title, message);

        LORNETIASoundPlayer.Instance.PlayErrorSound();

    }

    /// <summary>
    /// Raises the level on the BadgeBefore object itself, then repopulates for the next step. If
    /// the new level is the cap, Populate shows its "can't level up" message right away. The roster
    /// tab is then refreshed to show the new level.
    /// </summary>
    void PowerUpBadge()
    {
        BadgeBefore.BadgeLevel++;

        Populate(BadgeBefore);

        RosterTrainTabController.Instance.Populate();
    }

    public void ClearGrid()
    {
        TileGrid.transform.DestroyAllChildren();
    }
}
