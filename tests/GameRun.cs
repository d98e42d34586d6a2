// Starts the game as the host program does, in a data folder of its own, for one test.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public sealed class GameRun : IDisposable
    {
        public readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        readonly string assetsPath;

        public GameRun(string assetsPath = null)
        {
            this.assetsPath = assetsPath;
            Restart();
        }

        /// <summary>Starts the program again on the same device and data (the server keeps its players).</summary>
        public void Restart()
        {
            // A new start is a new process: no input lock is left from an earlier game.
            InputLock.ForceUnlock();
            GameHost.Host.Start(DataPath, assetsPath);
        }

        /// <summary>The active scene's name.</summary>
        public static string Scene { get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name; } }

        /// <summary>The short name of the UI stack's top screen, or null.</summary>
        public static string TopScreen
        {
            get
            {
                UIScreen top = Singleton<UIManager>.HasInstance ? Singleton<UIManager>.Instance.TopScreen() : null;
                return top != null ? top.m_PrefabShortName : null;
            }
        }

        /// <summary>The text the object at the path shows.</summary>
        public static string Text(string path) { return GameObject.Find(path).GetComponent<UnityEngine.UI.Text>().text; }

        /// <summary>Whether an active object stands at the path.</summary>
        public static bool Shown(string path) { return GameObject.Find(path) != null; }

        /// <summary>The ID of the tutorial step being played, or null.</summary>
        public static string Step { get { TutorialState s = TutorialController.GetActiveState(); return s == null ? null : s.ID; } }

        /// <summary>Whether this device's save on the server holds the text.</summary>
        public static bool SavedOnServer(string text)
        {
            GameServer.PlayerRecord player = GameHost.Host.Server.FindPlayerByDevice(SystemInfo.deviceUniqueIdentifier);
            return player != null && player.Save != null && player.Save.Contains(text);
        }

        /// <summary>
        /// Plays a new player's start up to the first tutorial fight, marks the first-time tutorial done
        /// in the save as the game does, and starts again: a returning player.
        /// </summary>
        public void StartAsReturningPlayer()
        {
            RunUntil(() => Scene == "Battle", 3000);
            WPPlayerData player = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData;
            player.SetExperience(TutorialBlock.SAVE_KEY_PREFIX + TutorialController.FTUE_LAST_BLOCK);
            player.SetExperience("TutorialEndMessage");
            Singleton<PlayerInfoScript>.Instance.SaveWP();
            RunUntil(() => SavedOnServer("TutorialEndMessage"));
            Restart();
        }

        /// <summary>
        /// Runs until the front end's home screen is up and idle, with the game notices' requests on
        /// entering it done (the day's reward among them: its screen, when it shows, is closed).
        /// </summary>
        public void WaitForHome()
        {
            RunUntil(() => Scene == "FrontEnd" && TopScreen == BottomMenuController.HomeScreenName, 3000);
            Func<bool> idle = () => Singleton<GameNoticeManager>.Instance.IsGameNoticeReceiveDone() && !Singleton<UIManager>.Instance.isScreenBusy
                && Singleton<UIManager>.Instance.QueueCount == 0 && !Singleton<ICMultiplayer>.Instance.IsBlocked() && !Singleton<BottomMenuController>.Instance.IsMenuChanging
                && !Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.Notices.Exists(n => n is DailyRewardNoticeNode);
            RunUntil(() => idle() || TopScreen == DailyRewardNoticeNode.ScreenName, 1200);
            if (TopScreen == DailyRewardNoticeNode.ScreenName)
            {
                CloseDailyReward();
                RunUntil(idle);
            }
        }

        /// <summary>
        /// Closes the daily reward screen its notice showed, once the server holds the save with the
        /// notice, and runs until it holds the save without it (which sets the currencies it holds).
        /// </summary>
        public void CloseDailyReward()
        {
            RunUntil(() => SavedOnServer("\"DailyReward_"));
            Do("click UIManager/m_ScreenRoot/" + DailyRewardNoticeNode.ScreenName + "/Close");
            RunUntil(() => !SavedOnServer("\"DailyReward_"));
        }

        /// <summary>Marks the day's reward taken at the server, so a test's currencies stay as it sets them.</summary>
        public static void TakeTodaysReward(GameServer.PlayerRecord player)
        {
            player.Mail["daily"] = new System.Text.Json.Nodes.JsonObject { ["last"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), ["day"] = 1 };
        }

        public string Do(string command) { return GameHost.Host.Execute(command); }

        /// <summary>Runs frames until the condition holds, failing after the limit.</summary>
        public void RunUntil(Func<bool> condition, int limit = 600)
        {
            for (int i = 0; i < limit && !condition(); i++) Engine.Frame();
            Assert.True(condition(), "condition not reached in " + limit + " frames");
        }

        public void Dispose()
        {
            GameHost.Host.Stop();
            Engine.Reset();
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }
    }
}
