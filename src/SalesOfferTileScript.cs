/*
 * Fills one reward tile of a sales offer: it spawns an item panel under the spawn point in
 * display-only mode with its amount, and sets the name label.
 */
using UnityEngine;

public class SalesOfferTileScript : MonoBehaviour 
{
    public RewardEntry entry;
    
    public GameObject RewardTileSpawnPoint;
    public UnityEngine.UI.Text ItemNameNoDesc;
    public UnityEngine.UI.Text ItemAmount;
    public UnityEngine.UI.Text ItemName;
    public UnityEngine.UI.Text ItemDescription;
    
    public bool isSingle = false;
    
    // --- Methods ---
    public void Populate (RewardEntry entry)
    {
        GameObject spawnPoint = Singleton<ItemManager>.Instance.PopulateItemPanel(RewardTileSpawnPoint, entry, PosterTileMode.DisplayOnly, CurrencyTileScript.TileMode.WithAmount, showCategoryIcon: false);
        // On a single-slot tile with more than one item, such as Amount 3, the name label is left
        // empty. Amount 1, or any grid tile, shows the item name.
        if (isSingle && entry.Amount > 1)
        {
            ItemNameNoDesc.text = string.Empty;
        }
        else
        {
            ItemNameNoDesc.text = entry.GetItemName();
        }
    }
}
