// The settings menu (jobs SET1-SET6): its entries, the credits, the blocked users, Facebook and
// Google Play sign-in, and the music and sound levels, from a returning player's front end.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class SettingsTests
    {
        const string Menu = "UIManager/m_ScreenRoot/frontEnd_more_menu/More/";

        static GameRun StartInSettings()
        {
            GameRun run = FrontEndTests.StartInFrontEnd();
            OpenSettings(run);
            return run;
        }

        static void OpenSettings(GameRun run)
        {
            UIManager ui = Singleton<UIManager>.Instance;
            run.RunUntil(() => !ui.isScreenBusy && ui.QueueCount == 0 && !Singleton<BottomMenuController>.Instance.IsMenuChanging);
            run.Do("click TopMenu/Settings");
            run.RunUntil(() => GameRun.TopScreen == "frontEnd_more_menu" && !ui.isScreenBusy);
        }

        static bool Shown(string path)
        {
            GameObject go = GameObject.Find(path);
            return go != null && go.activeInHierarchy;
        }

        static string PopupTitle()
        {
            SimplePopupController popup = Singleton<SimplePopupController>.Instance;
            return popup.GetPopupPriority() != SimplePopupController.PopupPriority.NONE ? popup.Title.text : null;
        }

        /// <summary>What the game writes to its log while the action runs.</summary>
        static string Log(Action action)
        {
            TextWriter was = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try { action(); }
            finally { Console.SetOut(was); }
            return log.ToString();
        }

        // SET1: the top bar's settings button opens the settings menu with the player's id; help
        // opens the support session with the player's details, privacy and terms open their pages,
        // and back goes home.
        [Fact]
        public void TheSettingsMenuOpensHelpAndItsPagesAndGoesBack()
        {
            using (var run = StartInSettings())
            {
                WPPlayerData player = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData;
                Assert.Equal(player.ID, GameObject.Find(Menu + "UserId").GetComponent<Text>().text);

                string log = Log(() =>
                {
                    run.Do("click " + Menu + "Help");
                    run.Do("click " + Menu + "Privacy");
                    run.Do("click " + Menu + "Terms");
                });
                Assert.Contains("help requested (UserID=" + player.ID + ", UserName=" + player.Name, log);
                Assert.Contains("OpenURL: http://publisher.example/privacy/", log);
                Assert.Contains("OpenURL: http://publisher.example/tos/", log);

                run.Do("click " + Menu + "Back");
                run.RunUntil(() => GameRun.TopScreen == BottomMenuController.HomeScreenName && !Singleton<UIManager>.Instance.isScreenBusy);
            }
        }

        // SET1: the warnings entry shows only while a warning is turned off; it turns them all on
        // again, says so and saves.
        [Fact]
        public void TheWarningsEntryTurnsTheWarningsBackOn()
        {
            using (var run = StartInSettings())
            {
                Assert.False(Shown(Menu + "Warnings"));
                run.Do("click " + Menu + "Back");
                WPPlayerData player = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData;
                player.DisableWarnings[2] = true;
                OpenSettings(run);
                Assert.True(Shown(Menu + "Warnings"));

                run.Do("click " + Menu + "Warnings");
                Assert.DoesNotContain(true, player.DisableWarnings);
                Assert.False(Shown(Menu + "Warnings"));
                run.RunUntil(() => PopupTitle() == "!!SHOW_WARNINGS_TITLE");
                run.RunUntil(() => GameRun.SavedOnServer("\"DisableWarningAdvantage\":false"));
            }
        }

        // SET2: the credits open over the settings menu and their back returns to it.
        [Fact]
        public void TheCreditsOpenAndGoBackToTheSettings()
        {
            using (var run = StartInSettings())
            {
                run.Do("click " + Menu + "Credits");
                run.RunUntil(() => GameRun.TopScreen == "frontEnd_credits" && !Singleton<UIManager>.Instance.isScreenBusy);
                Assert.NotNull(GameObject.Find("UIManager/m_ScreenRoot/frontEnd_credits/Scroller").GetComponent<CreditsScrollerController>());

                run.Do("click UIManager/m_ScreenRoot/frontEnd_credits/Back");
                run.RunUntil(() => GameRun.TopScreen == "frontEnd_more_menu" && !Singleton<UIManager>.Instance.isScreenBusy);
            }
        }

        // SET3: the blocked users list shows each blocked player; unblocking one after the prompt
        // removes them from the list and from the save; a "no" keeps them.
        [Fact]
        public void UnblockingAUserRemovesThemFromTheListAndTheSave()
        {
            using (var run = StartInSettings())
            {
                WPPlayerData player = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData;
                player.BlockUser("p000777", "Rival");
                Singleton<PlayerInfoScript>.Instance.SaveWP();
                run.RunUntil(() => GameRun.SavedOnServer("p000777"));

                const string list = "UIManager/m_ScreenRoot/frontEnd_blocked_user/BlockedUsers/";
                run.Do("click " + Menu + "BlockedUsers");
                run.RunUntil(() => GameRun.TopScreen == "frontEnd_blocked_user" && !Singleton<UIManager>.Instance.isScreenBusy);
                Assert.Equal("Rival", GameObject.Find(list + "ScrollView/BlockedUserEntry(Clone)/Name").GetComponent<Text>().text);

                run.Do("click " + list + "ScrollView/BlockedUserEntry(Clone)");
                run.RunUntil(() => PopupTitle() == "!!USER_BLOCK_UNBLOCK_PROMPT_TITLE");
                run.Do("click SimplePopupController/Button2");
                run.RunUntil(() => PopupTitle() == null);
                Assert.True(player.IsUserBlocked("p000777"));

                run.Do("click " + list + "ScrollView/BlockedUserEntry(Clone)");
                run.RunUntil(() => PopupTitle() == "!!USER_BLOCK_UNBLOCK_PROMPT_TITLE");
                run.Do("click SimplePopupController/Button1");
                run.RunUntil(() => !Shown(list + "ScrollView/BlockedUserEntry(Clone)"));
                Assert.False(player.IsUserBlocked("p000777"));
                run.RunUntil(() => !GameRun.SavedOnServer("p000777"));

                run.Do("click " + list + "Back");
                run.RunUntil(() => GameRun.TopScreen == "frontEnd_more_menu" && !Singleton<UIManager>.Instance.isScreenBusy);
            }
        }

        // SET3: the blocked list is kept in the save across a restart.
        [Fact]
        public void TheBlockedListIsKeptAcrossARestart()
        {
            using (var run = StartInSettings())
            {
                Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.BlockUser("p000777", "Rival");
                Singleton<PlayerInfoScript>.Instance.SaveWP();
                run.RunUntil(() => GameRun.SavedOnServer("p000777"));

                run.Restart();
                run.RunUntil(() => GameRun.Scene == "FrontEnd" && GameRun.TopScreen == BottomMenuController.HomeScreenName, 3000);
                string name;
                Assert.True(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.FindBlockedUserName("p000777", out name));
                Assert.Equal("Rival", name);
            }
        }

        /// <summary>Logs another device in at the server and links the social account to its player.</summary>
        static string LinkOnAnotherDevice(string connectId)
        {
            using (var http = new System.Net.Http.HttpClient())
            {
                Func<string, string, System.Text.Json.JsonElement> post = (route, body) =>
                    System.Text.Json.JsonDocument.Parse(http.PostAsync(GameHost.Host.Server.BaseUrl + route, new System.Net.Http.StringContent(body)).Result.Content.ReadAsStringAsync().Result).RootElement;
                System.Text.Json.JsonElement login = post("account/userLogin", "{\"device_id\": \"other-device\"}").GetProperty("data");
                post("account/authFacebook", "{\"session_token\": \"" + login.GetProperty("session_token").GetString() + "\", \"connect_id\": \"" + connectId + "\"}");
                return login.GetProperty("user_id").GetString();
            }
        }

        static GameServer.PlayerRecord ServerPlayer()
        {
            return GameHost.Host.Server.FindPlayerByDevice(SystemInfo.deviceUniqueIdentifier);
        }

        // SET4: the Facebook login links the account to the player on the server and the menu
        // shows the player as connected; the logout, once confirmed, unlinks it, turns the save's
        // Facebook use off and reloads the game, which shows the player as not connected.
        [Fact]
        public void AFacebookLoginConnectsThePlayerAndALogoutDisconnects()
        {
            using (var run = StartInSettings())
            {
                Assert.True(Shown(Menu + "FacebookLogin"));
                Assert.False(Shown(Menu + "FacebookLogout"));

                run.Do("click " + Menu + "FacebookLogin");
                run.RunUntil(() => Shown(Menu + "FacebookLogout") && !Shown(Menu + "FacebookLogin"));
                run.RunUntil(() => ServerPlayer().SocialId == "fb_local_user");

                run.Do("click " + Menu + "FacebookLogout");
                run.RunUntil(() => PopupTitle() == "!!FB_SETTINGS_LOGOUT");
                run.Do("click SimplePopupController/Button1");
                run.RunUntil(() => GameRun.Scene == "AppReloadScene");
                Assert.Null(ServerPlayer().SocialId);
                Assert.False(Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.UsingFacebook);

                run.RunUntil(() => GameRun.Scene == "FrontEnd" && GameRun.TopScreen == BottomMenuController.HomeScreenName, 3000);
                OpenSettings(run);
                run.RunUntil(() => Shown(Menu + "FacebookLogin") && !Shown(Menu + "FacebookLogout"));
            }
        }

        // SET4: a Facebook account that is another player's asks which save to keep; keeping this
        // one moves the account over on the server.
        [Fact]
        public void AFacebookAccountOfAnotherPlayerMovesOverWhenThisSaveIsKept()
        {
            using (var run = StartInSettings())
            {
                string other = LinkOnAnotherDevice("fb_local_user");

                run.Do("click " + Menu + "FacebookLogin");
                run.RunUntil(() => PopupTitle() == "!!FB_SETTINGS_LINKED");
                run.Do("click SimplePopupController/Button2");
                run.RunUntil(() => ServerPlayer().SocialId == "fb_local_user");
                Assert.Null(GameHost.Host.Server.FindPlayer(other).SocialId);
                Facebook.Unity.FB.LogOut();
            }
        }

        // SET4, ST7: choosing the save linked to the Facebook account reloads the game.
        [Fact]
        public void ChoosingTheLinkedSaveReloadsTheGame()
        {
            using (var run = StartInSettings())
            {
                LinkOnAnotherDevice("fb_local_user");
                run.Do("click " + Menu + "FacebookLogin");
                run.RunUntil(() => PopupTitle() == "!!FB_SETTINGS_LINKED");
                run.Do("click SimplePopupController/Button1");
                run.RunUntil(() => GameRun.Scene == "AppReloadScene");
                run.RunUntil(() => GameRun.Scene == "FrontEnd" && GameRun.TopScreen == BottomMenuController.HomeScreenName, 3000);
                Facebook.Unity.FB.LogOut();
            }
        }

        // SET5: Google Play is never signed in here: its button offers the sign-in, which fails,
        // and the achievements ask for the sign-in and then say the player is not signed in.
        [Fact]
        public void AchievementsWithoutGooglePlaySayThePlayerIsNotSignedIn()
        {
            using (var run = StartInSettings())
            {
                Assert.Equal("!!GOOGLE_PLAY", GameObject.Find(Menu + "GooglePlay/Label").GetComponent<Text>().text);
                run.Do("click " + Menu + "GooglePlay");
                Assert.False(WPGameCenterManager.Instance.IsSignedIn());
                Assert.Equal("!!GOOGLE_PLAY", GameObject.Find(Menu + "GooglePlay/Label").GetComponent<Text>().text);

                run.Do("click " + Menu + "Achievements");
                run.RunUntil(() => PopupTitle() == "!!ACHIEVEMENTS_NOT_LOGGED_IN_TITLE");
                Assert.False(Singleton<ICWaitIndicator>.Instance.Shown);
            }
        }

        // SET6: the music switch turned off keeps the music silent across a restart, and the menu
        // shows it off; the sound switch sets the mixer's effects level in decibels.
        [Fact]
        public void TheMusicSwitchStaysOffAcrossARestart()
        {
            using (var run = StartInSettings())
            {
                run.Do("click " + Menu + "Music/Off");
                run.Do("click " + Menu + "Sound/Off");
                float db;
                Assert.True(Singleton<MoreMenuController>.Instance.masterMixer.GetFloat("sfxVol", out db));
                Assert.Equal(-80f, db);
                run.Do("click " + Menu + "Back");
                run.RunUntil(() => GameRun.TopScreen == BottomMenuController.HomeScreenName);

                run.Restart();
                run.RunUntil(() => GameRun.Scene == "FrontEnd" && GameRun.TopScreen == BottomMenuController.HomeScreenName, 3000);
                Assert.Equal(0f, Singleton<LORNETIAMusicController>.Instance.GetComponent<AudioSource>().volume);
                OpenSettings(run);
                run.RunUntil(() => GameObject.Find(Menu + "Music").GetComponent<Slider>().value == 0f);
                Assert.Equal(0f, GameObject.Find(Menu + "Sound").GetComponent<Slider>().value);
            }
        }
    }
}

namespace Game.Tests
{
    // The platform's parts on the front end's paths (jobs FE1, SVC1-SVC3, SVC5, SVC6, DATA3, DATA5,
    // DATA8).
    public class PlatformTests
    {
        // DBG6, SVC1, SVC2: the front end's frame-rate recorder reports the front end's frame rate
        // to analytics when the game leaves the scene; the analytics service keeps its batch on the
        // device, as there is no collector here.
        [Fact]
        public void LeavingTheFrontEndKeepsItsFrameRateInTheAnalyticsOnTheDevice()
        {
            using (var run = new GameRun())
            {
                PlayerPrefs.SetString("Cymetec.Analytics.DeviceToken", "0a1b2c3d");
                PlayerPrefs.Save();
                run.StartAsReturningPlayer();
                run.RunUntil(() => GameRun.Scene == "FrontEnd" && GameRun.TopScreen == BottomMenuController.HomeScreenName, 3000);
                Engine.RunFrames(30);

                Singleton<SessionManager>.Instance.theSession.ReloadGame();
                Cymetec.AnalyticsService.Instance.Flush();
                string folder = Path.Combine(run.DataPath, "analytics_batches");
                // The batch is written on a worker thread: a file still being written is read again.
                Func<Cymetec.Event> framerate = () =>
                {
                    try
                    {
                        return !Directory.Exists(folder) ? null : Directory.GetFiles(folder)
                            .SelectMany(f => Cymetec.Platform.MessagePack.MsgPackSerializer.Deserialize<Cymetec.EventBatch>(File.ReadAllBytes(f)).Events)
                            .FirstOrDefault(e => e.Name == "framerate");
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                };
                run.RunUntil(() => framerate() != null);
                Assert.Equal("FrontEnd", framerate().Parameters["scene"]);
                run.RunUntil(() => GameRun.Scene == "FrontEnd" && GameRun.TopScreen == BottomMenuController.HomeScreenName, 3000);
            }
        }

        // SVC6: a game text localizes its key when it starts, in capitals with the all-caps
        // marker; one marked not to localize keeps its text.
        [Fact]
        public void AGameTextLocalizesItsKeyUnlessMarkedNotTo()
        {
            using (var run = FrontEndTests.StartInFrontEnd())
            {
                Func<Type, LORNETIAText> text = marker =>
                {
                    var go = new GameObject("Label", typeof(RectTransform));
                    if (marker != null) go.AddComponent(marker);
                    LORNETIAText label = go.AddComponent<LORNETIAText>();
                    label.text = "!!MORE_MENU_TITLE";
                    return label;
                };
                LORNETIAText plain = text(null), caps = text(typeof(LORNETIATextAllCaps)), kept = text(typeof(LORNETIATextNotLocalize));
                Engine.Frame();
                Assert.Equal("Settings", plain.text);
                Assert.Equal("SETTINGS", caps.text);
                Assert.Equal("!!MORE_MENU_TITLE", kept.text);
            }
        }

        // FE1: the front end's stage preloads the screens under its dark panel and takes the panel
        // down; the superstar hub has it show the current wrestler's model in the first slot, with
        // the face-side camera on.
        [Fact]
        public void TheStagePreloadsItsScreensAndShowsTheCurrentWrestler()
        {
            using (var run = FrontEndTests.StartInFrontEnd())
            {
                FrontEndWrestlerController stage = FrontEndWrestlerController.Instance;
                run.RunUntil(() => stage.isPreloadScreensDone);
                run.RunUntil(() => !Singleton<ICWaitIndicator>.Instance.DarkPanel.gameObject.activeSelf);

                WrestlerItem current = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler();
                Singleton<UIManager>.Instance.QueuePush("frontEnd_roster_ss");
                run.RunUntil(() => stage.GetLoadedWrestlerItem(0) == current && stage.ModelLoadingDone);
                Assert.EndsWith(stage.GetLoadedModel(0).name.Replace("(Clone)", ""), current.EntrancePrefab);
                Assert.True(stage.GetLoadedModel(0).activeInHierarchy);
                Assert.True(stage.WrestlerCams[(int)WrestlerCamMode.FaceSide].enabled);
                Assert.False(stage.WrestlerCams[(int)WrestlerCamMode.Default].enabled);
            }
        }
    }
}
