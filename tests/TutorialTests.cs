// The first-time tutorial after its first fight: the home screen plays its backstage blocks in turn,
// and the start routes a player to the block that follows the last one done.
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class TutorialTests
    {
        static string Step { get { TutorialState s = TutorialController.GetActiveState(); return s == null ? null : s.ID; } }

        // The first fight won, the post-match leaves for the home screen, which plays Backstage1 and
        // then Backstage1_2 (the blocks that follow in the table) through the guide; started again,
        // the game takes the player to the second tutorial fight, where its first step plays.
        [Fact]
        public void TheHomePlaysTheBackstageBlocksAndTheStartLeadsOnToTheSecondFight()
        {
            using (var run = new GameRun())
            {
                var match = new MatchRun(run).Start(3);
                match.PlayToTheEnd();
                run.RunUntil(() => { if (Step != "Loot1_TapAdvance") match.PassGuide(); return Step == "Loot1_TapAdvance" && match.GuideShown; }, 3000);
                run.Do("click TutorialController/Guide/Next");
                const string Advance = "PostMatchPanelLoader/UI_Battle_PostMatch(Clone)/Advance";
                run.RunUntil(() => GameObject.Find(Advance) != null, 1200);
                run.Do("click " + Advance);

                run.RunUntil(() => GameRun.Scene == "FrontEnd" && Step == "Backstage1_intro" && match.GuideShown, 1200);
                run.Do("click TutorialController/Guide/Next");
                run.RunUntil(() => Step == "Backstage1_2_intro" && match.GuideShown);
                run.Do("click TutorialController/Guide/Next");
                Assert.True(Singleton<TutorialController>.Instance.IsBlockComplete("Backstage1_2"));
                Assert.Null(Step);
                run.RunUntil(() => GameRun.SavedOnServer(TutorialBlock.SAVE_KEY_PREFIX + "Backstage1_2"));

                run.Restart();
                run.RunUntil(() => GameRun.Scene == "Battle", 3000);
                Assert.Equal("Q_FTUE_001", Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID);
                run.RunUntil(() => Step == "Fight2_Begin", 3000);
            }
        }

        // The second fight won, its continue leaves for the tutorial league's map; the league
        // select's tile of that league plays Backstage2, the block that follows.
        [Fact]
        public void TheSecondFightLeadsToTheMapAndTheLeagueSelectPlaysBackstage2()
        {
            using (var run = new GameRun())
            {
                run.RunUntil(() => GameRun.Scene == "Battle", 3000);
                WPPlayerData player = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData;
                foreach (string block in new[] { "Fight1", "Backstage1", "Backstage1_2" })
                    player.SetExperience(TutorialBlock.SAVE_KEY_PREFIX + block);
                Singleton<PlayerInfoScript>.Instance.SaveWP();
                run.RunUntil(() => GameRun.SavedOnServer(TutorialBlock.SAVE_KEY_PREFIX + "Backstage1_2"));
                run.Restart();

                var match = new MatchRun(run).Start(3);
                match.PlayToTheEnd();
                Assert.Equal(GameState.P2Defeated, MatchRun.State);
                const string Advance = "PostMatchPanelLoader/UI_Battle_PostMatch(Clone)/Advance";
                run.RunUntil(() => { match.PassGuide(); return GameObject.Find(Advance) != null; }, 1200);
                run.Do("click " + Advance);
                run.RunUntil(() => GameRun.Scene == "FrontEnd" && GameRun.TopScreen == "frontEnd_pve_sidebar", 1200);
                Assert.True(Singleton<TutorialController>.Instance.IsBlockComplete("Fight2"));

                run.Do("click BottomMenu/Leagues");
                run.Do("click PVELeague/Scroll/Tiles/LeagueTile(Clone)/Open");
                run.RunUntil(() => Step == "Backstage2_intro" && match.GuideShown);
                run.Do("click TutorialController/Guide/Next");
                Assert.True(Singleton<TutorialController>.Instance.IsBlockComplete("Backstage2"));
            }
        }
    }
}
