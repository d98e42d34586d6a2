// The first-time tutorial from its first fight's end: the post-match's guide step, the home screen
// playing its backstage blocks in turn, the start routing a player to the block that follows the last
// one done, and the fourth fight and the blocks after it completing the tutorial, whose end a start
// then keeps.
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    using static GameRun;

    public class TutorialTests
    {
        const string Advance = "PostMatchPanelLoader/UI_Battle_PostMatch(Clone)/Advance";
        const string LeagueTile = "PVELeague/Scroll/Tiles/LeagueTile(Clone)/Open";

        /// <summary>A player whose save has these blocks done, started again.</summary>
        static GameRun StartPast(params string[] blocks)
        {
            var run = new GameRun();
            run.RunUntil(() => GameRun.Scene == "Battle", 3000);
            WPPlayerData player = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData;
            foreach (string block in blocks)
                player.SetExperience(TutorialBlock.SAVE_KEY_PREFIX + block);
            Singleton<PlayerInfoScript>.Instance.SaveWP();
            run.RunUntil(() => GameRun.SavedOnServer(TutorialBlock.SAVE_KEY_PREFIX + blocks[blocks.Length - 1]));
            run.Restart();
            return run;
        }

        /// <summary>Runs until the step's guide shows, and passes it.</summary>
        static void Pass(GameRun run, string step)
        {
            run.RunUntil(() => Step == step && Shown("TutorialController/Guide"), 1200);
            run.Do("click TutorialController/Guide/Next");
        }

        // The first fight won, the post-match leaves for the home screen, which plays Backstage1 and
        // then Backstage1_2 (the blocks that follow in the table) through the guide; the game then
        // reloads and its start takes the player to the second tutorial fight, where its first step plays.
        [Fact]
        public void TheHomePlaysTheBackstageBlocksAndTheStartLeadsOnToTheSecondFight()
        {
            using (var run = new GameRun())
            {
                var match = new MatchRun(run).Start(3);
                match.PlayToTheEnd();
                run.RunUntil(() => { if (Step != "Loot1_TapAdvance") match.PassGuide(); return Step == "Loot1_TapAdvance" && match.GuideShown; }, 3000);
                run.Do("click TutorialController/Guide/Next");
                run.RunUntil(() => GameObject.Find(Advance) != null, 1200);
                run.Do("click " + Advance);

                run.RunUntil(() => GameRun.Scene == "FrontEnd" && Step == "Backstage1_intro" && match.GuideShown, 1200);
                run.Do("click TutorialController/Guide/Next");
                run.RunUntil(() => Step == "Backstage1_2_intro" && match.GuideShown);
                run.Do("click TutorialController/Guide/Next");
                Assert.True(Singleton<TutorialController>.Instance.IsBlockComplete("Backstage1_2"));
                run.RunUntil(() => GameRun.Scene == "AppReloadScene");
                Assert.True(GameRun.SavedOnServer(TutorialBlock.SAVE_KEY_PREFIX + "Backstage1_2"));
                run.RunUntil(() => GameRun.Scene == "Battle", 3000);
                Assert.Equal("Q_FTUE_001", Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID);
                run.RunUntil(() => Step == "Fight2_Begin", 3000);
            }
        }

        // The first fight won, its end message (Fight1_Done) left up until the post-match shows the
        // first-time reward: the guide goes on to Loot1_TapAdvance, whose pass ends the block, and
        // the advance leaves for the front end.
        [Fact]
        public void TheFirstFightsEndPassedLateGoesOnToLoot1AndTheFrontEnd()
        {
            using (var run = new GameRun())
            {
                new MatchRun(run).Start(3).PlayToTheEnd();
                run.RunUntil(() => Shown("PostMatchPanelLoader/UI_Battle_PostMatch(Clone)/Guaranteed") && Shown("TutorialController/Guide"), 1200);
                Assert.Equal("Loot1_TapAdvance", Step);
                run.Do("click TutorialController/Guide/Next");
                Assert.True(Singleton<TutorialController>.Instance.IsBlockComplete("Fight1"));
                run.RunUntil(() => GameObject.Find(Advance) != null, 1200);
                run.Do("click " + Advance);
                run.RunUntil(() => GameRun.Scene == "FrontEnd" && Step == "Backstage1_intro", 1200);
            }
        }

        // The second fight won, its continue leaves for the tutorial league's map; the league
        // select's tile of that league plays Backstage2, the block that follows.
        [Fact]
        public void TheSecondFightLeadsToTheMapAndTheLeagueSelectPlaysBackstage2()
        {
            using (var run = StartPast("Fight1", "Backstage1", "Backstage1_2"))
            {
                var match = new MatchRun(run).Start(3);
                match.PlayToTheEnd();
                Assert.Equal(GameState.P2Defeated, MatchRun.State);
                run.RunUntil(() => { match.PassGuide(); return GameObject.Find(Advance) != null; }, 1200);
                run.Do("click " + Advance);
                run.RunUntil(() => GameRun.Scene == "FrontEnd" && GameRun.TopScreen == "frontEnd_pve_sidebar", 1200);
                Assert.True(Singleton<TutorialController>.Instance.IsBlockComplete("Fight2"));

                run.Do("click BottomMenu/Leagues");
                run.Do("click " + LeagueTile);
                Pass(run, "Backstage2_intro");
                Assert.True(Singleton<TutorialController>.Instance.IsBlockComplete("Backstage2"));
            }
        }

        // The fourth fight's guide begins with its board; won, its continue leaves for the front
        // end, where the league select plays Backstage3, the idle home the gacha steps, the league
        // select Backstage4's first step and the home its last ones: the first-time tutorial is done
        // in the save, and a start goes home.
        [Fact]
        public void TheFourthFightAndTheBlocksAfterItCompleteTheFirstTimeTutorial()
        {
            using (var run = StartPast("Fight1", "Backstage1", "Backstage1_2", "Fight2", "Backstage2"))
            {
                var match = new MatchRun(run).Start(5);
                Assert.Equal("Q_FTUE_003", Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID);
                Assert.True(Singleton<TutorialController>.Instance.IsTutorialComplete("Fight4_SetupBoard"));
                match.PlayToTheEnd(150);
                Assert.Equal(GameState.P2Defeated, MatchRun.State);
                Pass(run, "Fight4_Done");
                Assert.True(Singleton<TutorialController>.Instance.IsBlockComplete("Fight4"));
                run.RunUntil(() => GameObject.Find(Advance) != null, 1200);
                run.Do("click " + Advance);
                run.RunUntil(() => GameRun.Scene == "FrontEnd" && !Singleton<UIManager>.Instance.isScreenBusy, 1200);

                run.Do("click BottomMenu/Leagues");
                run.Do("click " + LeagueTile);
                Pass(run, "Backstage3_intro");
                run.Do("click " + LeagueTile);
                run.Do("click BottomMenu/Home");
                Pass(run, "Backstage3_QuestGachaTapBox");
                Pass(run, "Backstage3_QuestGachaRecruited");
                Assert.False(Singleton<TutorialController>.Instance.IsFTUEComplete());

                run.Do("click BottomMenu/Leagues");
                run.Do("click " + LeagueTile);
                Pass(run, "Backstage4_StartWait");
                run.Do("click BottomMenu/Home");
                Pass(run, "Backstage4_Statement2");
                Pass(run, "Backstage4_MenuWait");
                Assert.True(Singleton<TutorialController>.Instance.IsFTUEComplete());
                run.RunUntil(() => GameRun.SavedOnServer(TutorialBlock.SAVE_KEY_PREFIX + "Backstage4"));

                // Its last step is the tutorial's end message: the save records it, so a start goes
                // to the home screen with the currencies the server holds, and no guide.
                run.RunUntil(() => GameRun.SavedOnServer("TutorialEndMessage"));
                GameServer.PlayerRecord player = GameHost.Host.Server.FindPlayerByDevice(SystemInfo.deviceUniqueIdentifier);
                GameRun.TakeTodaysReward(player);
                GameHost.Host.Server.GrantVideoReward(player.PlayerId, "SoftCurrency", 500);
                int soft = player.Currencies["SoftCurrency"], hard = player.Currencies["HardCurrency"];
                run.Restart();
                run.WaitForHome();
                Assert.Null(Step);
                Assert.False(Shown("TutorialController/Guide"));
                WPResourceData resources = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData;
                Assert.Equal(soft, resources.GetCurrencyAmount("SoftCurrency"));
                Assert.Equal(hard, resources.GetCurrencyAmount("HardCurrency"));
            }
        }
    }
}
