/*
 * Receives drops and passes this slot and the tile held in TileDragHandler.ItemBeingDragged to
 * OnDroppedToTargetCallback; a drop with no held tile does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TileDropTargetSlot : MonoBehaviour, IDropHandler
{
    public int ID;
    public int Type;

    public delegate void OnCallbackDelegate(GameObject target, GameObject item);

    public OnCallbackDelegate OnDroppedToTargetCallback;

    public void OnDrop(PointerEventData eventData)
    {
        if (TileDragHandler.ItemBeingDragged == null)
            return;


        OnDroppedToTargetCallback(gameObject, TileDragHandler.ItemBeingDragged.gameObject);
    }
}
