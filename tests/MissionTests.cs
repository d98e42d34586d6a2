// Missions, daily rewards, achievements, rank and the front end's notices (jobs MIS1-MIS4, FE6),
// through the front end a returning player reaches.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MissionTests
    {
        const string MissionTile = "UIManager/m_ScreenRoot/frontEnd_missions/MissionList/frontEnd_mission_tile(Clone)";

        static List<MissionTileController> Tiles()
        {
            return Singleton<UIManager>.Instance.GetScreen<MissionMainController>().GetComponentsInChildren<MissionTileController>().ToList();
        }

        /// <summary>The missions screen, its tiles in place.</summary>
        static void OpenMissions(GameRun run, int tiles = 4)
        {
            run.Do("click BottomMenu/Missions");
            run.RunUntil(() => GameRun.TopScreen == "frontEnd_missions" && Tiles().Count == tiles && !Singleton<ICMultiplayer>.Instance.IsBlocked());
        }

        /// <summary>The path of the tile of a mission.</summary>
        static string TileOf(string missionId)
        {
            return MissionTile + "#" + (Tiles().FindIndex(t => t.mission.ID == missionId) + 1);
        }

        /// <summary>The active child of a mission's tile, or null.</summary>
        static GameObject TilePart(string missionId, string part)
        {
            MissionTileController tile = Tiles().FirstOrDefault(t => t.mission.ID == missionId);
            Transform found = tile == null ? null : tile.transform.Find(part);
            return found != null && found.gameObject.activeInHierarchy ? found.gameObject : null;
        }

        static string MissionIds()
        {
            return string.Join(" ", Tiles().Select(t => t.mission.ID));
        }

        /// <summary>Runs until the mission request sent is answered; whether it was done.</summary>
        static bool Answer(GameRun run, System.Action<MessageCallback> send)
        {
            bool? result = null;
            send((ok, d) => result = ok);
            run.RunUntil(() => result.HasValue && !Singleton<ICMultiplayer>.Instance.IsBlocked());
            return result.Value;
        }

        // MIS1: the missions screen shows the table's missions with the player's progress; a
        // finished mission's claim gives its reward, leaves the list and counts toward the bag.
        [Fact]
        public void AFinishedMissionIsClaimedFromTheMissionsScreen()
        {
            using (var run = MailTests.StartInFrontEnd(id => GameHost.Host.Server.SetMissionProgress(id, "MSN_Base_WinPVE", 1)))
            {
                OpenMissions(run);
                Assert.Equal("1/1", GameObject.Find(MissionTile + "/progress").GetComponent<UnityEngine.UI.Text>().text);

                int gold = MailTests.Gold;
                run.Do("click " + MissionTile + "/Claim");
                run.RunUntil(() => MailTests.Gold == gold + 250 && Tiles().Count == 3);
                Assert.DoesNotContain("MSN_Base_WinPVE", Tiles().Select(t => t.mission.ID));
                Assert.Equal(1, Singleton<MissionManager>.Instance.currentMissionInfo.Progress);
            }
        }

        // MIS1: a daily mission's trash takes it off the list; its place goes to the table's next
        // daily mission, which waits, with its rush price, before it counts; so also after a restart.
        [Fact]
        public void ATrashedMissionIsReplacedAlsoAfterARestart()
        {
            using (var run = MailTests.StartInFrontEnd())
            {
                OpenMissions(run);
                const string replaced = "MSN_Base_WinPVE MSN_Base_LevelBrawler MSN_Daily_WinPVP MSN_Daily_RedMoves";
                run.Do("click " + TileOf("MSN_Daily_Loot") + "/Trash");
                run.RunUntil(() => MissionIds() == replaced && !Tiles().Any(t => t.isWaitingForServerCallback));
                Assert.Equal("50", TilePart("MSN_Daily_WinPVP", "rushRefreshCost").GetComponent<UnityEngine.UI.Text>().text);

                run.Restart();
                run.WaitForHome();
                OpenMissions(run);
                Assert.Equal(replaced, MissionIds());
                Assert.True(Tiles()[2].mission.DumpTimer > TFUtils.ServerTimeUtc.UnixTimestamp());
                Assert.NotNull(TilePart("MSN_Daily_WinPVP", "Rush"));
            }
        }

        // MIS1: a rush starts a trashed mission's replacement at once for its price in cash; without
        // the cash the server refuses it and it keeps waiting.
        [Fact]
        public void ARushPaysCashToStartATrashedMissionsReplacement()
        {
            using (var run = MailTests.StartInFrontEnd())
            {
                OpenMissions(run);
                Assert.True(Answer(run, done => Singleton<MissionManager>.Instance.DumpMission("MSN_Daily_RedMoves", done)));
                Assert.False(Answer(run, done => Singleton<MissionManager>.Instance.RushMission("MSN_Daily_WinPVP", done)));
                run.RunUntil(() => Tiles().Any(t => t.mission.ID == "MSN_Daily_WinPVP" && t.mission.DumpTimer > 0));

                GameServer.PlayerRecord player = BattleTests.HoldingCash(60);
                run.RunUntil(() => Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HardCurrency == 60);
                run.Do("click " + TileOf("MSN_Daily_WinPVP") + "/Rush");
                run.RunUntil(() => TilePart("MSN_Daily_WinPVP", "Trash") != null);
                Assert.Equal(10, player.Currencies["HardCurrency"]);
                Assert.Equal(10, Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HardCurrency);
                Assert.Equal("Win a match against another player.", TilePart("MSN_Daily_WinPVP", "description").GetComponent<UnityEngine.UI.Text>().text);
            }
        }

        // MIS1: the completion bag, once three missions are claimed, is claimed from the missions
        // screen: its items are shown one by one and kept, and the count starts again; a claim
        // before, or a second one, is refused.
        [Fact]
        public void TheCompletionBagIsClaimedOnceThreeMissionsAre()
        {
            string[] done = { "MSN_Base_WinPVE", "MSN_Daily_Loot", "MSN_Daily_RedMoves" };
            using (var run = MailTests.StartInFrontEnd(id => { foreach (string m in done) GameHost.Host.Server.SetMissionProgress(id, m, 10); }))
            {
                MissionManager missions = Singleton<MissionManager>.Instance;
                foreach (string m in done)
                {
                    if (m == done[2])
                        Assert.False(Answer(run, missions.ClaimMissionGrabBag));
                    Assert.True(Answer(run, d => missions.ClaimMission(m, d)));
                }
                OpenMissions(run, 1);
                Assert.Equal(3, missions.currentMissionInfo.Progress);

                GameHost.Host.Server.GachaRandom = new System.Random(1);
                var opened = new List<GrabBagOpenData>();
                Singleton<ICMultiplayer>.Instance.onProcessMissionRewardGrabBagOpen += (items, transaction) => opened.AddRange(items);
                run.Do("click UIManager/m_ScreenRoot/frontEnd_missions/RewardBag");
                run.RunUntil(() => GameRun.TopScreen == "frontEnd_grabBag");
                run.Do("click UIManager/m_ScreenRoot/frontEnd_grabBag/MissionRewardClaim");
                run.RunUntil(() => opened.Count == 2);
                for (int tap = 0; tap < 3; tap++)
                {
                    Engine.RunFrames(10);
                    run.Do("click UIManager/m_ScreenRoot/frontEnd_grabBag/Prize");
                }
                run.RunUntil(() => GameRun.TopScreen == "frontEnd_missions" && missions.currentMissionInfo.Progress == 0);
                GameServer.PlayerRecord player = GameHost.Host.Server.FindPlayer(MailTests.PlayerId);
                Assert.Equal(new[] { "SoftCurrency", "SoftCurrency" }, opened.Select(o => o.itemID));
                Assert.Equal(opened[1].balance, player.Currencies["SoftCurrency"]);
                Assert.Equal(opened[1].balance, MailTests.Gold);

                Assert.False(Answer(run, missions.ClaimMissionGrabBag));
            }
        }

        // MIS1: a mission short of its target can't be claimed: the server refuses it and it stays.
        [Fact]
        public void AMissionNotFinishedCannotBeClaimed()
        {
            using (var run = MailTests.StartInFrontEnd(id => GameHost.Host.Server.SetMissionProgress(id, "MSN_Base_LevelBrawler", 1)))
            {
                int gold = MailTests.Gold;
                bool? result = null;
                Singleton<MissionManager>.Instance.ClaimMission("MSN_Base_LevelBrawler", (ok, d) => result = ok);
                run.RunUntil(() => result.HasValue);
                Assert.False(result.Value);
                Singleton<MissionManager>.Instance.GetMissionsNow();
                run.RunUntil(() => !Singleton<ICMultiplayer>.Instance.IsBlocked());
                MissionInfo mission = Singleton<MissionManager>.Instance.currentMissionInfo.Missions.Single(m => m.ID == "MSN_Base_LevelBrawler");
                Assert.False(mission.CanClaim);
                Assert.Equal(gold, MailTests.Gold);
            }
        }

        const string DailyReward = "UIManager/m_ScreenRoot/" + DailyRewardNoticeNode.ScreenName;

        /// <summary>The daily reward screen's days: each day's number, its rewards' amounts and its marks.</summary>
        static List<string> Days()
        {
            Transform days = GameObject.Find(DailyReward + "/Days").transform;
            return Enumerable.Range(0, days.childCount).Select(i => days.GetChild(i)).Select(day => string.Join(" ",
                new[] { day.Find("Day").GetComponent<UnityEngine.UI.Text>().text }
                .Concat(day.GetComponentsInChildren<CurrencyTileScript>().Select(t => t.AmountText.text))
                .Concat(new[] { "Featured", "Reached" }.Where(mark => day.Find(mark).gameObject.activeSelf)))).ToList();
        }

        static void WaitForDailyReward(GameRun run)
        {
            run.RunUntil(() => GameRun.TopScreen == DailyRewardNoticeNode.ScreenName && !Singleton<UIManager>.Instance.isScreenBusy, 3000);
        }

        // MIS2, FE6: on entering the front end the day's reward is given once (the table's first
        // day) and its notice shows the daily reward screen: the table's days, the first reached
        // (the login counts for the achievements). Closed, it leaves the home screen and the notice
        // leaves the save: a second start the same day gives no reward and shows it no more. The
        // settings menu's Daily Reward opens it too; the next day's start reaches the second day.
        [Fact]
        public void TheDailyRewardScreenShowsTheDayReachedOnceADay()
        {
            using (var run = new GameRun())
            {
                run.StartAsReturningPlayer();
                WaitForDailyReward(run);
                Assert.Equal(new[] { "Day 1 x500 Reached", "Day 2 x1000", "Day 3 x10 x500 Featured" }, Days());
                Assert.Equal(500, GameHost.Host.Server.FindPlayer(MailTests.PlayerId).Currencies["SoftCurrency"]);
                run.CloseDailyReward();
                Assert.Equal(BottomMenuController.HomeScreenName, GameRun.TopScreen);
                Assert.Equal(1, PlayerPrefs.GetInt("GameAchievement_ACH_Login7"));

                run.Restart();
                run.RunUntil(() => GameRun.TopScreen == BottomMenuController.HomeScreenName && Singleton<GameNoticeManager>.Instance.IsGameNoticeReceiveDone(), 3000);
                Engine.RunFrames(120);
                Assert.Equal(BottomMenuController.HomeScreenName, GameRun.TopScreen);
                Assert.Equal(500, GameHost.Host.Server.FindPlayer(MailTests.PlayerId).Currencies["SoftCurrency"]);
                run.Do("click BottomMenu/More");
                run.RunUntil(() => GameRun.TopScreen == "frontEnd_more_menu" && !Singleton<UIManager>.Instance.isScreenBusy);
                run.Do("click UIManager/m_ScreenRoot/frontEnd_more_menu/More/DailyReward");
                WaitForDailyReward(run);
                Assert.Equal("Day 1 x500 Reached", Days()[0]);

                // A day later at the server, the next start gives and shows the second day.
                GameHost.Host.Stop();
                string file = System.IO.Path.Combine(run.DataPath, "server-players.json");
                JsonObject data = (JsonObject)JsonNode.Parse(System.IO.File.ReadAllText(file));
                data["players"][0]["mail"]["daily"]["last"] = (long)data["players"][0]["mail"]["daily"]["last"] - 24 * 3600;
                System.IO.File.WriteAllText(file, data.ToJsonString());
                run.Restart();
                WaitForDailyReward(run);
                Assert.Equal(new[] { "Day 1 x500", "Day 2 x1000 Reached", "Day 3 x10 x500 Featured" }, Days());
                Assert.Equal(1500, GameHost.Host.Server.FindPlayer(MailTests.PlayerId).Currencies["SoftCurrency"]);
            }
        }

        // MIS3: the achievement table loads; the settings menu's achievements button, not signed in
        // to the platform, tells the player so.
        [Fact]
        public void AchievementsNeedTheSignIn()
        {
            using (var run = MailTests.StartInFrontEnd())
            {
                Assert.Contains(GameAchievementDataDataManager.Instance.GetDatabase(), a => a.ID == "ACH_Login7");
                run.Do("click BottomMenu/More");
                run.RunUntil(() => GameRun.TopScreen == "frontEnd_more_menu");
                Singleton<MoreMenuController>.Instance.OnAchievementButtonClicked();
                run.RunUntil(() => Singleton<SimplePopupController>.Instance.IsActive);
                string account = LORNETIALocalization.Get("!!GOOGLE_PLAY");
                Assert.Equal(string.Format(LORNETIALocalization.Get("!!ACHIEVEMENTS_NOT_LOGGED_IN_BODY"), account), Singleton<SimplePopupController>.Instance.Body.text);
            }
        }

        // MIS4, FE6: rank XP from a reward raises the rank by the XP table, one rank-up notice a rank
        // in order; the notice shows its popup once and leaves.
        [Fact]
        public void RankXPRaisesTheRankAndItsNoticeShowsOnce()
        {
            string gift = null;
            using (var run = MailTests.StartInFrontEnd(id => gift = GameHost.Host.Server.SendMail(id, "Inbox", "XP", "Rank XP", "PlayerRankXP:160")))
            {
                WPPlayerData player = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData;
                Assert.Equal(1, player.GetPlayerRank());
                MailData mail = Singleton<MailManager>.Instance.GetMailBox("Inbox").List.Single(m => m.ID == gift);
                Singleton<MailManager>.Instance.ClaimMailRewards(mail, null);
                run.RunUntil(() => player.RankXP == 160);

                Assert.Equal(3, player.GetPlayerRank());
                Assert.Equal(new[] { "RankUp_2", "RankUp_3" }, player.Notices.OfType<RankupRewardNoticeNode>().Select(n => n.ID));

                GameNoticeNode shown = GameNoticeManager.ShowNoticeIfSameType(typeof(RankupRewardNoticeNode));
                Assert.Equal("RankUp_2", shown.ID);
                Assert.True(shown.IsActive());
                Assert.Equal(LORNETIALocalization.Get("!!PLAYER_RANK_UP_DESC").Replace("<level>", "2"), Singleton<SimplePopupController>.Instance.Body.text);
                run.Do("click SimplePopupController/Button1");
                run.RunUntil(() => !shown.IsActive());
                Assert.Equal(new[] { "RankUp_3" }, player.Notices.OfType<RankupRewardNoticeNode>().Select(n => n.ID));
            }
        }

        // FE6: new notifications on entering the front end drop the notices kept in the save but
        // the daily reward and rank-up ones, which keep their order.
        [Fact]
        public void NewNotificationsDropTheOtherKeptNotices()
        {
            using (var run = MailTests.StartInFrontEnd())
            {
                // Off the home screen, which would show the daily reward notice at once.
                run.Do("click BottomMenu/Missions");
                run.RunUntil(() => GameRun.TopScreen == "frontEnd_missions");
                RankupRewardNoticeNode.CreateRankupRewardNotice(2);
                GameNoticeManager.SaveNoticeNode(GameNoticeManager.CreateNoticeNode<GameNoticeNode>("Other", new Dictionary<string, object>()));
                DailyRewardNoticeNode.CreateDailyRewardNotice(5);
                GameHost.Host.Server.Notify(MailTests.PlayerId, "MilestoneReward");

                Singleton<GameNoticeManager>.Instance.RefreshQue();
                run.RunUntil(() => Singleton<ICMultiplayer>.Instance.notifications.Count == 1 && Singleton<GameNoticeManager>.Instance.IsGameNoticeReceiveDone());
                Assert.Equal(new[] { "RankUp_2", "DailyReward_5" }, Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.Notices.Select(n => n.ID));
            }
        }
    }
}
