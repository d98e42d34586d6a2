/*
 * Receives dropped badge tiles and equips, rejects or swaps them. It reads the tile from
 * BadgeTileDragHandler.ItemBeingDragged and checks wearability against SlotShape + 1. On success
 * it reparents the tile under this slot, records the slot in save data through BadgeTileScript and
 * spawns an equip effect. A slot that is already occupied sends its current tile back to the
 * roster list before taking the new one.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class BadgeTileDropTargetSlot : MonoBehaviour, IDropHandler
{

    public int SlotNumber;

    public int SlotShape;

    /// <summary>
    /// The slot's first child counts as its equipped tile; this returns null when the slot is
    /// empty.
    /// </summary>
    public GameObject item
    {
        get
        {
            if (transform.childCount > 0)
            {
                return transform.GetChild(0).gameObject;
            }

            return null;
        }
    }

    BadgeTileScript mTargetTile;
    BadgeTileScript mDroppingTile;

    public void OnDrop(PointerEventData eventData)
    {
        if (BadgeTileDragHandler.ItemBeingDragged == null) return;

        mDroppingTile = BadgeTileDragHandler.ItemBeingDragged.GetComponent<BadgeTileScript>();

        if (!item)
        {
            // The shape passed is one above SlotShape, so a slot with SlotShape 0 checks shape 1.
            if (!(mDroppingTile.Badge.IsThisBadgeWearable(SlotShape + 1)))
            {
                LORNETIASoundPlayer.Instance.PlayErrorSound();

                // A rejected tile that came from another slot (Slot not -1) is re-equipped through
                // the slot node at that index in BadgeSpawnNodes.
                if (mDroppingTile.Slot != -1) RosterTrainTabController.Instance.BadgeSpawnNodes[mDroppingTile.Slot].EquipBadge();

                return;
            }

            EquipBadge();

            return;
        }

        // A tile dropped back onto its own slot is only marked equipped, so OnEndDrag returns it
        // to its saved position.
        if (item == BadgeTileDragHandler.ItemBeingDragged.gameObject)
        {
            BadgeTileDragHandler.ItemBeingDragged.IsEquiped = true;

            return;
        }

        if (!(mDroppingTile.Badge.IsThisBadgeWearable(SlotShape + 1)))
        {
            BadgeTileDragHandler dragHandler = mDroppingTile.GetComponent<BadgeTileDragHandler>();
            dragHandler.IsEquiped = false;

            LORNETIASoundPlayer.Instance.PlayErrorSound();

            return;
        }

        //swap equipped badge with currently dragging one
        UnequipBadge();
        // The old tile is unequipped first, clearing its save entry and moving it to the roster
        // grid, before the dropped tile becomes this slot's child and is saved.
        EquipBadge();

    }

    void UnequipBadge()
    {
        BadgeTileDragHandler disequipHandler = item.GetComponent<BadgeTileDragHandler>();

        BadgeTileScript currenlyEquippedTile = item.GetComponent<BadgeTileScript>();

        currenlyEquippedTile.UnequipBadge();
        // The swapped-out tile goes back to the list, so the slot is left to the dropped one.
        disequipHandler.IsEquiped = false;
        currenlyEquippedTile.transform.SetParent(RosterTrainTabController.Instance.TileGrid.transform);

    }

    /// <summary>
    /// Uses mDroppingTile, which this slot's OnDrop sets, to save the equip under SlotNumber.
    /// </summary>
    public void EquipBadge()
    {
        BadgeTileDragHandler.ItemBeingDragged.transform.SetParent(transform);

        mDroppingTile.EquipBadge(SlotNumber);

        BadgeTileDragHandler.ItemBeingDragged.IsEquiped = true;

        RosterTrainTabController.Instance.SpawnEquipFX(transform);

    }
}
