// After the match (jobs PM1-PM4, ST8): the post-match screens of both flows (the legacy
// PostMatchController and the r16 command flow), their rewards and the way back to the front end.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    using static GameRun;

    public class PostMatchTests
    {
        const string Legacy = "PostMatchPanelLoader/UI_Battle_PostMatch(Clone)/";
        const string R16 = "PostMatchPanelLoader/UI_Battle_PostMatch_r16/";

        /// <summary>
        /// Runs to the battle scene's load and selects the r16 flow there, as the scene's UI manager
        /// would (before the post-match loader starts).
        /// </summary>
        static void UseR16(GameRun run)
        {
            run.RunUntil(() => GameRun.Scene == "Battle", 3000);
            Singleton<UIManager>.Instance.DevR16_Active = true;
        }

        /// <summary>Plays the first tutorial fight to its end, passing the guide's steps up to the given one.</summary>
        static MatchRun WinTheFirstFight(GameRun run, string untilStep)
        {
            var match = new MatchRun(run).Start(3);
            match.PlayToTheEnd();
            Assert.Equal(GameState.P2Defeated, MatchRun.State);
            run.RunUntil(() => { if (Step != untilStep) match.PassGuide(); return Step == untilStep && match.GuideShown; }, 3000);
            return match;
        }

        /// <summary>The blocks of the first-time tutorial, in the order they are played.</summary>
        static readonly string[] FirstTimeTutorial = { "Fight1", "Backstage1", "Backstage1_2", "Fight2", "Backstage2", "Fight3", "Fight4", "Backstage3", "Backstage3_r6", "Backstage4" };

        /// <summary>
        /// A returning player past the first-time tutorial (every block of it done: the last one by the
        /// returning player's start) with the story's
        /// first league open, at this rank XP, at the server and on the device.
        /// </summary>
        internal static GameRun StartPastTheTutorial(int rankXP)
        {
            GameRun run = InventoryTests.StartInFrontEnd(new Dictionary<string, int> { { "SoftCurrency", 500 } },
                FirstTimeTutorial.Take(FirstTimeTutorial.Length - 1).ToArray());
            Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.AddUnlockedLeague(0, "League_NXT");
            Singleton<PlayerInfoScript>.Instance.SaveWP();
            run.RunUntil(() => GameRun.SavedOnServer("\"League_FTUE\",\"League_NXT\""));
            GameHost.Host.Server.FindPlayerByDevice(SystemInfo.deviceUniqueIdentifier).XP = rankXP;
            Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXP = rankXP;
            return run;
        }

        /// <summary>From the home screen to the story's first quest's battle (in the r16 flow or the legacy one).</summary>
        static void StartTheFirstStoryQuest(GameRun run, bool r16)
        {
            PveTests.OpenMap(run);
            PveTests.PickQuest(run, "Q1");
            PveTests.WaitFor(run, "frontEnd_event");
            run.Do("click UIManager/m_ScreenRoot/frontEnd_event/Fight");
            if (r16)
                UseR16(run);
            new MatchRun(run).Start(3);
            Assert.Equal("Q_NXT_001", Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID);
        }

        /// <summary>
        /// From the home screen to the story's first quest's battle, whose opponent is then beaten:
        /// its health is taken and the match goes to the opponent's defeat (the computer's moves in a
        /// story match wait for the match's abilities).
        /// </summary>
        static void WinTheFirstStoryQuest(GameRun run, bool r16 = false)
        {
            StartTheFirstStoryQuest(run, r16);
            MatchRun.Game.ApplyDamage(MatchRun.Opponent, MatchRun.Opponent.HP);
            MatchRun.Game.SetGameState(GameState.P2Defeated);
        }

        /// <summary>
        /// From a quest's prep screen to its battle, won: the gems of the colour the first matching
        /// swap lines up become loot gems (as loot falls on the board) and the swap is played, so
        /// the player destroys loot gems; then the opponent's health is taken, the match goes to
        /// the opponent's defeat and the post-match runs to its advance button.
        /// </summary>
        static void WinDestroyingLootGems(GameRun run)
        {
            run.Do("click UIManager/m_ScreenRoot/frontEnd_event/Fight");
            new MatchRun(run).Start(3).WinDestroyingLootGems();
            run.RunUntil(() => Shown(Legacy + "Advance"), 1200);
        }

        /// <summary>
        /// From the home screen to the story's first quest's battle, lost: the player's health is
        /// taken, the match goes to the player's defeat and the offer to continue is refused.
        /// </summary>
        static void LoseTheFirstStoryQuest(GameRun run, bool r16)
        {
            StartTheFirstStoryQuest(run, r16);
            MatchRun.Game.ApplyDamage(MatchRun.Player, MatchRun.Player.HP);
            MatchRun.Game.SetGameState(GameState.P1Defeated);
            run.RunUntil(() => GameObject.Find("UIManager/m_ScreenRoot/battle_resurrection_popup/No") != null);
            run.Do("click UIManager/m_ScreenRoot/battle_resurrection_popup/No");
        }

        /// <summary>
        /// Loses the first tutorial fight: the player's health drops to nothing, the computer pins
        /// the player, and the offer to continue is refused.
        /// </summary>
        static void LoseTheFirstFight(GameRun run)
        {
            var match = new MatchRun(run).Start(3);
            MatchRun.Game.ApplyDamage(MatchRun.Player, MatchRun.Player.HP);
            match.PlayUntilOfferedToContinue();
            run.RunUntil(() => GameObject.Find("UIManager/m_ScreenRoot/battle_resurrection_popup/No") != null);
            run.Do("click UIManager/m_ScreenRoot/battle_resurrection_popup/No");
        }

        // PM1, PM3: the legacy flow. The first tutorial fight won by drags shows the post-match: the
        // first-time reward (the tutorial's 200 coins, in the save) and the guide's Loot1_TapAdvance;
        // passing it completes Fight1, and the advance button leaves for the front end.
        [Fact]
        public void TheLegacyPostMatchShowsTheFirstFightsRewardAndReturnsToTheFrontEnd()
        {
            using (var run = new GameRun())
            {
                int coins = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount("SoftCurrency");
                WinTheFirstFight(run, "Loot1_TapAdvance");
                Assert.True(Shown(Legacy + "Guaranteed"));
                Assert.Equal(coins + 200, Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount("SoftCurrency"));

                run.Do("click TutorialController/Guide/Next");
                Assert.True(Singleton<TutorialController>.Instance.IsBlockComplete("Fight1"));
                run.RunUntil(() => Shown(Legacy + "Advance"), 1200);
                run.Do("click " + Legacy + "Advance");
                run.RunUntil(() => GameRun.Scene == "FrontEnd", 1200);
                run.RunUntil(() => GameRun.SavedOnServer(TutorialBlock.SAVE_KEY_PREFIX + "Fight1"));
            }
        }
    
        // PM2, PM3: the r16 flow. The same victory runs the road's victory flow: the mode's info and
        // outcome, the first-time reward, then the summary with the reward on its strip and the next
        // quest's opponent; its continue leaves for the front end once Loot1_TapAdvance is passed.
        [Fact]
        public void TheR16PostMatchShowsTheFirstFightsRewardAndReturnsToTheFrontEnd()
        {
            using (var run = new GameRun())
            {
                UseR16(run);
                WinTheFirstFight(run, "Loot1_TapAdvance");
                const string Summary = R16 + "Summary/battle_postmatch_summary(Clone)/";
                Assert.Equal("!!PM_SUMMARY_FIRST_TIME", Text(Summary + "Rewards/Grid/PostMatchRewardScrollerTile(Clone)/Title"));
                Assert.Equal("x200", Text(Summary + "Rewards/Grid/PostMatchRewardScrollerTile(Clone)/Prize/frontEnd_prize_button_tile(Clone)/Label"));
                // The next quest's opponent (Q_FTUE_001's).
                WrestlerItem next = PVEPrepScreenController.BuildOpponentWrestler(QuestDataManager.Instance.GetData("Q_FTUE_001", true).SetLoadouts[0]);
                Assert.Equal(next.Form.Name, Text(Summary + "Victory/battle_postmatch_summary_victory(Clone)/Next0/Name"));
                Assert.Equal("!!CONTINUE", Text(R16 + "Buttons/Big/Label"));
                Assert.False(Shown(R16 + "Buttons/Small"));

                run.Do("click TutorialController/Guide/Next");
                run.RunUntil(() => Shown(R16 + "Buttons/Big"), 1200);
                run.Do("click " + R16 + "Buttons/Big");
                run.RunUntil(() => GameRun.Scene == "FrontEnd", 1200);
            }
        }
    
        // PM1: a lost match in the legacy flow shows the defeat's parts in turn, then the advance
        // button; no reward is shown. The first tutorial fight lost, the advance plays it again
        // from its first step.
        [Fact]
        public void TheLegacyPostMatchShowsTheDefeat()
        {
            using (var run = new GameRun())
            {
                LoseTheFirstFight(run);
                run.RunUntil(() => Shown(Legacy + "Advance"), 1200);
                Assert.Equal(GameState.P2Victory, MatchRun.State);
                Assert.False(Shown(Legacy + "Guaranteed"));
                Assert.Empty(GameObject.Find(Legacy + "Rewards").GetComponentsInChildren<RewardTileScript>());

                WPGame lost = MatchRun.Game;
                run.Do("click " + Legacy + "Advance");
                run.RunUntil(() => Singleton<WPGame>.HasInstance && MatchRun.Game != lost && Step == "Fight1_StartTurn" && Shown("TutorialController/Guide"), 3000);
                new MatchRun(run).WaitForTurn();
                Assert.Equal("Q_FTUE_000", Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID);
                Assert.Equal(MatchRun.Player.MaxHP, MatchRun.Player.HP);
            }
        }

        // PM2: a lost match in the r16 flow runs the road's defeat flow: the summary shows both
        // sides' superstars and the defeat tip (the winner's victory line and name), with the
        // buttons back to the map and to try again.
        [Fact]
        public void TheR16PostMatchShowsTheDefeatWithItsTip()
        {
            using (var run = new GameRun())
            {
                UseR16(run);
                LoseTheFirstFight(run);
                const string Summary = R16 + "Summary/battle_postmatch_summary(Clone)/";
                run.RunUntil(() => Shown(R16 + "Buttons/Big"), 1200);
                SSGroupData winner = SSGroupDataManager.Instance.GetData(MatchRun.Opponent.Wrestler.Form.GroupID);
                Assert.Equal(winner.dialogueVictory, Text(Summary + "Defeat/battle_postmatch_summary_defeat(Clone)/Tip/Quote"));
                Assert.Equal(winner.Name, Text(Summary + "Defeat/battle_postmatch_summary_defeat(Clone)/Tip/Name"));
                Assert.Equal("!!PM_SUMMARY_BACK_TO_MAP", Text(R16 + "Buttons/Small/Label"));
                Assert.Equal("!!PM_SUMMARY_TRY_AGAIN", Text(R16 + "Buttons/Big/Label"));
            }
        }
    
        // PM1, PM3, PM4: a story quest won: the server keeps the quest's XP and the end's reply
        // carries the new total; the post-match counts the XP on its tile and the rank reached
        // shows its notice before the advance button comes.
        [Fact]
        public void AStoryWinCountsTheServersXPAndShowsTheRankUp()
        {
            using (var run = StartPastTheTutorial(45))
            {
                WinTheFirstStoryQuest(run);
                run.RunUntil(() => Shown("SimplePopupController/Button1"), 1200);
                Assert.Equal("Rank Up!", Text("SimplePopupController/Title"));
                Assert.Equal("You reached rank 2!", Text("SimplePopupController/Body"));
                Assert.False(Shown(Legacy + "Advance"));
                Assert.Equal(55, GameHost.Host.Server.FindPlayerByDevice(SystemInfo.deviceUniqueIdentifier).XP);
                Assert.Equal(55, Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.RankXP);

                run.Do("click SimplePopupController/Button1");
                run.RunUntil(() => Shown(Legacy + "Advance"), 1200);
                Assert.Equal("10", Text(Legacy + "Rewards/PostMatchRewardTile(Clone)/Amount"));
            }
        }
    
        // PM2, PM3, PM4: the same win in the r16 flow: the XP reveal shows the XP gained, the
        // summary's strip has the player's XP and the rank reached shows its notice.
        [Fact]
        public void AStoryWinInTheR16FlowRevealsTheXPAndTheRankUp()
        {
            using (var run = StartPastTheTutorial(45))
            {
                WinTheFirstStoryQuest(run, true);
                const string Xp = R16 + "Items/battle_postmatch_items(Clone)/XP/";
                run.RunUntil(() => Shown(Xp + "Gained") && Text(Xp + "Gained") != "", 1200);
                Assert.Equal("+10", Text(Xp + "Gained"));
                Assert.Equal("+10", Text(Xp + "Icon/frontEnd_prize_button_tile(Clone)/Label"));
                run.RunUntil(() => Shown("SimplePopupController/Button1"), 1200);
                Assert.Equal("You reached rank 2!", Text("SimplePopupController/Body"));
                const string Summary = R16 + "Summary/battle_postmatch_summary(Clone)/";
                Assert.Contains(GameObject.Find(Summary + "Rewards/Grid").GetComponentsInChildren<Text>(), t => t.text == "!!PM_SUMMARY_PLAYER_XP");
                run.Do("click SimplePopupController/Button1");
                run.RunUntil(() => Shown(R16 + "Buttons/Big"), 1200);
                Assert.Equal("!!CONTINUE", Text(R16 + "Buttons/Big/Label"));
            }
        }
    
        // ST8: the story win's advance goes back to the front end, to the map of the quest's
        // league, where the quest is now done and the next one open; the map stands over the circuit
        // select and the tour select, as the campaign's way leaves it: the title bar names its book
        // and league and counts the new stars, and Back goes to the tour select. PM1, PVE5: the quest played
        // again: its prep screen's title bar shows its three stars; won with loot gems destroyed,
        // the post-match counts the XP and its advance goes back to the map, the stars kept at
        // the server.
        [Fact]
        public void AStoryWinAndItsReplayReturnToTheQuestsMap()
        {
            using (var run = StartPastTheTutorial(0))
            {
                WinTheFirstStoryQuest(run);
                run.RunUntil(() => Shown(Legacy + "Advance"), 1200);
                run.Do("click " + Legacy + "Advance");
                run.RunUntil(() => GameRun.Scene == "FrontEnd", 1200);
                PveTests.WaitFor(run, "frontEnd_pve_sidebar");
                Assert.NotNull(Singleton<UIManager>.Instance.TryGetScreen<MapCylinderStackController>());
                Assert.Equal("League_NXT", Singleton<MapCylinderController>.Instance.CurrentLeague.ID);
                Assert.Equal(MapProgression.Unlocked, Singleton<MapCylinderController>.Instance.MapNodeScripts.First(n => n.MapNodeData.NodeIndex == "Q2").MapNodeData.ProgressionStatus);
                TopMenuTitleBarController titleBar = Singleton<TopMenuTitleBarController>.Instance;
                run.RunUntil(() => titleBar.StarTallyText.text != "0/0");
                Assert.Equal("!!BOOK_1_NAME - !!LEAGUE_NXT_NAME", titleBar.TitleBar.text);
                int stars;
                Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.GetQuestStarCount(0, QuestDataManager.Instance.GetData("Q_NXT_001", true), out stars);
                Assert.True(stars > 0);
                Assert.Equal(stars + "/12", titleBar.StarTallyText.text);

                PveTests.PickQuest(run, "Q1");
                PveTests.WaitFor(run, "frontEnd_event");
                Assert.Equal(3, Singleton<TopMenuTitleBarController>.Instance.MapStars.Count(s => s.color == Color.white));
                WinDestroyingLootGems(run);
                Assert.Equal("10", Text(Legacy + "Rewards/PostMatchRewardTile(Clone)/Amount"));
                run.Do("click " + Legacy + "Advance");
                PveTests.WaitFor(run, "frontEnd_pve_sidebar");
                Assert.Equal(3, (int)GameHost.Host.Server.FindPlayerByDevice(SystemInfo.deviceUniqueIdentifier).PveProgress["Quests"]["0"]["Q_NXT_001"]);
                run.Do("click TitleBar/BackButton");
                PveTests.WaitFor(run, "frontEnd_tour_select");
            }
        }

        // PM1, PM3, ST8: a quest's first win that grants its guaranteed poster shows the poster
        // under the first victory; the advance refreshes the wrestlers and their colour TP from
        // the server and goes back to the map, the poster and the stars kept at the server.
        [Fact]
        public void AFirstWinWithAGuaranteedPosterShowsItAndReturnsToTheMap()
        {
            using (var run = StartPastTheTutorial(0))
            {
                // The quests before Q_NXT_004 (the map's third node) are won.
                WPPVEProgressionData progress = Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData;
                progress.AddQuestToCompList(0, "Q_NXT_001", 3);
                progress.AddQuestToCompList(0, "Q_NXT_003", 3);
                progress.AddQuestToCompList(0, "Q_NXT_004", 0);
                Singleton<PlayerInfoScript>.Instance.SaveWP();
                run.RunUntil(() => GameRun.SavedOnServer("Q_NXT_004"));
                PveTests.OpenMap(run);
                PveTests.PickQuest(run, "Q3");
                // Its special rules show first.
                PveTests.WaitFor(run, "frontEnd_popup_stipulation_rules");
                run.Do("click UIManager/m_ScreenRoot/frontEnd_popup_stipulation_rules/Close");
                PveTests.WaitFor(run, "frontEnd_event");
                WinDestroyingLootGems(run);
                Assert.Equal("!!POSTER_HIGHFLYER", Text(Legacy + "Guaranteed/Slot/frontEnd_poster_tile(Clone)/NameLabel"));
                run.Do("click " + Legacy + "Advance");
                PveTests.WaitFor(run, "frontEnd_pve_sidebar");
                GameServer.PlayerRecord server = GameHost.Host.Server.FindPlayerByDevice(SystemInfo.deviceUniqueIdentifier);
                Assert.Equal(1, server.Posters["Poster_HighFlyer_1Star_Bronze"]);
                Assert.Equal(3, (int)server.PveProgress["Quests"]["0"]["Q_NXT_004"]);
                Assert.Contains(GameHost.Host.Server.Requests, r => r.Contains("get_all_user_color_tp"));
            }
        }

        // ST8, PM2: a story defeat in the r16 flow: the summary's try-again goes back to the
        // quest's prep screen, over its league's map.
        [Fact]
        public void AStoryDefeatsTryAgainReturnsToThePrepScreen()
        {
            using (var run = StartPastTheTutorial(0))
            {
                LoseTheFirstStoryQuest(run, true);
                run.RunUntil(() => Shown(R16 + "Buttons/Big"), 3000);
                run.Do("click " + R16 + "Buttons/Big");
                run.RunUntil(() => GameRun.Scene == "FrontEnd", 1200);
                PveTests.WaitFor(run, "frontEnd_event");
                Assert.Equal("Q_NXT_001", Singleton<UIManager>.Instance.TryGetScreen<PVEPrepScreenController>().Quest.ID);
                Assert.NotNull(Singleton<UIManager>.Instance.TryGetScreen<MapCylinderStackController>());
            }
        }

        // ST8: the return from a battle to the PvP hub (as a PvP match's post-match leaves) fades
        // out, loads the front end, jumps to the hub and gives input back.
        [Fact]
        public void GoingToTheFrontEndFromABattleJumpsToThePvPHub()
        {
            using (var run = StartPastTheTutorial(0))
            {
                WinTheFirstStoryQuest(run);
                run.RunUntil(() => Shown(Legacy + "Advance"), 1200);
                LORNETIASingleton<SceneFlowManager>.Instance.SetReturnLocation(SceneFlowManager.ReturnLocation.NotSet);
                GotoFrontEnd.To(SceneFlowManager.ReturnLocation.Pvp);
                run.RunUntil(() => GameRun.Scene == "FrontEnd", 1200);
                // The hub is up under the new season's notice it shows.
                run.RunUntil(() => Singleton<UIManager>.Instance.TryGetScreen<PVPHubPanel>() != null && !Singleton<DeepLinkManager>.Instance.JumpActive, 1200);
                run.RunUntil(() => !InputLock.IsLocked(false));
                Assert.Null(Singleton<UIManager>.Instance.TryGetScreen<MapCylinderStackController>());
            }
        }
    }
}
