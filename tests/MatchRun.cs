// Plays a match as a person does at the host: passes the tutorial's guide, reads the board and drags
// one gem's cell onto a neighbour's gem.
using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public sealed class MatchRun
    {
        public const string Board = "PZGame/Board/";

        readonly GameRun run;

        public MatchRun(GameRun run) { this.run = run; }

        public static WPGame Game { get { return Singleton<WPGame>.Instance; } }
        public static GameState State { get { return Game.GetCurrentGameState(); } }
        public static PlayerState Player { get { return Game.Players[0]; } }
        public static PlayerState Opponent { get { return Game.Players[1]; } }

        /// <summary>
        /// Runs until the battle scene loads, seeds the board's and the computer's draws, and runs on
        /// (passing the guide's steps) until the player's first turn.
        /// </summary>
        public MatchRun Start(int seed)
        {
            run.RunUntil(() => GameRun.Scene == "Battle", 3000);
            UnityEngine.Random.InitState(seed);
            WaitForTurn();
            return this;
        }

        /// <summary>
        /// Runs, passing any guide step shown, until the player may swap, the match is over or the
        /// condition given holds.
        /// </summary>
        public void WaitForTurn(int limit = 3000, Func<bool> until = null)
        {
            run.RunUntil(() =>
            {
                PassGuide();
                return (State == GameState.P1Turn && Game.CanAcceptUserInput(false, false, false)) || Game.isMatchOver || IsOver || (until != null && until());
            }, limit);
        }

        public static bool IsOver
        {
            get { return State == GameState.P1Victory || State == GameState.P2Victory || State == GameState.P1Defeated || State == GameState.P2Defeated; }
        }

        public bool GuideShown { get { return GameObject.Find("TutorialController/Guide") != null; } }

        public void PassGuide()
        {
            if (GuideShown) run.Do("click TutorialController/Guide/Next");
        }

        public static GemType Gem(int column, int row)
        {
            PZGameGridCell cell = PZGameBoard.Instance.GetGridCell(column, row);
            return cell == null || cell.block == null ? GemType.None : cell.block.gemType;
        }

        /// <summary>Drags the gem at one cell onto the gem of another, as the host's drag does.</summary>
        public string Drag(int c1, int r1, int c2, int r2)
        {
            return run.Do("drag " + Board + "GridCell_" + c1 + "_" + r1 + " " + Board + "GridCell_" + c2 + "_" + r2 + "/Gem(Clone)");
        }

        /// <summary>
        /// The first swap of two neighbours (reading rows from the top) that lines up three or more
        /// gems of a colour, or (matching false) that lines up none; null when there is none.
        /// </summary>
        public static int[] FindSwap(bool matching)
        {
            PZGameBoard board = PZGameBoard.Instance;
            for (int r = 0; r < board.gridHeight; r++)
                for (int c = 0; c < board.gridWidth; c++)
                    for (int d = 0; d < 2; d++)
                    {
                        int c2 = c + (d == 0 ? 1 : 0), r2 = r + (d == 1 ? 1 : 0);
                        if (c2 >= board.gridWidth || r2 >= board.gridHeight || Gem(c, r) == Gem(c2, r2)) continue;
                        Func<int, int, GemType> after = (x, y) => x == c && y == r ? Gem(c2, r2) : x == c2 && y == r2 ? Gem(c, r) : Gem(x, y);
                        if ((Lines(after, c, r) || Lines(after, c2, r2)) == matching) return new[] { c, r, c2, r2 };
                    }
            return null;
        }

        /// <summary>The colour the swap lines up (of the gem moved into a line).</summary>
        public static GemType LineColour(int[] swap)
        {
            int c = swap[0], r = swap[1], c2 = swap[2], r2 = swap[3];
            Func<int, int, GemType> after = (x, y) => x == c && y == r ? Gem(c2, r2) : x == c2 && y == r2 ? Gem(c, r) : Gem(x, y);
            return Lines(after, c, r) ? Gem(c2, r2) : Gem(c, r);
        }

        static bool Lines(Func<int, int, GemType> gem, int c, int r)
        {
            GemType g = gem(c, r);
            int across = 1, down = 1;
            for (int x = c - 1; gem(x, r) == g; x--) across++;
            for (int x = c + 1; gem(x, r) == g; x++) across++;
            for (int y = r - 1; gem(c, y) == g; y--) down++;
            for (int y = r + 1; gem(c, y) == g; y++) down++;
            return g != GemType.None && (across >= 3 || down >= 3);
        }

        /// <summary>
        /// Turns every gem of a matching swap's colour into loot, plays the swap, and beats the
        /// opponent with loot gems destroyed.
        /// </summary>
        public void WinDestroyingLootGems()
        {
            int[] swap = FindSwap(true);
            GemType colour = LineColour(swap);
            PZGameBoard board = PZGameBoard.Instance;
            for (int c = 0; c < board.gridWidth; c++)
                for (int r = 0; r < board.gridHeight; r++)
                    if (Gem(c, r) == colour)
                        board.GetGridCell(c, r).block.ChangeGemType(GemType.Loot);
            Drag(swap[0], swap[1], swap[2], swap[3]);
            WaitForTurn();
            Assert.True(Game.Teams[0].lootGemCount > 0);
            Game.ApplyDamage(Opponent, Opponent.HP);
            Game.SetGameState(GameState.P2Defeated);
        }

        /// <summary>
        /// With the player's health at nothing, plays matching swaps until the computer has pinned
        /// the player and the offer to continue is up.
        /// </summary>
        public void PlayUntilOfferedToContinue()
        {
            for (int i = 0; i < 20 && GameRun.TopScreen != ResurrectionPopup.prefabName; i++)
            {
                int[] swap = FindSwap(true);
                Drag(swap[0], swap[1], swap[2], swap[3]);
                run.RunUntil(() =>
                {
                    PassGuide();
                    return GameRun.TopScreen == ResurrectionPopup.prefabName || (State == GameState.P1Turn && Game.CanAcceptUserInput(false, false, false));
                }, 3000);
            }
        }

        /// <summary>Plays the first matching swap of each turn until the match is over.</summary>
        public void PlayToTheEnd(int turns = 60)
        {
            PlayUntil(() => IsOver || Game.isMatchOver, turns);
        }

        /// <summary>Plays the first matching swap of each turn until the condition holds, mid-turn if it comes then.</summary>
        public void PlayUntil(Func<bool> done, int turns = 60)
        {
            for (int i = 0; i < turns && !done(); i++)
            {
                int[] swap = FindSwap(true);
                Drag(swap[0], swap[1], swap[2], swap[3]);
                WaitForTurn(3000, done);
            }
        }
    }
}
