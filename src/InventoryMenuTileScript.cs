/*
 * One menu tile for an inventory category: Populate stores the category, sets its localized title
 * and sprite and shows an item count, while FocusRefresh recomputes only the count. Loot and
 * Tokens counts are read from the player's save data on every call, but the poster list is fetched
 * only in Populate, so refreshes reuse it. Clicking the tile raises onClick with the tile itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CodeStage.AntiCheat.ObscuredTypes;

public class InventoryMenuTileScript : MonoBehaviour
{
    public Image TileArt;
    public Text Title;
    public Text Amount;

    public Sprite tileArtPoster;
    public Sprite tileArtLoot;
    public Sprite tileArtToken;
    public Sprite tileArtBoost;
    public Sprite tileArtConsumable;

    public UITweenController EnterTween;
    public UITweenController ExitTween;
    

    public InventoryType inventoryType { get; private set; }
    /// <summary>
    /// Each of the four known categories maps to a localized label; any other value gives an empty
    /// string.
    /// </summary>
    public string inventoryTypeText
    {
        get 
        {
            if (inventoryType == InventoryType.Loot)
            {
                return LORNETIALocalization.Get("!!GEM_LOOT");
            }
            else if (inventoryType == InventoryType.Posters)
            {
                return LORNETIALocalization.Get("!!POSTERS");
            }
            else if (inventoryType == InventoryType.Tokens)
            {
                return LORNETIALocalization.Get("!!TOKENS");
            }
            else if (inventoryType == InventoryType.Consumables)
            {
                return LORNETIALocalization.Get("!!CONSUMABLES");
            }
            else
            {
                return string.Empty;
            }      
        }
    }

    /// <summary>
    /// Starting with an empty delegate lets OnClickItem invoke the event when nothing has
    /// subscribed.
    /// </summary>
    public event Action<InventoryMenuTileScript> onClick = delegate { };

    private List<InventoryPosterData> mInventoryPosterData;

    public void OnClickItem()
    {
        onClick(this);
    }

    public void Populate(InventoryType invType)
    {
        inventoryType = invType;

        if(Title != null)
        {
            Title.text = inventoryTypeText;
        }

        if (TileArt != null)
        {
            TileArt.sprite = GetItemTypeArt(invType);
        }

        // Because FocusRefresh does not refetch this list, the poster count stays as it was at the
        // last Populate.
        if (invType == InventoryType.Posters)
        {
            mInventoryPosterData = InventoryPosterData.GetAvailablePosters();
        }

        // Unity's implicit bool check also skips a Text component that has been destroyed.
        if (Amount)
            Amount.text = GetItemCount(invType).ToString();
    }

    public void FocusRefresh()
    {
        if (Amount)
            Amount.text = GetItemCount(inventoryType).ToString();
    }

    /// <summary>
    /// A category with no sprite field gets null, leaving the Image without a sprite.
    /// </summary>
    private Sprite GetItemTypeArt(InventoryType type)
    {
        if (type == InventoryType.Loot)
            return tileArtLoot;
        else if (type == InventoryType.Posters)
            return tileArtPoster;
        else if (type == InventoryType.Tokens)
            return tileArtToken;
        else if (type == InventoryType.Consumables)
            return tileArtConsumable;
        else
            return null;
    }

    private int GetItemCount(InventoryType type)
    {
        // Categories with no case below, Consumables included, report 0.
        int size = 0;
        switch (type)
        {
            case InventoryType.Loot:
                var currencyInventory = PlayerInfoScript.Instance.SaveData.ResourcesData.CurrencyInventory;
                foreach (var kvp in currencyInventory)
                {
                    // Loot adds up only positive quantities of non-hidden currencies in four
                    // categories; for example 3 health packs and 2 bag tokens give 5, while a
                    // hidden currency or one in another category adds nothing.
                    if (kvp.Value > 0)
                    {
                        string currencyName = kvp.Key;
                        CurrencyData currencyData = CurrencyDataManager.Instance.GetData(currencyName, true);

                        // Currencies with no data entry are skipped.
                        if (currencyData != null && !currencyData.isHidden)
                        {
                            switch (currencyData.CurrencyCategory)
                            {
                                case CurrencyCategoryEnum.GachaToken:
                                case CurrencyCategoryEnum.HealthPack:
                                case CurrencyCategoryEnum.BagToken:
                                case CurrencyCategoryEnum.FightCardToken:
                                    size += kvp.Value;
                                    break;
                            }
                        }
                    }
                }
                break;
            case InventoryType.Posters:
                size = mInventoryPosterData == null ? 0 : mInventoryPosterData.Count;
                break;
            case InventoryType.Tokens:
                Dictionary<TokenData, int> tokenInventory = PlayerInfoScript.Instance.SaveData.ResourcesData.Tokens;

                foreach(KeyValuePair<TokenData, int> kvp in tokenInventory)
                {
                    // Every stored token quantity is added without filtering, so zero or negative
                    // values count too.
                    size += kvp.Value;
                }
                break;

        }
        return size;
    }
}
