using System.Collections.Generic;

/// <summary>
/// This class provides utility functions for manipulating the state of the currently selected consumables in your loadout.
/// Should only really be used when the Consumables battle mode is active.
/// The consumable you select for a battle gets written to PlayerData.SelectedConsumableIDs
/// There are 3 slots by default, and you very never have more than that, although you may select empty slots to disable them.
/// </summary>
public class ConsumableSelectionManager
{
    public const int CONSUMABLE_BATTLE_SLOTS = 3;

    /// <summary>
    /// Drops unknown ids and ids the player holds none of, then trims the list to
    /// CONSUMABLE_BATTLE_SLOTS entries.
    /// </summary>
    public static void CleanSelectedConsumables()
    {
        List<string> consumableIds = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedConsumableIDs;

        // iterate in reverse so the indices remain valid
        for (int i = consumableIds.Count - 1; i >= 0; --i)
        {
            string consumableId = consumableIds[i];

            ConsumableData consumableData = ConsumableDataManager.Instance.GetData(consumableId, true);

            // Empty-string slot fillers from FillSelectionsToMax are also removed here if GetData
            // finds no data for them.
            if (consumableData == null || Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(consumableData.ConsumableCurrency.ID) <= 0)
            {
                consumableIds.RemoveAt(i);
            }
        }

        // only support CONSUMABLE_BATTLE_SLOTS consumables in loadout
        int elems = consumableIds.Count - CONSUMABLE_BATTLE_SLOTS;
        if (elems > 0)
        {
            consumableIds.RemoveRange(CONSUMABLE_BATTLE_SLOTS, elems);
        }
    }

    /// <summary>
    /// Gets the ID of the consumable for the specified loadout slot.
    /// </summary>
    public static string GetSelectedId(int index)
    {
        List<string> consumableIds = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedConsumableIDs;
        // Slots beyond the list read as empty strings; a negative index is not handled here.
        if (index >= consumableIds.Count)
        {
            return string.Empty;
        }
        return consumableIds[index];
    }

    /// <summary>
    /// This actually uses empty string entries to populate the selected consumables list so it matches the max loadout size.
    /// </summary>
    public static void FillSelectionsToMax()
    {
        List<string> consumableIds = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedConsumableIDs;
        // Zero or negative when the list is already full, so nothing is added.
        int addCount = CONSUMABLE_BATTLE_SLOTS - consumableIds.Count;
        for (int i = 0; i < addCount; ++i)
        {
            consumableIds.Add(string.Empty);
        }
    }

    /// <summary>
    /// This tries to equip as many consumables as it can until the loadout is full.
    /// Useful consumables are equipped first, then the ones the player holds the most of.
    /// </summary>
    public static void AutoEquipConsumables()
    {
        List<string> consumableIds = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedConsumableIDs;
        // Counts empty-string slots as filled, so running this after FillSelectionsToMax adds
        // nothing.
        if (consumableIds.Count >= CONSUMABLE_BATTLE_SLOTS)
        {
            return;
        }

        // Create a list of all consumables in the database ordered by quantity
        List<ConsumableData> consumableDatabase = ConsumableDataManager.Instance.GetDatabase();
        List<AutoEquipInfo> infoList = new List<AutoEquipInfo>();

        foreach (ConsumableData consumable in consumableDatabase)
        {
            if (consumableIds.Contains(consumable.ID)) // already in the loadout
            {
                continue;
            }

            // Consumables with no currency count as zero held and are never auto-equipped.
            int quantity = consumable.ConsumableCurrency == null ? 0 : Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(consumable.ConsumableCurrency.ID);
            if (quantity > 0)
            {
                bool isUseful = consumable.IsUseful();

                AutoEquipInfo info = new AutoEquipInfo(consumable.ID, quantity, isUseful);
                infoList.Add(info);
            }
        }
        // Sort order comes from AutoEquipInfo.CompareTo: useful first, then larger quantity.
        infoList.Sort();

        // fill the loadout with whatever is in our context's current consumables order
        while (consumableIds.Count < CONSUMABLE_BATTLE_SLOTS && infoList.Count > 0)
        {
            consumableIds.Add(infoList[0].consumableId);
            infoList.RemoveAt(0);
        }
    }

    /// <summary>
    /// Sort key for auto-equip candidates.
    /// </summary>
    private class AutoEquipInfo : System.IComparable
    {
        public string consumableId;
        public int quantity;
        public bool isUseful;

        public AutoEquipInfo(string consumableId, int quantity, bool isUseful)
        {
            this.consumableId = consumableId;
            this.quantity = quantity;
            this.isUseful = isUseful;
        }

        /// <summary>
        /// Non-AutoEquipInfo or null objects sort after this one.
        /// </summary>
        public int CompareTo(object obj)
        {
            // we only compare other objects of this type
            if (obj == null || !(obj is AutoEquipInfo))
            {
                return 1;
            }

            AutoEquipInfo other = obj as AutoEquipInfo;

            // otherwise we compare quantities
            if (this.isUseful == other.isUseful)
            {
                // Descending by quantity: holding 10 versus 4 gives -6, so the 10 sorts first.
                return other.quantity - this.quantity;
            }

            // one is useful, and the other is not - the useful one goes first
            if (this.isUseful)
            {
                return -1; // "this" is better
            }

            return 1; // "other" is better
        }
    }

    /// <summary>
    /// Returns true if they have at least one consumable equipped that grants no benefit.
    /// </summary>
    public static bool HasAnyUselessSelections()
    {
        foreach (string consumableId in Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedConsumableIDs)
        {
            // Empty slots are deliberate gaps and are not counted as useless.
            if (string.IsNullOrEmpty(consumableId))
            {
                continue;
            }

            ConsumableData consumable = ConsumableDataManager.Instance.GetData(consumableId, true);
            // Ids with no data are skipped rather than reported as useless.
            if (consumable != null && !consumable.IsUseful())
            {
                return true;
            }
        }
        return false;
    }
}
