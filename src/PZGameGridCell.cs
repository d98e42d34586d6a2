/*
 * One cell of the puzzle grid. It forwards pointer and drag events to PZGame together with the
 * pointer id, passes selection, hint, flip and shake requests to its current block, counts down
 * non-silent block destructions before reporting itself destroyed to the board, and keeps gem
 * damage indicators by name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PZGameGridCell : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public int gridRow { get; set; }

    public int gridColumn { get; set; }

    public PZGameBlock block { get; set; }

    private float gemDamageIndicatorsUpdateTime;
    /// <summary>
    /// Keyed by the indicator's GameObject name. Entries for destroyed objects are removed only
    /// during the periodic cleanup.
    /// </summary>
    private Dictionary<string, GemDamageIndicator> gemDamageIndicators = new Dictionary<string, GemDamageIndicator>();

    private PZGame pzgame;

    public PZGameBoard board { get; set; }

    public bool isDestroyed { get; set; }

    /// <summary>
    /// Decremented in OnBlockDestroyed only while positive. Reaching 0 marks the cell destroyed.
    /// </summary>
    private int currCounter;

    public int CurrCounter
    {
        get { return currCounter; }
    }

    private float elapsed;

    private GameObject highlightObj;

    private void Awake()
    {
        pzgame = PZGame.Instance;
        board = PZGameBoard.Instance;

        currCounter = 0;
    }

    void Start()
    {
        Unselect();
    }

    /// <summary>
    /// Parameterless overload for presses that do not come from the event system; it passes -1 as
    /// the pointer id.
    /// </summary>
    public void OnPointerDown()
    {
        if (pzgame != null)
        {
            pzgame.OnGridCellPress(this, true, -1);
        }
    }

    public void OnPointerDown(PointerEventData data)
    {
        if (pzgame != null)
        {
            pzgame.OnGridCellPress(this, true, data.pointerId);
        }
    }

    public void OnPointerUp(PointerEventData data)
    {
        if (pzgame != null)
        {
            pzgame.OnGridCellPress(this, false, data.pointerId);
        }
    }

    public void OnPointerClick(PointerEventData data)
    {
        if (pzgame != null)
        {
            pzgame.OnGridCellClick(this, data.pointerId);
        }
    }

    public void OnBeginDrag(PointerEventData data)
    {
        if (pzgame != null)
        {
            pzgame.OnGridCellDrag(this, data.pointerId);
        }
    }

    /// <summary>
    /// Resolves the cell under the pointer through the block hit by the raycast. Over a cell, it
    /// reports a drag-over from this cell to that one; otherwise it reports a plain drag.
    /// </summary>
    public void OnDrag(PointerEventData data)
    {
        if (pzgame != null)
        {
            PZGameGridCell hitCell = null;
            PZGameBlock hitBlock = PZGame.FindInParents<PZGameBlock>(data.pointerCurrentRaycast.gameObject);
            if(hitBlock != null)
            {
                hitCell = hitBlock.gridCell;
            }

            if (hitCell != null)
            {
                pzgame.OnGridCellDragOver(this, hitCell, data.pointerId);
            }
            else
            {
                pzgame.OnGridCellDrag(this, data.pointerId);
            }
        }
    }

    public void OnEndDrag(PointerEventData data)
    {
        if (pzgame != null)
        {
            pzgame.OnGridCellDragEnd(this, data.pointerId);
        }
    }

    public void Select(int matchCount = 0)
    {
        if (block != null)
            block.Select(matchCount);
    }

    public void Unselect(int matchCount = 0)
    {
        if (block != null)
            block.Unselect(matchCount);
    }


    public void SetHeld(bool held)
    {
        if (block != null)
            block.SetHeld(held);
    }

    public void ShowHint()
    {
        if (block != null)
        {
            block.ShowHint();
        }
    }

    public virtual void Update()
    {

    }

    public void OnBlockDestroyed(PZGameBlock block, PZGameBlock.DestroyType destroyType, bool silent)
    {
        // Null blocks, silent destructions and a counter already at 0 do not count. With a counter
        // of 2, two non-silent destructions bring it to 0 and notify the board once.
        if (currCounter > 0 && block != null && !silent)
        {
            currCounter--;

            if (currCounter == 0)
            {
                // Without a board, the counter still reaches 0 but isDestroyed is not set.
                if (board != null)
                {
                    isDestroyed = true;

                    board.OnTileDestroyed(this);
                }
            }

        }
    }

    public void OnBeginTurn()
    {
        if (block != null)
            block.OnBeginTurn();
    }

    public bool Highlighted { get; set; }

    public void SetHighlighted(bool b)
    {
        Highlighted = b;

        if (block != null)
            block.UpdateSpriteColor();
    }

    public bool Faded { get; set; }

    public void SetFaded(bool b)
    {
        Faded = b;

        if (block != null)
            block.UpdateSpriteColor();
    }

    public Bounds GetBounds()
    {
        var bounds = PZGame.GetRendererBoundsRecursive(transform);

        return bounds;
    }

    /// <summary>
    /// Defaults to the current player's type value. A cell without a block, or whose block is
    /// Immobile for that player, cannot be swapped.
    /// </summary>
    public bool CanBeSwapped(int playerIndex = -1)
    {
        if (playerIndex < 0)
            playerIndex = Singleton<WPGame>.Instance.CurrentPlayer.Type.IntValue;

        if (block == null)
            return false;

        if (block.GetGemModifier(playerIndex) == GemModifier.Immobile)
            return false;

        return true;
    }

    public void FlipGem(int playerIndex)
    {
        if (block != null)
        {
            block.FlipGem(playerIndex);
        }
    }

    public bool IsFlippingGem()
    {
        return (block != null) && block.IsFlippingGem();
    }

    public void CancelFlipGem()
    {
        if (block != null)
        {
            block.CancelFlipGem();
        }
    }

    public void AddGemDamageIndicator(GemDamageIndicator indicator)
    {
        // Cleanup of destroyed indicators runs at most once every 5 seconds, and only when a new
        // indicator is added.
        const float CULL_TIME = 10f / 2f;

        if ((Time.time - gemDamageIndicatorsUpdateTime) > CULL_TIME)
        {
            UpdateGemDamageIndicators();
            gemDamageIndicatorsUpdateTime = Time.time;
        }

        // An indicator with the same GameObject name replaces the earlier entry.
        if (indicator != null)
            gemDamageIndicators[indicator.gameObject.name] = indicator;
    }

    public GemDamageIndicator FindGemDamageIndicator(string name)
    {
        if(gemDamageIndicators.ContainsKey(name))
            return gemDamageIndicators[name];
        return null;
    }

    /// <summary>
    /// Two passes are used because a Dictionary cannot be changed while its keys are enumerated.
    /// Unity's == null check is true for destroyed objects, so their entries are removed.
    /// </summary>
    private void UpdateGemDamageIndicators()
    {
        List<string> destroyedIndicators = new List<string>();

        foreach (var name in gemDamageIndicators.Keys)
        {
            var indicator = gemDamageIndicators[name];
            if (indicator == null)
                destroyedIndicators.Add(name);
        }

        foreach (var name in destroyedIndicators)
        {
            gemDamageIndicators.Remove(name);
        }
    }
    
    public void Shake()
    {
        if (block != null)
        {
            block.Shake();
        }
    }
}
