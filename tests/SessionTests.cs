// The start from the connect screen to the front end (jobs ST2-ST7, TUT1, DATA6): the login
// against the game server's stand-in, the player's save, the tutorial's resume point, a refused
// login and its retry, and a ban.
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SessionTests
    {
        static string PopupText()
        {
            SimplePopupController popup = Singleton<SimplePopupController>.HasInstance ? Singleton<SimplePopupController>.Instance : null;
            return popup != null && popup.gameObject.activeInHierarchy && popup.Title != null ? popup.Title.text : null;
        }

        // ST2, ST3, ST4, TUT1: a new device logs in, gets a session token and a new save, and the
        // connect screen starts the first tutorial fight.
        [Fact]
        public void ANewPlayerLogsInAndStartsTheFirstTutorialFight()
        {
            using (var run = new GameRun())
            {
                run.RunUntil(() => GameRun.Scene == "Connect");
                run.RunUntil(() => GameRun.Scene == "Battle", 3000);
                Assert.NotEmpty(ICMultiplayer.sessionToken);
                Assert.Equal("Fight1_StartTurn", TutorialController.GetActiveState().ID);
                Assert.Equal("SS_TheRock_Tattoo_1Star_Bronze", Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler().Form.ID);
                Assert.Equal("Q_FTUE_000", Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.ID);
                Assert.Single(GameHost.Host.Server.Players);
            }
        }

        // DATA6, ST2: a returning player's save comes back from the server; with the first-time
        // tutorial done, the start goes to the front end's home screen.
        [Fact]
        public void AReturningPlayerWithTheTutorialDoneGoesToTheFrontEnd()
        {
            using (var run = new GameRun())
            {
                run.StartAsReturningPlayer();
                run.RunUntil(() => GameRun.Scene == "FrontEnd" && GameRun.TopScreen == BottomMenuController.HomeScreenName, 3000);
                Assert.True(TutorialController.Instance.IsFTUEComplete());
                Assert.Single(GameHost.Host.Server.Players);
            }
        }

        // TUT1: the last completed tutorial block picks where the start resumes: a backstage block in
        // the front end, or the next fight with its quest.
        [Theory]
        [InlineData("Fight1", "FrontEnd", null)]
        [InlineData("Backstage1", "FrontEnd", null)]
        [InlineData("Backstage1_2", "Battle", "Q_FTUE_001")]
        [InlineData("Fight2", "FrontEnd", null)]
        [InlineData("Backstage2", "Battle", "Q_FTUE_003")]
        [InlineData("Fight4", "FrontEnd", null)]
        [InlineData("Backstage3_r6", "FrontEnd", null)]
        public void ThePlayerResumesAfterTheLastCompletedTutorialBlock(string completed, string scene, string quest)
        {
            using (var run = new GameRun())
            {
                run.RunUntil(() => GameRun.Scene == "Battle", 3000);
                WPPlayerData player = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData;
                foreach (TutorialBlock block in TutorialDataManager.Instance.GetDatabase())
                {
                    player.ClearExperience(TutorialBlock.SAVE_KEY_PREFIX + block.ID);
                }
                player.SetExperience(TutorialBlock.SAVE_KEY_PREFIX + completed);
                Singleton<PlayerInfoScript>.Instance.SaveWP();
                run.RunUntil(() => GameRun.SavedOnServer(TutorialBlock.SAVE_KEY_PREFIX + completed));

                run.Restart();
                run.RunUntil(() => GameRun.Scene == scene, 3000);
                QuestData active = Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest;
                Assert.Equal(quest, quest == null ? null : active.ID);
            }
        }

        // ST2, ST7: a refused login shows the connection error; its retry reloads the game, which
        // logs in once the server answers again.
        [Fact]
        public void ARefusedLoginShowsTheConnectionErrorAndItsRetryLogsIn()
        {
            using (var run = new GameRun())
            {
                GameHost.Host.Server.RefuseLogins = true;
                run.RunUntil(() => PopupText() == "Connection Error", 3000);
                Assert.Empty(GameHost.Host.Server.Players);

                GameHost.Host.Server.RefuseLogins = false;
                run.Do("click SimplePopupController/Button1");
                run.RunUntil(() => GameRun.Scene == "Battle", 3000);
                Assert.Single(GameHost.Host.Server.Players);
            }
        }

        // ST6: a player the server has banned sees the ban and goes no further.
        [Fact]
        public void ABannedPlayerSeesTheBanAndGoesNoFurther()
        {
            using (var run = new GameRun())
            {
                run.StartAsReturningPlayer();
                run.RunUntil(() => GameRun.Scene == "Connect");
                GameHost.Host.Server.Ban(GameHost.Host.Server.Players.Single().PlayerId, "cheating");
                run.Restart();
                run.RunUntil(() => PopupText() == Singleton<UserSuspensionManager>.Instance.BanTitle, 3000);
                Engine.RunFrames(300);
                Assert.Equal("Connect", GameRun.Scene);
                Assert.Equal(Singleton<UserSuspensionManager>.Instance.BanTitle, PopupText());
            }
        }

        // ST8: after a match, the game goes back to the front end and on to the place the match
        // came from (here the PvP hub).
        [Fact]
        public void AfterAMatchTheFrontEndOpensWhereTheMatchCameFrom()
        {
            using (var run = new GameRun())
            {
                run.RunUntil(() => GameRun.Scene == "Battle", 3000);
                GotoFrontEnd.To(SceneFlowManager.ReturnLocation.Pvp);
                run.RunUntil(() => GameRun.Scene == "FrontEnd" && GameRun.TopScreen == "frontEnd_pvp_hub", 3000);
                run.RunUntil(() => GameObject.Find("_GotoFrontEnd") == null && !InputLock.IsLocked(false));
            }
        }

        // ST2: with the server out of reach, the login fails as a network error and the connection
        // error shows.
        [Fact]
        public void AServerOutOfReachShowsTheConnectionError()
        {
            using (var run = new GameRun())
            {
                GameHost.Host.Server.Stop();
                run.RunUntil(() => PopupText() == "Connection Error", 3000);
                Assert.Equal("Connect", GameRun.Scene);
            }
        }

        // ST5: the login's user data (GET_USER_DATA) fills the player's currencies from the server.
        [Fact]
        public void TheLoginFillsThePlayersCurrenciesFromTheServer()
        {
            using (var run = new GameRun())
            {
                GameHost.Host.Server.NewPlayerSetup = player => player.Currencies["HardCurrency"] = 77;
                run.RunUntil(() => GameRun.Scene == "Battle", 3000);
                Assert.Equal(77, Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HardCurrency);
            }
        }

        // ST4: a message the server pushes on the player's channel reaches its handler (here the
        // currencies' update).
        [Fact]
        public void AMessagePushedOnThePlayersChannelReachesItsHandler()
        {
            using (var run = new GameRun())
            {
                run.RunUntil(() => GameRun.Scene == "Battle", 3000);
                run.RunUntil(() => Singleton<ICMultiplayer>.Instance.subscribedPlayerChannel);
                string update = "[[" + (int)ICMPMessageType.GET_ALL_CURRENCY + ", 0, \"{\\\"HardCurrency\\\": 55}\"]]";
                GameHost.Host.Server.Push(GameHost.Host.Server.Players.Single().PlayerId, update);
                run.RunUntil(() => Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HardCurrency == 55);
            }
        }
    }
}
