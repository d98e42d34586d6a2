/*
 * Renders one gacha reward card: the item image, a row of stars or a text label, an optional
 * chase-prize background, and a colored sticker for wrestler posters. One Populate overload takes
 * a concrete result item with a single amount; the other takes GachaRewardTileData, which may
 * describe a min..max range. Both encode a wrestler value as tier plus rarity. The value modulo
 * the number of WrestlerTier values picks the star sprite, and the value divided by that count,
 * plus one, sets how many stars are visible. OnClick forwards the tile to OnClickCallback when one
 * is assigned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GachaRewardTileScript : MonoBehaviour
{
    // Public Delegate //
    public delegate void CallbackDelegate(GachaRewardTileScript tile);

    // Variables //
    [SerializeField] private Image image;
    /// <summary>
    /// Text label for TP amounts, ranges and skin names; hidden for wrestlers, which show stars
    /// instead.
    /// </summary>
    [SerializeField] private LORNETIAText range;
    /// <summary>
    /// Stars for an exact wrestler value; the From and To lists show the two ends of a range.
    /// </summary>
    [SerializeField] private List<Image> lstSingleStars;
    [SerializeField] private List<Image> lstFromStars;
    [SerializeField] private List<Image> lstToStars;
    [SerializeField] private GameObject SingleStarListObj;
    [SerializeField] private GameObject MultiStarListObj;
    [SerializeField] private Sprite bronzeSprite;
    [SerializeField] private Sprite silverSprite;
    [SerializeField] private Sprite goldSprite;
    [SerializeField] private Sprite emptySprite;
    [SerializeField] private GameObject background;
    [SerializeField] private GameObject foreground;
    /// <summary>
    /// Used as the background sprite for chase prizes. The foreground is hidden in that case.
    /// </summary>
    [SerializeField] private Sprite chasePrizeCardBg;

    [Header("Sticker")]
    [SerializeField] Image imgSticker;
    [SerializeField] LORNETIAText txtTagName;
    /// <summary>
    /// Indexed 0 to 3 for the Blue, Gold, Purple and Red tags, so it needs at least four sprites.
    /// </summary>
    [SerializeField] List<Sprite> lstTagSprites;

    public CallbackDelegate OnClickCallback;    

    // Helper Functions for LootTableData version
    private GachaRewardTileData data;
    /// <summary>
    /// Set only by the GachaRewardTileData overload; the item overload leaves it unchanged.
    /// </summary>
    public GachaRewardTileData Data { get { return data; } }

    // Helper Functions for Common version (gacha result)
    private InventoryItem item;
    private GachaRewardType type;

    /// <summary>
    /// Set only by the item overload; the data overload leaves Item unchanged but does update Type.
    /// </summary>
    public InventoryItem Item { get { return item; } }
    public GachaRewardType Type { get { return type; } }

    /// <summary>
    /// Populate the loot tile with details.
    /// </summary>
    /// <param name="item"></param>
    /// <param name="amount"></param>
    public void Populate(InventoryItem item, int amount, GachaRewardType type, bool isChasePrize = false)
    {
        this.item = item;
        this.type = type;

        // adjust layout for chase prize
        background.SetActive(true);
        foreground.SetActive(!isChasePrize);
        // The color is forced to white so the sprite is not tinted. Non-chase tiles leave the
        // background sprite and color untouched.
        if (isChasePrize) {
            Image backgroundImage = background.GetComponent<Image>();
            backgroundImage.sprite = chasePrizeCardBg;
            backgroundImage.color = Color.white;
        }

        // A currency texture takes precedence over the item's own texture.
        if (item.Currency != null)
        {
            item.Currency.LoadTextureToImage(image);
        }
        else
        {
            item.LoadItemTextureToImage(image);
        }

        // Both star rows start hidden and the label starts visible; each case below turns on what
        // it needs.
        SingleStarListObj.SetActive(false);
        MultiStarListObj.SetActive(false);
        range.gameObject.SetActive(true);
        switch (type)
        {
            case GachaRewardType.Wrestler:
                // Example: if WrestlerTier had three values, amount 7 gives tier 7 % 3 = 1
                // (silver) and 7 / 3 + 1 = 3 visible stars.
                int divider = System.Enum.GetValues(typeof(WrestlerTier)).Length;
                SingleStarListObj.SetActive(true);
                MultiStarListObj.SetActive(false);
                for (int i = 0; i < lstSingleStars.Count; i++)
                {
                    Image star = lstSingleStars[i];
                    star.sprite = GenerateStar(amount % divider);
                    // Star i is shown while i is below the rarity count; a rarity larger than the
                    // list shows every star.
                    star.gameObject.SetActive((amount / divider + 1) > i);
                }
                range.gameObject.SetActive(false);
                break;

            case GachaRewardType.TP:
                // "{0:n0}" adds group separators and no decimals, e.g. 12500 becomes "12,500"
                // under an English culture.
                range.text = String.Format("{0:n0}", amount);
                break;
            case GachaRewardType.Skin:
                // Skins show only the name: both the background and the foreground are hidden,
                // even for a chase prize.
                range.text = item.Skin.SkinVisual.SkinName;
                background.SetActive(false);
                foreground.SetActive(false);
                break;
            default:
                range.text = String.Format("{0:n0}", amount);
                break;
        }

        // Runs for every reward type; a null poster hides the sticker.
        UpdateSticker(item.WrestlerPoster);
    }

    /// <summary>
    /// Populate the loot tile with details.
    /// </summary>
    /// <param name="data"></param>
    public void Populate(GachaRewardTileData data)
    {
        this.data = data;
        type = data.type;

        background.SetActive(true);
        foreground.SetActive(!data.isChasePrize);
        if (data.isChasePrize) {
            Image backgroundImage = background.GetComponent<Image>();
            backgroundImage.sprite = chasePrizeCardBg;
            backgroundImage.color = Color.white;
        }

        if (data.itemRewarded.Currency != null)
        {
            data.itemRewarded.Currency.LoadTextureToImage(image);
        }
        else
        {
            data.itemRewarded.LoadItemTextureToImage(image);
        }

        // As in the other overload, both star rows start hidden, so any type other than Wrestler
        // shows no stars.
        SingleStarListObj.SetActive(false);
        MultiStarListObj.SetActive(false);
        range.gameObject.SetActive(true);
        switch (data.type)
        {
            case GachaRewardType.Wrestler:
                int divider = System.Enum.GetValues(typeof(WrestlerTier)).Length;
                // An exact wrestler value uses the single row; a range fills the From row from min
                // and the To row from max.
                if (data.min == data.max)
                {
                    SingleStarListObj.SetActive(true);
                    MultiStarListObj.SetActive(false);
                    for (int i = 0; i < lstSingleStars.Count; i++)
                    {
                        Image star = lstSingleStars[i];
                        star.sprite = GenerateStar(data.min % divider);
                        star.gameObject.SetActive((data.min / divider + 1) > i);
                    }
                }
                else
                {
                    SingleStarListObj.SetActive(false);
                    MultiStarListObj.SetActive(true);
                    for (int i = 0; i < lstFromStars.Count; i++)
                    {
                        Image star = lstFromStars[i];
                        star.sprite = GenerateStar(data.min % divider);
                        star.gameObject.SetActive((data.min / divider + 1) > i);
                    }

                    for (int i = 0; i < lstToStars.Count; i++)
                    {
                        Image star = lstToStars[i];
                        star.sprite = GenerateStar(data.max % divider);
                        star.gameObject.SetActive((data.max / divider + 1) > i);
                    }
                }
                range.gameObject.SetActive(false);
                break;

            case GachaRewardType.TP:
                if (data.min == data.max)
                {
                    range.text = String.Format("{0:n0}", data.min);
                }
                else
                {
                    // The localized format receives min as argument 0 and max as argument 1.
                    range.text = String.Format(LORNETIALocalization.Get("!!GACHA_REWARD_TP_RANGE"), data.min, data.max);
                }
                break;
            case GachaRewardType.Skin:
                range.text = data.itemRewarded.Skin.SkinVisual.SkinName;
                background.SetActive(false);
                foreground.SetActive(false);
                break;
            default:
                if (data.min == data.max)
                {
                    range.text = String.Format("{0:n0}", data.min);
                }
                else
                {
                    range.text = String.Format(LORNETIALocalization.Get("!!GACHA_REWARD_DEFAULT_RANGE"), data.min, data.max);
                }
                break;
        }

        UpdateSticker(data.itemRewarded.WrestlerPoster);
    }

    /// <summary>
    /// Passes this tile to the callback, so one handler can serve many tiles.
    /// </summary>
    public void OnClick()
    {
        if (OnClickCallback != null) {
            OnClickCallback(this);
        }
    }

    /// <summary>
    /// Splits a value the same way as the star rows and returns the rarity number together with the
    /// localized tier name, e.g. with three tiers, 4 gives rarity 2 and tier 1.
    /// </summary>
    string IntToTierAndRarityString(int value)
    {
        int divider = System.Enum.GetValues(typeof(WrestlerTier)).Length;
        int tier = value % divider;
        int rarity = value / divider + 1;
        return String.Format(LORNETIALocalization.Get("!!GACHA_REWARD_WRESTLER_DESC"), rarity, ((WrestlerTier)tier).ToLocalizedString());
    }

    /// <summary>
    /// Only tiers 0, 1 and 2 have their own sprite; any other value, including a tier beyond the
    /// third, gets emptySprite.
    /// </summary>
    Sprite GenerateStar(int tier)
    {
        switch (tier)
        {
            case 0: return bronzeSprite;
            case 1: return silverSprite;
            case 2: return goldSprite;
            default: return emptySprite;
        }
    }

    /// <summary>
    /// The sticker is shown only for a non-null poster with one of the four listed tags. The tag
    /// text is set whenever a poster exists, but without a poster it keeps its previous value.
    /// </summary>
    void UpdateSticker(GachaWrestlerPoster wrestlerPoster) {
        if (wrestlerPoster != null) {
            txtTagName.text = LORNETIALocalization.Get(wrestlerPoster.stickerName);
            int tagIndex = -1;
            switch (wrestlerPoster.tagName) {
                case TagName.Blue: tagIndex = 0; break;
                case TagName.Gold: tagIndex = 1; break;
                case TagName.Purple: tagIndex = 2; break;
                case TagName.Red: tagIndex = 3; break;
            }
            if (tagIndex > -1) {
                imgSticker.gameObject.SetActive(true);
                imgSticker.sprite = lstTagSprites[tagIndex];
            } else {
                imgSticker.gameObject.SetActive(false);
            }
        } else {
            imgSticker.gameObject.SetActive(false);
        }
    }
}
