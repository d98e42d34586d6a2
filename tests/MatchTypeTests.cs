// Match types (jobs BAT5, BAT7): the tag team match's tag button, the partner's save and a forced tag; the special
// matches their quests start (the special league's map: submission, ladder, cage, hardcore, gauntlet).
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MatchTypeTests
    {
        const string Hud = "UI_Battle_HUD/";
        const string Screens = "UIManager/m_ScreenRoot/";

        /// <summary>
        /// With the special matches' league open (as a win over the story's boss leaves it) and this
        /// map node's quest open, to its battle: the campaign's second circuit, its tour, the node,
        /// its info and the prep screen's fight.
        /// </summary>
        static MatchRun StartSpecialMatch(GameRun run, int node)
        {
            WPPVEProgressionData progress = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;
            progress.AddUnlockedLeague(0, "League_Special");
            progress.AddQuestToCompList(0, "Q_SPC_00" + node);
            run.Do("click BottomMenu/Campaign");
            PveTests.WaitFor(run, "frontEnd_circuit");
            run.Do("click \"" + Screens + "frontEnd_circuit/Scroller/Container/CircuitTile(Clone)#2\"");
            PveTests.WaitFor(run, "frontEnd_tour_select");
            run.Do("click " + Screens + "frontEnd_tour_select/Scroller/Container/TourTile(Clone)");
            PveTests.WaitFor(run, "frontEnd_pve_sidebar");
            PveTests.PickQuest(run, "Q" + node);
            PveTests.WaitFor(run, "frontEnd_event");
            run.Do("click " + Screens + "frontEnd_event/Fight");
            // A line-up weaker than the opponents is warned of: fight anyway.
            Engine.RunFrames(5);
            if (GameObject.Find("SimplePopupController/Button1") != null)
                run.Do("click SimplePopupController/Button1");
            return new MatchRun(run).Start(1);
        }

        /// <summary>The opponent falls, the board at rest as a move's end leaves it; runs on to the next turn.</summary>
        static void DefeatTheOpponent(MatchRun match)
        {
            MatchRun.Game.ApplyDamage(MatchRun.Opponent, MatchRun.Opponent.HP);
            PZGame.Instance.SetPuzzleState(PZGame.PuzzleState.Ready);
            MatchRun.Game.SetGameState(GameState.P2Defeated);
            Engine.RunFrames(2);
            match.WaitForTurn();
        }

        /// <summary>From the PVP hub to a match against the house's tag team (the tournament quest's).</summary>
        static MatchRun StartTagMatch(GameRun run)
        {
            run.Do("click " + Screens + "frontEnd_pvp_hub/Attack");
            run.RunUntil(PvpTests.CanFight, 1200);
            run.Do("click " + Screens + "frontEnd_pvp_offensive/Fight");
            return new MatchRun(run).Start(1);
        }

        // BAT5: in a tag match the tag button does nothing while the switch counts down; once it
        // is down, the partner tags in and is the active wrestler, and the count starts again.
        [Fact]
        public void TheTagButtonSwitchesTheActiveWrestler()
        {
            using (var run = PvpTests.StartInHub())
            {
                MatchRun match = StartTagMatch(run);
                WPGame game = MatchRun.Game;
                Assert.Equal(SpecialMatchType.TagTeam, Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.MatchType);
                PlayerState first = game.UserPlayers[0], partner = game.UserPlayers[1];
                Assert.Same(first, MatchRun.Player);
                run.Do("click " + Hud + "PlayerTag");
                Engine.RunFrames(30);
                Assert.Same(first, MatchRun.Player);

                // The count goes down a turn; the player's health is kept up so the match lasts.
                for (int i = 0; i < 10 && game.playerSwitchCounter > 0; i++)
                {
                    MatchRun.Player.HP = MatchRun.Player.MaxHP;
                    int[] swap = MatchRun.FindSwap(true);
                    match.Drag(swap[0], swap[1], swap[2], swap[3]);
                    match.WaitForTurn();
                }
                Assert.Equal(0, game.playerSwitchCounter);
                run.Do("click " + Hud + "PlayerTag");
                match.WaitForTurn();
                Assert.Same(partner, MatchRun.Player);
                Assert.Equal(1, game.currentPlayerIndex);
                Assert.True(game.playerSwitchCounter > 0);
            }
        }

        // BAT5: with the count down, the tag button of a pinned wrestler brings the partner in
        // to break the pin instead: the wrestler stays in, free, and the count starts again.
        [Fact]
        public void ThePartnerBreaksAPinInsteadOfTaggingIn()
        {
            using (var run = PvpTests.StartInHub())
            {
                MatchRun match = StartTagMatch(run);
                WPGame game = MatchRun.Game;
                PlayerState first = MatchRun.Player;
                game.playerSwitchCounter = 0;
                first.BeginPin(3, GemType.Rainbow, 100);
                run.Do("click " + Hud + "PlayerTag");
                match.WaitForTurn();
                Assert.Same(first, MatchRun.Player);
                Assert.False(first.pinned);
                Assert.True(game.playerSwitchCounter > 0);
            }
        }

        // BAT5: a move with the ForceTag script (the partner's Tag Out), used from the moves popup,
        // makes the opponent's team tag: their partner comes in, and the turn stays with the player.
        [Fact]
        public void AForcedTagBringsTheOpponentsPartnerIn()
        {
            using (var run = PvpTests.StartInHub())
            {
                MatchRun match = StartTagMatch(run);
                WPGame game = MatchRun.Game;
                PlayerState partner = game.OpponentPlayers[1];
                game.playerSwitchCounter = 0;
                run.Do("click " + Hud + "PlayerTag");
                match.WaitForTurn();
                AbilityState move = MovesTests.ChargeMove(match, 1);
                Assert.Equal("ForceTag", move.Item.Form.TriggerScript);
                Assert.NotSame(partner, MatchRun.Opponent);

                run.Do("click " + Hud + "PlayerAbilityTray");
                run.RunUntil(() => GameRun.TopScreen == AbilityPopupController.prefabName);
                Engine.RunFrames(2);
                run.Do("click \"" + MovesTests.Popup + "Card1/AbilityTile(Clone)/button\"");
                run.Do("click " + MovesTests.Popup + "UseButton");
                run.RunUntil(() => MatchRun.State == GameState.P1ForceTag);
                match.WaitForTurn();

                Assert.Same(partner, MatchRun.Opponent);
                Assert.Equal(1, game.currentOpponentIndex);
                Assert.Equal(GameState.P1Turn, MatchRun.State);
            }
        }

        // BAT7: the special matches' quests start their rules: in a submission match ("I quit") a
        // blow that takes all health leaves the wrestler not in a submission on 1.
        [Fact]
        public void ASubmissionMatchKeepsAWrestlerUpUntilTheySubmit()
        {
            using (var run = PostMatchTests.StartPastTheTutorial(0))
            {
                StartSpecialMatch(run, 1);
                Assert.Equal("Q_SPC_001", Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID);
                Assert.Equal(SpecialMatchType.IQuit, WPGame.GetSpecialMatchType());
                MatchRun.Game.ApplyDamage(MatchRun.Opponent, MatchRun.Opponent.HP);
                Assert.Equal(1, (int)MatchRun.Opponent.HP);
            }
        }

        // BAT7: a cage match is fought over rounds: beating the opponent wins a round, both
        // wrestlers come back to full health and the winner's blows grow by a quarter.
        [Fact]
        public void ACageMatchRoundWonRestoresHealthAndRaisesTheWinnersDamage()
        {
            using (var run = PostMatchTests.StartPastTheTutorial(0))
            {
                MatchRun match = StartSpecialMatch(run, 3);
                WPGame game = MatchRun.Game;
                Assert.Equal(SpecialMatchType.CageMatch, WPGame.GetSpecialMatchType());
                Assert.Equal(1f, game.GetCageMatchDamageMultiplier(PlayerType.User));
                // The black gems carry the cage's icon.
                PZGameBlock black = PZGameBoard.Instance.GetComponentsInChildren<PZGameBlock>().First(b => b.gemType == GemType.Black);
                Assert.Same(game.cageIconSprite, black.GetComponentInChildren<PZGameGemModifierIcon>().modifierIcon.sprite);

                DefeatTheOpponent(match);
                Assert.False(MatchRun.IsOver);
                Assert.Equal((int)MatchRun.Opponent.MaxHP, (int)MatchRun.Opponent.HP);
                Assert.Equal(1.25f, game.GetCageMatchDamageMultiplier(PlayerType.User));
                Assert.Equal(1f, game.GetCageMatchDamageMultiplier(PlayerType.Opponent));
            }
        }

        // BAT7: in a ladder match the bars show the health each wrestler has lost; when one's
        // health runs out the other climbs the ladder, and the climb finished wins the match.
        [Fact]
        public void ALadderMatchIsWonByClimbingOnceTheOpponentsHealthRunsOut()
        {
            using (var run = PostMatchTests.StartPastTheTutorial(0))
            {
                MatchRun match = StartSpecialMatch(run, 2);
                Assert.Equal(SpecialMatchType.Ladder, WPGame.GetSpecialMatchType());
                // One point of health left, so a black gem's hit takes the last before the computer's moves decide the race.
                MatchRun.Game.ApplyDamage(MatchRun.Opponent, MatchRun.Opponent.HP - 1);
                match.PlayUntil(() => MatchRun.Player.pinned);
                match.WaitForTurn();
                Assert.Equal(0, (int)MatchRun.Opponent.HP);
                Assert.Equal(1f, LadderUIController.Instance.scrollbarInfo[0].destPosition);
                match.PlayToTheEnd();
                Assert.Equal(GameState.P1SubmissionSuccess, MatchRun.State);
            }
        }

        // BAT7: a climb not finished before its turns run out fails: the climber comes off the
        // ladder and the fallen wrestler is back with a quarter of their health.
        [Fact]
        public void AClimbNotFinishedInTimeBringsTheFallenWrestlerBackWithAQuarterOfTheirHealth()
        {
            using (var run = PostMatchTests.StartPastTheTutorial(0))
            {
                MatchRun match = StartSpecialMatch(run, 2);
                MatchRun.Game.ApplyDamage(MatchRun.Opponent, MatchRun.Opponent.HP);
                Assert.True(MatchRun.Player.pinned);
                // More gems to match than a turn can bring, and one turn on the ladder left.
                MatchRun.Player.pinnedGemCount = 99;
                MatchRun.Player.pinnedCounter = 1;
                match.PlayUntil(() => !MatchRun.Player.pinned, 3);
                Assert.False(MatchRun.Player.pinned);
                Assert.Equal((int)(MatchRun.Opponent.MaxHP * 0.25f), (int)MatchRun.Opponent.HP);
            }
        }

        // BAT7: a gauntlet is fought against the quest's opponents in turn: beating one brings the
        // next in at full health, and only the last one's defeat wins the match.
        [Fact]
        public void AGauntletBringsTheNextOpponentInUntilTheLastIsBeaten()
        {
            using (var run = PostMatchTests.StartPastTheTutorial(0))
            {
                MatchRun match = StartSpecialMatch(run, 5);
                Assert.Equal("WR_HighFlyer_1Star_Bronze", MatchRun.Opponent.Wrestler.Form.ID);
                DefeatTheOpponent(match);
                Assert.False(MatchRun.IsOver);
                Assert.Equal("WR_Brawler_1Star_Bronze", MatchRun.Opponent.Wrestler.Form.ID);
                Assert.Equal((int)MatchRun.Opponent.MaxHP, (int)MatchRun.Opponent.HP);
                DefeatTheOpponent(match);
                Assert.Equal(GameState.P1Victory, MatchRun.State);
            }
        }
    }
}
