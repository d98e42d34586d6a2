/*
 * Lets a UI tile either be dragged by the pointer or pass its drag on to the parent ScrollRect,
 * choosing from the first movement of the drag. Equipped tiles always start a tile drag. On
 * release the tile goes back to its slot or to the list, and callbacks report which. The static
 * ItemBeingDragged tells drop slots which tile is held.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TileDragHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    /// <summary>
    /// This is shared by all tiles, and TileDropTargetSlot reads it in OnDrop.
    /// </summary>
    public static TileDragHandler ItemBeingDragged;
    private Vector3 mStartPosition;
    private Transform mStartParent;

    public Vector3 StartPosition
    {
        get { return mStartPosition; }
    }

    public bool IsDraggable = false;
    public bool IsScrolling = false;
    public bool IsEquiped = false;

    //can be used to check if needed to drag the tile
    public delegate void OnCallbackDelegate(GameObject tile);

    public OnCallbackDelegate OnBeginDragCallback;
    public OnCallbackDelegate OnBackToListCallback;
    public OnCallbackDelegate OnBackToSlotCallback;

    public static bool IsDragging = false;

    public void OnBeginDrag(PointerEventData eventData)
    {
        if(!IsEquiped)
        {
            var delta = eventData.delta;
            // A first delta of (5, 2) hands the drag to the ScrollRect, while (1, 8) drags the
            // tile.
            if (Mathf.Abs(delta.x) > eventData.delta.y)
            {
                IsScrolling = true;
                ScrollRect rect = GetComponentInParent<ScrollRect>();
                rect.OnBeginDrag(eventData);
            }
            else
            {
                // A non-draggable tile returns here, leaving raycasts and callbacks untouched.
                if (!IsDraggable) { return; }

                ItemBeingDragged = this;
                mStartPosition = transform.position;
                mStartParent = transform.parent;
            }

            // Turning off raycast blocking lets the pointer reach drop slots under the moving
            // tile.
            GetComponent<CanvasGroup>().blocksRaycasts = false;

            if (OnBeginDragCallback != null)
                OnBeginDragCallback(gameObject);
        }
        else
        {
            //unequip tile
            ItemBeingDragged = this;
            mStartPosition = transform.position;
            mStartParent = transform.parent;

            GetComponent<CanvasGroup>().blocksRaycasts = false;

            if (OnBeginDragCallback != null)
                OnBeginDragCallback(gameObject);

        }

        
    }

    public void OnDrag(PointerEventData eventData)
    {
        // IsEquiped stays false from here unless code run during the drop, such as BackTileToSlot,
        // sets it again before OnEndDrag.
        IsEquiped = false;
        IsDragging = true;

        if(IsScrolling)
        {
            ScrollRect rect = GetComponentInParent<ScrollRect>();
            rect.OnDrag(eventData);
            return;
        }

        if (!IsDraggable)
        { return; }
            
        // The screen point is converted with the front-end UI camera, and the tile keeps its own
        // depth.
        Vector3 pos = FrontEndCameraController.Instance.FrontEndUICam.ScreenToWorldPoint(eventData.position);
        pos.z = transform.position.z;
        transform.position = pos;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        GetComponent<CanvasGroup>().blocksRaycasts = true;
        IsDragging = false;

        // A non-draggable tile only ends a scroll it started.
        if (!IsDraggable && !IsScrolling)
        { return; }

        //stop scrolling and bubble up to parent scrollrect
        if (IsScrolling)
        {
            ScrollRect rect = GetComponentInParent<ScrollRect>();
            rect.OnEndDrag(eventData);
            IsScrolling = false;

            return;
        }

        //back to slot or back to list depending on step
        if (!IsEquiped)
        {
            BackTileToList();
        }
        else
        {
            BackTileToSlot();
        }

      
        // This line is reached only after a tile drag; the earlier returns leave ItemBeingDragged
        // as it was.
        ItemBeingDragged = null;
    }

    public void BackTileToSlot()
    {
        IsEquiped = true;
        GetComponent<CanvasGroup>().blocksRaycasts = true;

        // The start position is restored only if the tile still has its original parent.
        if (transform.parent == mStartParent)
        {
            transform.position = mStartPosition;
        }

        if (OnBackToSlotCallback != null)
            OnBackToSlotCallback(gameObject);
    }

    public void BackTileToList()
    {
        IsEquiped = false;
        if (OnBackToListCallback != null)
            OnBackToListCallback(gameObject);
    }
}
