// The roster (jobs ROS1-ROS9, MOV1-MOV5, POS1-POS7): the roster grid and its sort, a superstar's
// hub and its tabs, levelling up and evolving, badges, moves and posters, through the front end a
// returning player reaches and the server's stand-in.
using System;
using System.Linq;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class RosterTests
    {
        const string Grid = "UIManager/m_ScreenRoot/frontEnd_roster_default/FullView";
        const string Hub = "UIManager/m_ScreenRoot/frontEnd_roster_ss";

        /// <summary>A returning player (given what setup puts on its server record) on the roster screen.</summary>
        static GameRun StartInRoster(Action<PlayerRecord> setup = null)
        {
            var run = new GameRun();
            GameHost.Host.Server.NewPlayerSetup = setup;
            run.StartAsReturningPlayer();
            run.RunUntil(() => GameRun.Scene == "FrontEnd" && GameRun.TopScreen == BottomMenuController.HomeScreenName, 3000);
            WaitIdle(run);
            run.Do("click BottomMenu/Roster");
            run.RunUntil(() => GameRun.TopScreen == "frontEnd_roster_default");
            WaitIdle(run);
            return run;
        }

        static void WaitIdle(GameRun run)
        {
            run.RunUntil(() => !Singleton<UIManager>.Instance.isScreenBusy && Singleton<UIManager>.Instance.QueueCount == 0 && !InputLock.IsLocked(false), 1200);
        }

        static WPResourceData Resources { get { return Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData; } }

        static PlayerRecord ServerPlayer { get { return GameHost.Host.Server.Players.Single(); } }

        static string[] GridWrestlers()
        {
            return GameObject.Find(Grid + "/Roster/Container").GetComponentsInChildren<WrestlerTileScript>()
                .Where(t => t.Wrestler != null).Select(t => t.Wrestler.Form.ID).ToArray();
        }

        /// <summary>Opens the hub of the grid's first wrestler.</summary>
        static RosterSuperstarHubController OpenFirstSuperstar(GameRun run)
        {
            run.Do("click \"" + Grid + "/Roster/Container/WrestlerTile(Clone)#2\"");
            run.RunUntil(() => GameRun.TopScreen == "frontEnd_roster_ss");
            WaitIdle(run);
            return Singleton<UIManager>.Instance.TryGetScreen<RosterSuperstarHubController>();
        }

        // ROS2, ROS3: the Roster button shows the player's wrestlers from the save and the tables,
        // after the "add slots" tile; a wrestler's tile opens its hub on the details tab.
        [Fact]
        public void TheRosterShowsThePlayersWrestlersAndATileOpensItsSuperstar()
        {
            using (var run = StartInRoster())
            {
                Assert.Equal(Resources.Wrestlers.Select(w => w.Form.ID).OrderBy(id => id), GridWrestlers().OrderBy(id => id));
                Assert.Equal(WrestlerDisplayStatus.AddInventory, GameObject.Find(Grid + "/Roster/Container/WrestlerTile(Clone)").GetComponent<WrestlerTileScript>().mWrestlerStatus);

                string first = GridWrestlers()[0];
                RosterSuperstarHubController hub = OpenFirstSuperstar(run);
                Assert.Equal(first, hub.CURRENT_WRESTLER.Form.ID);
                Assert.Equal(LORNETIALocalization.Get("!!LV") + "1 / 20", GameObject.Find(Hub + "/LevelText").GetComponent<Text>().text);
                Assert.True(GameObject.Find(Hub + "/Details").activeInHierarchy);
            }
        }

        // ROS2: a sort option orders the roster by it; picking it again turns the order round, and
        // the choice holds when the roster opens again.
        [Fact]
        public void TheSortMenuOrdersTheRosterAndPickingTheSameOrderTurnsItRound()
        {
            using (var run = StartInRoster())
            {
                string[] byName = Resources.Wrestlers.OrderBy(w => LORNETIALocalization.Get(w.Form.Name), StringComparer.CurrentCulture).Select(w => w.Form.ID).ToArray();
                run.Do("click " + Grid + "/Sort");
                run.Do("frames 10");
                run.Do("click \"SortPopupController/PopupRoot/frontEnd_sort_type_tile(Clone)#4\"");
                run.RunUntil(() => GridWrestlers().SequenceEqual(byName));

                run.Do("click " + Grid + "/Sort");
                run.Do("frames 10");
                run.Do("click \"SortPopupController/PopupRoot/frontEnd_sort_type_tile(Clone)#4\"");
                run.RunUntil(() => GridWrestlers().SequenceEqual(byName.Reverse()));

                Singleton<TopMenuTitleBarController>.Instance.OnClickBack();
                run.RunUntil(() => GameRun.TopScreen == BottomMenuController.HomeScreenName);
                WaitIdle(run);
                run.Do("click BottomMenu/Roster");
                run.RunUntil(() => GameRun.TopScreen == "frontEnd_roster_default");
                WaitIdle(run);
                Assert.Equal(byName.Reverse(), GridWrestlers());
            }
        }

        // ROS3, ROS9: levelling up costs the XP to the next level in soft currency; the server
        // takes it and answers with the wrestler and what is left, and the details show the level.
        [Fact]
        public void LevellingUpSpendsSoftCurrencyOnTheServerAndRaisesTheLevel()
        {
            using (var run = StartInRoster(p => p.Currencies["SoftCurrency"] = 5000))
            {
                WrestlerItem wrestler = OpenFirstSuperstar(run).CURRENT_WRESTLER;
                run.Do("click " + Hub + "/Details/LevelUp");
                run.RunUntil(() => wrestler.Level == 2, 1200);
                run.RunUntil(() => Resources.SoftCurrency == 4900);
                Assert.Equal(4900, ServerPlayer.Currencies["SoftCurrency"]);
                Assert.Equal(100, Json.Long(ServerPlayer.Wrestlers.Single(w => Json.Str(w, "ID") == wrestler.Form.ID), "xp"));
                run.RunUntil(() => GameObject.Find(Hub + "/LevelText").GetComponent<Text>().text == LORNETIALocalization.Get("!!LV") + "2 / 20");
            }
        }

        // ROS3: a level-up the player can't pay for is refused with the game's message, and
        // nothing is asked of the server.
        [Fact]
        public void ALevelUpThePlayerCannotPayForIsRefusedWithTheGamesMessage()
        {
            using (var run = StartInRoster(p => p.Currencies["SoftCurrency"] = 50))
            {
                WrestlerItem wrestler = OpenFirstSuperstar(run).CURRENT_WRESTLER;
                run.Do("click " + Hub + "/Details/LevelUp");
                run.RunUntil(() => Singleton<SimplePopupController>.Instance.GetPopupPriority() != SimplePopupController.PopupPriority.NONE);
                Assert.Equal(LORNETIALocalization.Get("!!Err_Not_Enough_Coin"), Singleton<SimplePopupController>.Instance.Title.text);
                Engine.RunFrames(60);
                Assert.Equal(1, wrestler.Level);
                Assert.Equal(50, Resources.SoftCurrency);
                Assert.DoesNotContain(GameHost.Host.Server.Requests, r => r.Contains("level_up"));
            }
        }
    }
}
