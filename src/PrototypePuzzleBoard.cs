/*
 * Maps the PrototypeGemTile children of a grid into a 7-by-7 board of rows and hands out three-gem
 * lines for a faked match. Init runs once, either when called directly or from Update when
 * ShouldInitialize is set. It must finish before GetFakeMatch or GetNeighborGems, which index
 * GemBoardObjects by row and column. GetFakeMatch picks a non-corner cell, optionally one holding
 * a requested gem type, and GetNeighborGems returns that cell with its two neighbours.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PrototypePuzzleBoard : Singleton<PrototypePuzzleBoard>
{
    public GridLayoutGroup PuzzleGrid;

    public bool ShouldInitialize = false;
    public bool IsInitialized = false;
    
    /// <summary>
    /// One list per row. Init puts tile i into row i/7, so with 49 tiles each row holds seven.
    /// </summary>
    public List<PrototypeGemTile>[] GemBoardObjects = new List<PrototypeGemTile>[7]; //Should be 7 all the way

    private void Update()
    {
        if (ShouldInitialize && !IsInitialized)
        {
            Init();
            ShouldInitialize = false;
        }
    }

    public void Init()
    {
        if (IsInitialized)
            return;

        for (int i = 0; i < GemBoardObjects.Length; i++)
        {
            GemBoardObjects[i] = new List<PrototypeGemTile>();
        }
        
        int num = 0;
        //Gather all the ones inside the puzzle grid
        var puzzleComps = PuzzleGrid.GetComponentsInChildren<PrototypeGemTile>();
        for (int i = 0; i < puzzleComps.Length; i++)
        {            
            var row = i / 7;
            var col = i % 7;
            // Tiles are placed by the number at the end of their name, not by hierarchy order.
            // Index 10 takes the tile whose name ends in " 10", goes to row 1, column 3, and is
            // renamed Gem_R1C3. After renaming, that suffix no longer matches, which is why Init
            // returns early once IsInitialized is set.
            var comp = puzzleComps.Find(m => m.name.EndsWith(" " + i.ToString()));
            GemBoardObjects[row].Add(comp);
            comp.name = "Gem_R" + row + "C" + col;
            comp.row = row;
            comp.col = col;
            num++;
        }

        IsInitialized = true;
    }

    public List<PrototypeGemTile> GetFakeMatch(ProtoGemEnum forceGemType = ProtoGemEnum.None)
    {
        var newRow = UnityEngine.Random.Range(0, GemBoardObjects.Length);
        var newCol = UnityEngine.Random.Range(0, GemBoardObjects[0].Count);

        List<PrototypeGemTile> forceList = new List<PrototypeGemTile>();

        int num = 0;
        if (forceGemType != ProtoGemEnum.None)
        {
            for (int i = 0; i < GemBoardObjects.Length; i++)
            {
                var list = GemBoardObjects[i].FindAll(m => m.GemType == forceGemType);
                num += list.Count;
                foreach (var comp in list)
                {
                    //Corners not allowed
                    if ((comp.row == 0 && comp.col == 0) || (comp.row == 0 && comp.col == 6) || (comp.row == 6 && comp.col == 0) || (comp.row == 6 && comp.col == 6))
                        continue;
                    forceList.Add(comp);
                }
            }
            if (forceList.Count > 0)
            {
                var randIndex = UnityEngine.Random.Range(0, forceList.Count);
                // Corner tiles were filtered out above, so the chosen cell has in-range
                // neighbours. If no non-corner tile of the forced type exists, control falls
                // through to a random cell.
                return GetNeighborGems(forceList[randIndex].row, forceList[randIndex].col);
            }
        }

        while (true)
        {

            // Rerolls until the random cell is not one of the four corners.
            if ((newRow == 0 && newCol == 0) || (newRow == 0 && newCol == 6) || (newRow == 6 && newCol == 0) || (newRow == 6 && newCol == 6))
            {
                newRow = UnityEngine.Random.Range(0, GemBoardObjects.Length);
                newCol = UnityEngine.Random.Range(0, GemBoardObjects[0].Count);
            }
            else
                return GetNeighborGems(newRow, newCol);
        }
    }

    public List<PrototypeGemTile> GetNeighborGems(int row, int col)
    {
        bool isAcross = true;

        // Cells in the first or last column take a vertical line, using the rows above and below;
        // all other cells take a horizontal line. Row 3, column 0 yields rows 2, 3 and 4 of column
        // 0. The caller must exclude corners, since row 0, column 0 would reach row -1.
        if (col == 0 || col == 6)
            isAcross = false;

        var gemTiles = new List<PrototypeGemTile>();
        if (isAcross)
        {
            gemTiles.Add(GemBoardObjects[row][col - 1]);
            gemTiles.Add(GemBoardObjects[row][col]);
            gemTiles.Add(GemBoardObjects[row][col + 1]);
        }
        else
        {
            gemTiles.Add(GemBoardObjects[row - 1][col]);
            gemTiles.Add(GemBoardObjects[row][col]);
            gemTiles.Add(GemBoardObjects[row + 1][col]);
        }
        return gemTiles;
    }
}
