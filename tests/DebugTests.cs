// The debug tools and cheats (jobs DBG1-DBG4, DBG6, DBG7), each where a scene or prefab of the views
// table holds it, set by its serialized fields.
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DebugTests
    {
        /// <summary>A copy of the shipped assets whose views table has the text replaced.</summary>
        static string AssetsWith(string from, string to)
        {
            string source = Path.Combine(System.AppContext.BaseDirectory, "Assets");
            string copy = Path.Combine(Path.GetTempPath(), "game-tests-assets-" + System.Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(copy, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            string views = Path.Combine(copy, "views.json");
            string text = File.ReadAllText(views);
            Assert.Contains(from, text);
            File.WriteAllText(views, text.Replace(from, to));
            return copy;
        }

        // DBG7: with the R15 beta switch on in the views table, a new player skips the tutorial: the
        // start goes to the front end with the tutorial's blocks done and the beta's purse.
        [Fact]
        public void TheR15BetaSwitchSkipsTheTutorialForANewPlayer()
        {
            string assets = AssetsWith("\"DevR15_BETA_Active\": false", "\"DevR15_BETA_Active\": true");
            using (var run = new GameRun(assets))
            {
                // The skip resets the player's server data and opens the front end on its reply.
                run.RunUntil(() => GameHost.Host.Server.Requests.Exists(r => r.EndsWith("reset_user_from_tutorial")) && !ICMultiplayer.Instance.IsBlocked(), 3000);
                run.RunUntil(() => GameRun.Scene == "FrontEnd" && GameRun.TopScreen == BottomMenuController.HomeScreenName, 3000);
                WPPlayerData player = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData;
                Assert.True(player.IsExperienced("TutorialEndMessage"));
                Assert.True(TutorialController.Instance.IsBlockComplete("Backstage4"));
                Assert.False(TutorialController.Instance.IsBlockComplete("Trainer_Set"));
                Assert.Equal(200, Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SoftCurrency);
                Assert.Equal("SS_JohnCena_Tshirt_1Star_Bronze", Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler().Form.ID);
            }
            Directory.Delete(assets, true);
        }
    }
}
