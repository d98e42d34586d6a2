/*
 * Lets a badge tile be dragged by the pointer, or hands the gesture to the enclosing ScrollRect.
 * When a drag begins, mostly sideways or downward motion on an unequipped tile becomes a scroll.
 * Otherwise a draggable or equipped tile records its position and parent and becomes the static
 * ItemBeingDragged, which drop slots read in OnDrop. While dragging, the tile follows the pointer,
 * and its CanvasGroup stops blocking raycasts so the slot underneath can receive the drop.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BadgeTileDragHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{

    /// <summary>
    /// This is shared by every tile; a slot's OnDrop reads it to find the tile being dropped.
    /// </summary>
    public static BadgeTileDragHandler ItemBeingDragged;

    Vector3 mStartPosition;
    Transform mStartParent;

    public bool IsDraggable;
    public bool IsScrolling;

    public bool IsEquiped;

    public static bool IsDragging = false;


    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!IsEquiped)
        {
            // The absolute x is compared to the signed y. Delta (3, -10) gives 3 > -10 and
            // scrolls, while (3, 10) gives 3 > 10, which is false, so the tile is dragged.
            if (Mathf.Abs(eventData.delta.x) > eventData.delta.y)
            {
                IsScrolling = true;

                var s = GetComponentInParent<ScrollRect>();

                s.OnBeginDrag(eventData);
            }
            else
            {
                if (IsDraggable == false) return;

                ItemBeingDragged = this;
                mStartPosition = transform.position;
                mStartParent = transform.parent;
            }
        }
        else
        {
            ItemBeingDragged = this;
            mStartPosition = transform.position;
            mStartParent = transform.parent;
        }

        GetComponent<CanvasGroup>().blocksRaycasts = false;

    }

    public void OnDrag(PointerEventData eventData)
    {
        // Any drag clears IsEquiped. A slot that accepts the tile sets it again in OnDrop, and
        // OnEndDrag reads it to decide whether to call BackTileToSlot.
        IsEquiped = false;

        IsDragging = true;

        if (IsScrolling)
        {
            var s = GetComponentInParent<ScrollRect>();
            s.OnDrag(eventData);

            return;
        }

        if (IsDraggable == false) return;

        // Converts the pointer's screen position to the world through the front-end UI camera,
        // keeping the tile's own z.
        Vector3 v = FrontEndCameraController.Instance.FrontEndUICam.ScreenToWorldPoint(eventData.position);
        v.z = transform.position.z;
        transform.position = v;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        GetComponent<CanvasGroup>().blocksRaycasts = true;

        IsDragging = false;

        // A non-draggable tile never set ItemBeingDragged, so it only ends a scroll it started.
        if (IsDraggable == false && !IsScrolling) return;

        if (IsScrolling)
        {
            var s = GetComponentInParent<ScrollRect>();
            s.OnEndDrag(eventData);

            IsScrolling = false;

            return;
        }

        // This is true only if a slot's OnDrop marked the tile equipped during this gesture.
        if (IsEquiped)
        {
            BackTileToSlot();
        }

        ItemBeingDragged = null;
    }

    /// <summary>
    /// Restores the saved position only while the tile still has its starting parent. A tile that a
    /// slot has reparented keeps its current position.
    /// </summary>
    public void BackTileToSlot()
    {
        IsEquiped = true;

        GetComponent<CanvasGroup>().blocksRaycasts = true;

        if (transform.parent == mStartParent)
        {
            transform.position = mStartPosition;
        }
    }
}
