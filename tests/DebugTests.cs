using System;
// The debug tools and cheats (jobs DBG1-DBG4, DBG6, DBG7), each where a scene or prefab of the views
// table holds it, set by its serialized fields.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    using static GameRun;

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

        // DBG1: holding D (or four fingers) opens the platform's debug menu with the SDK's version
        // and the device token; its close button takes it down, and it opens again the next time.
        [Fact]
        public void TheKeyOpensThePlatformsDebugMenuAndItsCloseButtonClosesIt()
        {
            using (var run = new GameRun())
            {
                run.RunUntil(() => GameRun.Scene == "Connect");
                Assert.Null(GameObject.Find("CymetecPlatform/Panel"));
                run.Do("key D");
                run.RunUntil(() => GameObject.Find("CymetecPlatform/Panel") != null, 400);
                run.Do("key D up");
                Assert.Equal("Version: 2.11.1", Text("CymetecPlatform/Panel/VersionText"));
                Assert.Equal("Device token: " + Cymetec.CymetecPlatform.Instance.DeviceToken, Text("CymetecPlatform/Panel/DeviceTokenText"));
                Assert.Equal("Schedule Local notif", Text("CymetecPlatform/Panel/LocalNotif/Text"));
                run.Do("click CymetecPlatform/Panel/LocalNotif");

                run.Do("click CymetecPlatform/Panel/CloseBtn");
                Engine.Frame();
                Assert.Null(GameObject.Find("CymetecPlatform/Panel"));
                Engine.RunFrames(400);
                Assert.Null(GameObject.Find("CymetecPlatform/Panel"));

                run.Do("key D");
                run.RunUntil(() => GameObject.Find("CymetecPlatform/Panel") != null, 400);
                run.Do("key D up");
                Assert.Equal("Version: 2.11.1", Text("CymetecPlatform/Panel/VersionText"));
            }
        }

        // DBG4: the front end's debug menu is hidden when it wakes. Opened (as a debug command
        // would), its dropdown makes a button of each option: the chosen one is told to the
        // listeners and can't be chosen again while another can; its text input passes on what
        // is typed and opens only once.
        [Fact]
        public void TheDebugMenusDropdownAndTextInputPassOnTheChoiceAndTheText()
        {
            using (var run = FrontEndTests.StartInFrontEnd())
            {
                Assert.Null(GameObject.Find("DebugMenu"));
                DebugMenuController menu = Resources.FindObjectsOfTypeAll<DebugMenuController>().Single();
                menu.gameObject.SetActive(true);
                DebugMenuDropdown dropdown = menu.GetComponentInChildren<DebugMenuDropdown>(true);
                DebugTextInput input = menu.GetComponentInChildren<DebugTextInput>(true);
                Assert.False(dropdown.gameObject.activeSelf);
                dropdown.Open();
                Assert.False(dropdown.gameObject.activeSelf);

                var chosen = new List<int>();
                dropdown.onSelect.AddListener(chosen.Add);
                dropdown.Init("Opponents", new[] { "Easy", "Hard", "Boss" }, 0);
                dropdown.Open();
                Assert.Equal("Opponents", Text("DebugMenu/Dropdown/header"));
                Assert.Equal("Hard", Text("DebugMenu/Dropdown/Holder/Hard/Text"));
                run.Do("click DebugMenu/Dropdown/Holder/Boss");
                Assert.Equal(new[] { 2 }, chosen);
                Assert.Equal("Boss", dropdown.selectionText);
                Assert.False(GameObject.Find("DebugMenu/Dropdown/Holder/Boss").GetComponent<UnityEngine.UI.Button>().interactable);
                Assert.True(GameObject.Find("DebugMenu/Dropdown/Holder/Easy").GetComponent<UnityEngine.UI.Button>().interactable);
                run.Do("click DebugMenu/Dropdown/buttonClose");
                Assert.False(dropdown.gameObject.activeSelf);

                var typed = new List<string>();
                input.onTextInputEvent.AddListener(typed.Add);
                Assert.True(input.Open("Player id", "p0"));
                Assert.False(input.Open("Other", "x"));
                Assert.Equal("Player id", Text("DebugMenu/TextInput/header"));
                run.Do("type DebugMenu/TextInput/textInput p000042");
                Assert.Equal(new[] { "p000042" }, typed);
                Assert.Equal("p000042", input.inputText);
            }
        }

        // DBG6: the debug menu's performance panel counts the frames a second; after its five
        // seconds it takes the scene's cameras, and its switch turns them off and back to how they
        // were.
        [Fact]
        public void ThePerformancePanelCountsFramesAndSwitchesTheCamerasOffAndBack()
        {
            using (var run = FrontEndTests.StartInFrontEnd())
            {
                FrontEndWrestlerController.Instance.SwitchWrestlerCam(WrestlerCamMode.Default);
                Resources.FindObjectsOfTypeAll<DebugMenuController>().Single().gameObject.SetActive(true);
                Engine.RunFrames(61);
                Assert.Equal("60fps", Text("DebugMenu/PerfProfiler/fps"));
                Engine.RunFrames(5 * 60);
                Camera[] cams = FrontEndWrestlerController.Instance.WrestlerCams;
                bool[] was = cams.Select(c => c.enabled).ToArray();
                Assert.Equal(new[] { true, false, false }, was);

                run.Do("click DebugMenu/PerfProfiler/buttons/Cameras");
                Assert.All(cams, c => Assert.False(c.enabled));
                run.Do("click DebugMenu/PerfProfiler/buttons/Cameras");
                Assert.Equal(was, cams.Select(c => c.enabled).ToArray());
            }
        }

        // DBG2: the remote debug console's reply, pushed on the player's channel, is kept as the
        // console's response; a refused one leaves it as it was.
        [Fact]
        public void TheRemoteConsolesReplyIsKeptAndARefusedOneIsNot()
        {
            using (var run = FrontEndTests.StartInFrontEnd())
            {
                DebugRemoteConsoleController.SetDebugConsoleResponse();
                Assert.Equal(string.Empty, DebugRemoteConsoleController.Response);
                run.RunUntil(() => Singleton<ICMultiplayer>.Instance.subscribedPlayerChannel);
                string player = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ID;
                GameHost.Host.Server.Push(player, "[[" + (int)ICMPMessageType.DEBUGCONSOLE + ", 0, \"3 quests unlocked\"]]");
                run.RunUntil(() => DebugRemoteConsoleController.Response == "3 quests unlocked");

                GameHost.Host.Server.Push(player, "[[" + (int)ICMPMessageType.DEBUGCONSOLE + ", -1, \"denied\"]]");
                GameHost.Host.Server.Push(player, "[[" + (int)ICMPMessageType.GET_ALL_CURRENCY + ", 0, \"{\\\"HardCurrency\\\": 55}\"]]");
                run.RunUntil(() => Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HardCurrency == 55);
                Assert.Equal("3 quests unlocked", DebugRemoteConsoleController.Response);
            }
        }

        // DBG7: with the R15 beta switch on in the views table, a new player skips the tutorial: the
        // start goes to the front end with the tutorial's blocks done and the beta's purse.
        [Fact]
        public void TheR15BetaSwitchSkipsTheTutorialForANewPlayer()
        {
            string assets = AssetsWith("\"DevR15_BETA_Active\": false", "\"DevR15_BETA_Active\": true");
            using (var run = new GameRun(assets))
            {
                // The day's reward is taken, so the currencies are the beta's purse alone.
                GameHost.Host.Server.NewPlayerSetup = GameRun.TakeTodaysReward;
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
