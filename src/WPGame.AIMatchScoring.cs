/*
 * Scores board cells for the AI and predicts what an opponent could match after a move.
 * Calc2MatchPriority sums weights for the same-colour neighbours of one cell. GetOpponentMatchList
 * plays the top-ranked possible swap on the live board and marks the selected cells with a gem
 * modifier. It then runs the board's coroutine search for follow-up matches, appends them to the
 * caller's list, and restores the blocks and the board's stored match list. Both methods read the
 * shared PZGameBoard.Instance, so any other reader of the board sees the swapped state while the
 * search coroutine runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class WPGame : Singleton<WPGame>
{
    /// <summary>
    /// Same-colour orthogonal neighbours add TripleThreatHealing each and diagonals add 5. For
    /// example, two orthogonal and one diagonal give 2*TripleThreatHealing+5. A null cell or empty
    /// block scores 0.
    /// </summary>
    int Calc2MatchPriority(PZGameGridCell gc)
	{
        int extra = 0;
		if(gc != null && gc.block != null)
		{
            PZGameBoard board = PZGameBoard.Instance;
            // The cells directly above and below, in the same column, are orthogonal neighbours
            // and carry the heavier TripleThreatHealing weight.
            PZGameGridCell gc2 = board.GetGridCell(gc.gridColumn, gc.gridRow-1);
            if(gc2 != null && gc2.block != null && PZGameBlock.DoBlockColorsMatch(gc.block.gemType, gc2.block.gemType, PZGameBlock.BlockColorMatchType.MatchAny)){
                extra += TripleThreatHealing;
            }
            gc2 = board.GetGridCell(gc.gridColumn, gc.gridRow+1);
            if(gc2 != null && gc2.block != null && PZGameBlock.DoBlockColorsMatch(gc.block.gemType, gc2.block.gemType, PZGameBlock.BlockColorMatchType.MatchAny)){
                extra += TripleThreatHealing;
            }
            // There are four diagonals, two in the left column and two in the right, and each
            // match adds a flat 5.
            gc2 = board.GetGridCell(gc.gridColumn-1, gc.gridRow-1);
            if(gc2 != null && gc2.block != null && PZGameBlock.DoBlockColorsMatch(gc.block.gemType, gc2.block.gemType, PZGameBlock.BlockColorMatchType.MatchAny)){
                extra += 5;
            }
            gc2 = board.GetGridCell(gc.gridColumn-1, gc.gridRow+1);
            if(gc2 != null && gc2.block != null && PZGameBlock.DoBlockColorsMatch(gc.block.gemType, gc2.block.gemType, PZGameBlock.BlockColorMatchType.MatchAny)){
                extra += 5;
            }
            gc2 = board.GetGridCell(gc.gridColumn+1, gc.gridRow-1);
            if(gc2 != null && gc2.block != null && PZGameBlock.DoBlockColorsMatch(gc.block.gemType, gc2.block.gemType, PZGameBlock.BlockColorMatchType.MatchAny)){
                extra += 5;
            }
            gc2 = board.GetGridCell(gc.gridColumn+1, gc.gridRow+1);
            if(gc2 != null && gc2.block != null && PZGameBlock.DoBlockColorsMatch(gc.block.gemType, gc2.block.gemType, PZGameBlock.BlockColorMatchType.MatchAny)){
                extra += 5;
            }
            // The left and right neighbours in the same row complete the four orthogonal checks.
            // Every comparison uses MatchAny, and a null cell from GetGridCell is skipped. With
            // all eight neighbours matching, the total is 4*TripleThreatHealing+20.
            gc2 = board.GetGridCell(gc.gridColumn-1, gc.gridRow);
            if(gc2 != null && gc2.block != null && PZGameBlock.DoBlockColorsMatch(gc.block.gemType, gc2.block.gemType, PZGameBlock.BlockColorMatchType.MatchAny)){
                extra += TripleThreatHealing;
            }
            gc2 = board.GetGridCell(gc.gridColumn+1, gc.gridRow);
            if(gc2 != null && gc2.block != null && PZGameBlock.DoBlockColorsMatch(gc.block.gemType, gc2.block.gemType, PZGameBlock.BlockColorMatchType.MatchAny)){
                extra += TripleThreatHealing;
            }
		}
        return extra;
	}
	
	/// <summary>
	/// This must be run as a coroutine, and ret and destroyedBlocks must be non-null lists. A
	/// playerIndex of 0 makes index 1 the other player; any other value makes index 0 the other
	/// player.
	/// </summary>
	IEnumerator GetOpponentMatchList(GemModifier gemModifier, object gemModifierParam1, object gemModifierParam2, AbilityState ability, int playerIndex, List<List<GemMatch>> ret, List<PZGameBlock> destroyedBlocks)
	{
		PZGameBoard board = PZGameBoard.Instance;
        // This same list object is handed back to the board after the search, so the board ends
        // with its original match list.
        List<List<GemMatch>> matches = board.GetPossibleMatchList();
        PlayerState player = Players[playerIndex];
        PlayerState otherPlayer = Players[(playerIndex == 0) ? 1 : 0];
        PZGameBoard.SavedBlockInfo[] savedBlocks = board.SaveBlocks();

        // The first entry of the first list is the one played. With no matches, nothing changes
        // and ret and destroyedBlocks are left untouched.
        GemMatch largestMatch = matches != null && matches.Count > 0 && matches[0] != null && matches[0].Count > 0 ? matches[0][0] : null;
        if(largestMatch != null)
        {
            // Swaps the two cells of the chosen move on the live board, so the search below sees
            // the position after the move.
            board.SwapBlocks(largestMatch.SwappedGridCells[0].gridColumn, largestMatch.SwappedGridCells[0].gridRow, largestMatch.SwappedGridCells[1].gridColumn, largestMatch.SwappedGridCells[1].gridRow);
            
            // Every stored match list gets the same SwapGridCells remap as the board. The
            // identical call after RestoreBlocks maps them back.
            foreach(List<GemMatch> l in matches)
                PZGameBoard.SwapGridCells(l, largestMatch.SwappedGridCells[0].gridColumn, largestMatch.SwappedGridCells[0].gridRow, largestMatch.SwappedGridCells[1].gridColumn, largestMatch.SwappedGridCells[1].gridRow);

            // The non-null gems destroyed by the chosen match are added to the caller's list,
            // which is then passed into the search. The list keeps these entries after return.
            foreach(PZGameBlock b in largestMatch.destroyedGems)
            {
                if(b != null)
                    destroyedBlocks.Add(b);
            }
            
            // Every block in AbilityHelp's selected cells gets this ability's gem modifier for
            // playerIndex, with false as the last argument. Empty cells are skipped.
            foreach(PZGameGridCell gc in AbilityHelp.Instance.SelectedGridCells)
            {
                if(gc != null && gc.block != null)
                    gc.block.SetGemModifier(gemModifier, gemModifierParam1, gemModifierParam2, ability, playerIndex, false);
            }

            // The board's list is emptied first, so that GetPossibleMatchList afterwards holds
            // only this search's results and not the original matches.
            board.SetPossibleMatchList(new List<List<GemMatch>>());
            // Yielding waits for the search to finish before its results are read. The player's AI
            // lookahead level, pin flag and submission flag are passed through.
            yield return StartCoroutine(board.AreThereAnyPotentialMatchesCoroutine(true, true, true, null, player.GetAILookaheadLevel(), player.pinned, player.inSubmission, 3, otherPlayer, destroyedBlocks));

            // Appends to ret rather than replacing it, so the caller controls clearing.
            int prevCount = ret.Count;
            ret.AddRange(board.GetPossibleMatchList());
            // The original list object goes back on the board before the blocks are restored.
            board.SetPossibleMatchList(matches);

            // Undoes the swap and the gem modifiers. The block state was captured before either
            // was applied.
            board.RestoreBlocks(savedBlocks);
            foreach(List<GemMatch> m in matches)
                PZGameBoard.SwapGridCells(m, largestMatch.SwappedGridCells[0].gridColumn, largestMatch.SwappedGridCells[0].gridRow, largestMatch.SwappedGridCells[1].gridColumn, largestMatch.SwappedGridCells[1].gridRow);
            // Results were found on the swapped board, so their cells get the same reverse mapping
            // as the original lists.
            for(int i = prevCount; i < ret.Count; i++)
                PZGameBoard.SwapGridCells(ret[i], largestMatch.SwappedGridCells[0].gridColumn, largestMatch.SwappedGridCells[0].gridRow, largestMatch.SwappedGridCells[1].gridColumn, largestMatch.SwappedGridCells[1].gridRow);
        }
	}
    
}
