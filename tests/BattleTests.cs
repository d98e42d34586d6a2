// The match (jobs BAT1-BAT4, BAT6, BAT8, BAT9): a new player's first tutorial fight, played at the
// host by drags from the battle scene's load.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BattleTests
    {
        // BAT1, BAT2, BAT8, BAT9: the first tutorial fight sets up the player's wrestler against the
        // tutorial quest's opponent (its health scaled by the quest), and is won by drags: each of
        // the player's lines lowers the opponent's health shown on the HUD, the opponent is pinned
        // and the match ends with the opponent defeated.
        [Fact]
        public void TheFirstTutorialFightIsWonByDrags()
        {
            using (var run = new GameRun())
            {
                var match = new MatchRun(run).Start(3);
                QuestData quest = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
                Assert.Equal("Q_FTUE_000", quest.ID);
                Assert.Equal(Mathf.CeilToInt(MatchRun.Opponent.Wrestler.HP * quest.SetLoadouts[0].AIStatsFactors[0]), MatchRun.Opponent.MaxHP);
                Assert.Contains("GridCell_6_6", GameHost.Host.Show());
                // The HUD takes its effects from the container it loads for the device; the board's camera is up.
                var vfx = Object.FindObjectOfType<BattleVFXContainerScript>();
                Assert.Same(vfx.GemFly_HiRezPrefab, Singleton<BattleHudController>.Instance.FlyFxPrefab);
                Assert.NotNull(PZGameCamera.Instance.theCamera);

                match.PlayToTheEnd();

                Assert.Equal(GameState.P2Defeated, MatchRun.State);
                Assert.True(MatchRun.Opponent.pinned);
                Assert.Equal(0, MatchRun.Opponent.HP);
                Assert.Equal(MatchRun.Player.HP.ToString(), GameObject.Find("UI_Battle_HUD/HeroPortraits0/HeroHP").GetComponent<UnityEngine.UI.Text>().text);
            }
        }

        // BAT3: a line of three gems of a colour hits the opponent for three times the player's
        // stat for that colour, and the three cells get new gems.
        [Fact]
        public void ALineOfThreeDamagesTheOpponentByTheRule()
        {
            using (var run = new GameRun())
            {
                var match = new MatchRun(run).Start(4);
                int[] swap = MatchRun.FindSwap(true);
                GemType colour = MatchRun.LineColour(swap);
                int before = MatchRun.Opponent.HP;

                match.Drag(swap[0], swap[1], swap[2], swap[3]);
                run.RunUntil(() => MatchRun.State != GameState.P1Turn && MatchRun.State != GameState.P1PlayingMove && MatchRun.State != GameState.Idle, 600);

                Assert.Equal(before - 3 * (int)MatchRun.Player.GetStatForGemType(colour), MatchRun.Opponent.HP);
                Assert.Equal(49, PZGameBoard.Instance.GetBlockCount());
                // Each gem of the line shows its hit on the board.
                Assert.Contains(((int)MatchRun.Player.GetStatForGemType(colour)).ToString(),
                    PZGameBoard.Instance.GetComponentsInChildren<GemDamageIndicator>().Select(i => i.label.text));
            }
        }

        // BAT8: a swap that lines up nothing swaps back; the turn stays the player's and nobody is hurt.
        [Fact]
        public void ASwapThatMatchesNothingSwapsBack()
        {
            using (var run = new GameRun())
            {
                var match = new MatchRun(run).Start(3);
                int[] swap = MatchRun.FindSwap(false);
                GemType first = MatchRun.Gem(swap[0], swap[1]), second = MatchRun.Gem(swap[2], swap[3]);
                int playerHP = MatchRun.Player.HP, opponentHP = MatchRun.Opponent.HP;

                match.Drag(swap[0], swap[1], swap[2], swap[3]);
                match.WaitForTurn();

                Assert.Equal(first, MatchRun.Gem(swap[0], swap[1]));
                Assert.Equal(second, MatchRun.Gem(swap[2], swap[3]));
                Assert.Equal(GameState.P1Turn, MatchRun.State);
                Assert.Equal(playerHP, MatchRun.Player.HP);
                Assert.Equal(opponentHP, MatchRun.Opponent.HP);
            }
        }

        // BAT4: after the player's line the computer takes its turn with a swap that makes a line
        // (never an invalid one), which hurts the player, and the turn comes back. The tutorial
        // quest's opponent has dumb AI (the table's DumbAI): it plays the lowest-rated of its lines.
        [Fact]
        public void TheComputersTurnMakesALegalMatch()
        {
            using (var run = new GameRun())
            {
                var match = new MatchRun(run).Start(3);
                int[] swap = MatchRun.FindSwap(true);
                int playerHP = MatchRun.Player.HP;
                var states = new HashSet<GameState>();
                GemMatch lowest = null;
                PZGameGridCell[] played = null;

                match.Drag(swap[0], swap[1], swap[2], swap[3]);
                run.RunUntil(() =>
                {
                    match.PassGuide();
                    states.Add(MatchRun.State);
                    if (MatchRun.State == GameState.P2PlayingMove && played == null)
                    {
                        List<List<GemMatch>> lines = PZGameBoard.Instance.GetPossibleMatchList();
                        lowest = lines.Last().Last();
                        played = (PZGameGridCell[])PZGame.Instance.SwappedGridCells.Clone();
                    }
                    return MatchRun.State == GameState.P1Turn && MatchRun.Game.CanAcceptUserInput(false, false, false);
                }, 3000);

                Assert.Contains(GameState.P2PlayingMove, states);
                Assert.DoesNotContain(GameState.P2InvalidMove, states);
                Assert.True(MatchRun.Player.HP < playerHP);
                Assert.Equal(lowest.SwappedGridCells, played);
            }
        }

        // BAT6: a side whose pin meter reaches its end while it still has health is pinned and
        // kicks out by making its lines; the match goes on.
        [Fact]
        public void APinnedPlayerWithHealthKicksOut()
        {
            using (var run = new GameRun())
            {
                var match = new MatchRun(run).Start(6);
                bool pinned = false;
                for (int i = 0; i < 10 && !pinned; i++)
                {
                    int[] swap = MatchRun.FindSwap(true);
                    match.Drag(swap[0], swap[1], swap[2], swap[3]);
                    match.WaitForTurn();
                    pinned = MatchRun.Player.pinned;
                }
                Assert.True(pinned);
                Assert.True(MatchRun.Player.HP > 0);

                int[] kick = MatchRun.FindSwap(true);
                match.Drag(kick[0], kick[1], kick[2], kick[3]);
                match.WaitForTurn();

                Assert.False(MatchRun.Player.pinned);
                Assert.False(MatchRun.IsOver);
            }
        }

        /// <summary>
        /// Takes the player's health to nothing by the match's own damage rule and plays on until
        /// the computer has pinned the player to the count and the offer to continue shows.
        /// </summary>
        static void LoseToTheCount(GameRun run, MatchRun match)
        {
            MatchRun.Game.ApplyDamage(MatchRun.Player, MatchRun.Player.HP);
            Assert.Equal(0, MatchRun.Player.HP);
            match.PlayUntilOfferedToContinue();
            Assert.True(MatchRun.Player.pinned);
            Assert.Equal(ResurrectionPopup.prefabName, GameRun.TopScreen);
        }

        /// <summary>Gives the player this much cash at the server and on the device.</summary>
        internal static GameServer.PlayerRecord HoldingCash(int cash)
        {
            GameServer.PlayerRecord player = GameHost.Host.Server.Players.Single();
            player.Currencies["HardCurrency"] = cash;
            Singleton<CurrencyManager>.Instance.RefreshCurrency();
            return player;
        }

        const string ContinueOffer = "UIManager/m_ScreenRoot/battle_resurrection_popup/";

        // BAT2, BAT6: with no health left the player is pinned by the computer's lines, loses its
        // turns to the count and is offered to continue.
        [Fact]
        public void ThePlayersHealthAtZeroEndsInDefeat()
        {
            using (var run = new GameRun())
            {
                LoseToTheCount(run, new MatchRun(run).Start(3));
            }
        }

        // BAT15: continuing costs the wrestler's resurrection price in cash, taken at the server;
        // the player comes back with full health and the match goes on.
        [Fact]
        public void AContinueForItsPriceRevivesThePlayer()
        {
            using (var run = new GameRun())
            {
                var match = new MatchRun(run).Start(3);
                GameServer.PlayerRecord player = HoldingCash(50);
                LoseToTheCount(run, match);
                int price = MiscParams.Instance.GetResurrectionCost(MatchRun.Player.Wrestler.Form.Rarity, 0);

                run.Do("click " + ContinueOffer + "Yes");
                match.WaitForTurn();

                Assert.Equal(50 - price, player.Currencies["HardCurrency"]);
                Assert.Equal(MatchRun.Player.MaxHP, MatchRun.Player.HP);
                Assert.False(MatchRun.Player.pinned);
                Assert.False(MatchRun.Game.isMatchOver);
            }
        }

        // BAT15: a player short of the price is offered cash instead (declined here), nothing is
        // taken and the player stays beaten, left to decline the continue.
        [Fact]
        public void AContinueThePlayerCannotPayIsRefusedAndTheDefeatStands()
        {
            using (var run = new GameRun())
            {
                var match = new MatchRun(run).Start(3);
                GameServer.PlayerRecord player = HoldingCash(0);
                LoseToTheCount(run, match);

                run.Do("click " + ContinueOffer + "Yes");
                run.RunUntil(() => Singleton<SimplePopupController>.Instance.GetPopupPriority() != SimplePopupController.PopupPriority.NONE);
                run.Do("click SimplePopupController/Button2");
                Engine.RunFrames(10);

                Assert.Equal(0, player.Currencies["HardCurrency"]);
                Assert.Equal(0, MatchRun.Player.HP);
                Assert.True(MatchRun.Player.pinned);
                Assert.Equal(ResurrectionPopup.prefabName, GameRun.TopScreen);
            }
        }
    }
}
