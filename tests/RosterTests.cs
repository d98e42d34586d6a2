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
            // The day's reward is taken, so the currencies set are what the player holds.
            GameHost.Host.Server.NewPlayerSetup = p =>
            {
                GameRun.TakeTodaysReward(p);
                if (setup != null) setup(p);
            };
            run.StartAsReturningPlayer();
            OpenRoster(run);
            return run;
        }

        /// <summary>From the start of the program to the roster screen.</summary>
        static void OpenRoster(GameRun run)
        {
            run.RunUntil(() => GameRun.Scene == "FrontEnd" && GameRun.TopScreen == BottomMenuController.HomeScreenName, 3000);
            WaitIdle(run);
            run.Do("click BottomMenu/Roster");
            run.RunUntil(() => GameRun.TopScreen == "frontEnd_roster_default");
            WaitIdle(run);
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
            return OpenSuperstar(run, GridWrestlers()[0]);
        }

        /// <summary>Opens the hub of the wrestler from its tile (the grid's first is the "add slots" tile).</summary>
        static RosterSuperstarHubController OpenSuperstar(GameRun run, string wrestlerId)
        {
            run.Do("click \"" + Grid + "/Roster/Container/WrestlerTile(Clone)#" + (Array.IndexOf(GridWrestlers(), wrestlerId) + 2) + "\"");
            run.RunUntil(() => GameRun.TopScreen == "frontEnd_roster_ss");
            WaitIdle(run);
            return Singleton<UIManager>.Instance.TryGetScreen<RosterSuperstarHubController>();
        }

        const string Rock = "SS_TheRock_Tattoo_1Star_Bronze";

        /// <summary>Changes the player's wrestler and saves it, as a player who got that far.</summary>
        static void Progress(GameRun run, Action<WrestlerItem> change)
        {
            change(Resources.GetWrestler(Rock));
            Singleton<PlayerInfoScript>.Instance.SaveWP();
            run.RunUntil(() => Json.Long(ServerPlayer.Wrestlers.Single(w => Json.Str(w, "ID") == Rock), "xp") == Resources.GetWrestler(Rock).Xp);
        }

        /// <summary>
        /// The hub of the player's wrestler at its max level with its move at its cap, the player
        /// holding the soft currency and main evolution tokens given (and 5 secondary tokens).
        /// </summary>
        static GameRun StartInMaxedSuperstar(int softCurrency, int mainTokens)
        {
            GameRun run = StartInRoster(p => { p.Currencies["SoftCurrency"] = softCurrency; p.Tokens["TKN_SS_Bronze"] = mainTokens; p.Tokens["TKN_Universal_Bronze"] = 5; });
            Progress(run, w => { w.Xp = 10450; w.GetAbility("ABL_Clothesline").AbilityLevel = 2; });
            OpenSuperstar(run, Rock);
            return run;
        }

        /// <summary>The path of the tile under the container (one of several alike) whose script matches.</summary>
        static string TileOf<T>(string container, Func<T, bool> match) where T : Component
        {
            T[] tiles = GameObject.Find(container).GetComponentsInChildren<T>();
            T tile = tiles.First(match);
            return "\"" + container + "/" + tile.name + "#" + (tiles.Where(t => t.name == tile.name).ToList().IndexOf(tile) + 1) + "\"";
        }

        /// <summary>The server's entry of the player's wrestler.</summary>
        static System.Text.Json.Nodes.JsonObject ServerWrestler(string id)
        {
            return ServerPlayer.Wrestlers.Single(w => Json.Str(w, "ID") == id);
        }

        static string PopupTitle()
        {
            SimplePopupController popup = Singleton<SimplePopupController>.Instance;
            return popup.GetPopupPriority() != SimplePopupController.PopupPriority.NONE ? popup.Title.text : null;
        }

        /// <summary>Starts the program again on the same device and opens the wrestler's hub.</summary>
        static RosterSuperstarHubController RestartInSuperstar(GameRun run, string wrestlerId)
        {
            run.Restart();
            OpenRoster(run);
            return OpenSuperstar(run, wrestlerId);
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

                // The Moves row's info lists the wrestler's moves in a tooltip, one tile a move; the
                // next frame places its bubble on the side of its tail (Down), by the main camera.
                run.Do("click \"" + Hub + "/Details/statTileGroup/StatTile(Clone)#9/InfoButton\"");
                Assert.Equal(hub.CURRENT_WRESTLER.InnateCards.Count(a => a != null),
                    GameObject.FindObjectOfType<RosterSuperstarDetailsMovesTooltip>().GetComponentsInChildren<TrainerMoveTileController>().Length);
                run.Do("frames 2");
                Assert.Equal(new Vector2(0.5f, 0f), GameObject.Find("UIToolTipController/body").GetComponent<RectTransform>().pivot);
                // Tapped again, the info's tooltip holds one list of moves, the earlier one gone.
                run.Do("click \"" + Hub + "/Details/statTileGroup/StatTile(Clone)#9/InfoButton\"");
                run.Do("frames 2");
                Assert.Single(GameObject.FindObjectsOfType<RosterSuperstarDetailsMovesTooltip>());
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

                run.Do("click TitleBar/BackButton");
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
        // MOV1, MOV5: a move dragged onto an equip slot is equipped there; the server is told the
        // wrestler's moves (ASSIGN_MOVES) and the slot holds it after a restart.
        [Fact]
        public void AMoveDraggedOntoASlotIsEquippedAndKeptAfterARestart()
        {
            using (var run = StartInRoster())
            {
                WrestlerItem wrestler = OpenSuperstar(run, Rock).CURRENT_WRESTLER;
                run.Do("click " + Hub + "/Tabs/MovesTab");
                run.Do("drag \"" + Hub + "/Moves/mMoveNodeRoot/MoveMiniTile(Clone)\" \"" + Hub + "/Moves/Slot2/MoveTile(Clone)\"");
                Assert.Null(wrestler.AbilitySet[0]);
                Assert.Equal("ABL_Clothesline", wrestler.AbilitySet[2].Form.ID);
                run.RunUntil(() => Json.Strings(ServerWrestler(Rock), "ActiveMoves").SequenceEqual(new[] { "", "", "ABL_Clothesline", "", "" }));

                wrestler = RestartInSuperstar(run, Rock).CURRENT_WRESTLER;
                Assert.Null(wrestler.AbilitySet[0]);
                Assert.Equal("ABL_Clothesline", wrestler.AbilitySet[2].Form.ID);
            }
        }

        // ROS7: a badge dragged onto a slot of its shape is worn there and kept after a restart;
        // one of another shape is refused and stays in the list, and one dropped on a worn badge
        // takes its place, the other going back to the list.
        [Fact]
        public void ABadgeDraggedOntoASlotOfItsShapeIsWornAndKeptAfterARestart()
        {
            using (var run = StartInRoster())
            {
                foreach (string id in new[] { "badge_blue_weight", "badge_green_flat", "badge_blue_weight" })
                {
                    var badge = new BadgeItem(id);
                    badge.AssignUniqueId();
                    Resources.Badges.Add(badge);
                }
                Progress(run, w => { });
                run.RunUntil(() => GameRun.SavedOnServer("badge_green_flat"));
                WrestlerItem wrestler = OpenSuperstar(run, Rock).CURRENT_WRESTLER;
                run.Do("click " + Hub + "/Tabs/BadgesTab");

                // The list's first badge is the blue one (shape 1), the second the green (shape 2).
                run.Do("drag \"" + Hub + "/Badges/TileGrid/BadgeTile(Clone)#2\" " + Hub + "/Badges/Slot0");
                Assert.Null(wrestler.BadgeSet[0]);
                run.Do("drag \"" + Hub + "/Badges/TileGrid/BadgeTile(Clone)\" " + Hub + "/Badges/Slot0");
                Assert.Equal("badge_blue_weight", wrestler.BadgeSet[0].Form.ID);
                BadgeItem first = wrestler.BadgeSet[0];
                run.Do("drag \"" + Hub + "/Badges/TileGrid/BadgeTile(Clone)#2\" " + Hub + "/Badges/Slot0");
                Assert.NotSame(first, wrestler.BadgeSet[0]);
                Assert.Equal(1, GameObject.Find(Hub + "/Badges/Slot0").transform.childCount);
                Assert.Contains(GameObject.Find(Hub + "/Badges/TileGrid").GetComponentsInChildren<BadgeTileScript>(), t => t.Badge == first);
                int worn = wrestler.BadgeSet[0].UniqueId;
                run.RunUntil(() => ServerWrestler(Rock)["Badges"].ToJsonString() == "[" + worn + ",0,0,0,0]");

                wrestler = RestartInSuperstar(run, Rock).CURRENT_WRESTLER;
                Assert.Equal(worn, wrestler.BadgeSet[0].UniqueId);
                run.Do("click " + Hub + "/Tabs/BadgesTab");
                Assert.NotNull(GameObject.Find(Hub + "/Badges/Slot0/BadgeTile(Clone)"));
            }
        }

        // MOV2: the posters picked for a move give their training points (doubled for the move's
        // colour) against the level's cost in the TP table; the move goes up, the posters are
        // spent on the server, and a move at its cap is refused with the game's message.
        [Fact]
        public void APosterSpentOnAMoveRaisesItsLevelAndAMoveAtItsCapIsRefused()
        {
            using (var run = StartInRoster(p => p.Posters["Poster_TP_1_Red"] = 2))
            {
                WrestlerItem wrestler = OpenSuperstar(run, Rock).CURRENT_WRESTLER;
                run.Do("click " + Hub + "/Tabs/MovesTab");
                run.Do("click " + Hub + "/Moves/Train");
                run.Do("click \"" + Hub + "/MoveUpgrade/Posters/Container/PosterTile(Clone)\"");
                Assert.Equal("40", GameObject.Find(Hub + "/MoveUpgrade/Posters/Container/PosterTile(Clone)/TechPointLabel").GetComponent<Text>().text);
                run.Do("click " + Hub + "/MoveUpgrade/Consume");
                run.RunUntil(() => wrestler.GetAbility("ABL_Clothesline").AbilityLevel == 2 && !InputLock.IsLocked(false), 1200);
                run.RunUntil(() => ServerPlayer.Posters["Poster_TP_1_Red"] == 1);
                run.RunUntil(() => ServerWrestler(Rock)["Moves"].ToJsonString().Contains("\"Level\":2"));

                run.Do("click \"" + Hub + "/MoveUpgrade/Posters/Container/PosterTile(Clone)\"");
                run.Do("click " + Hub + "/MoveUpgrade/Consume");
                Assert.Equal(LORNETIALocalization.Get("!!Err_Ability_Max_Level_Title"), PopupTitle());
                Engine.RunFrames(30);
                Assert.Equal(1, Resources.GetPosterCount(PosterDataManager.Instance.GetData("Poster_TP_1_Red")));
            }
        }

        // ROS4, ROS6, ROS9: at its max level, with its moves at their cap, a superstar shows what
        // the next tier brings; its awakening costs the tier's soft currency and evolution tokens,
        // which the server takes as it makes the wrestler its group's next tier.
        [Fact]
        public void AMaxedSuperstarAwakensForItsCostAndShowsWhatItBrings()
        {
            using (var run = StartInMaxedSuperstar(1500, 12))
            {
                run.Do("click \"" + Hub + "/Details/UnlockIcons/UnlockFeatureTile(Clone)\"");
                run.RunUntil(() => GameRun.TopScreen == "frontEnd_ss_enhance_info");
                Assert.Equal(LORNETIALocalization.Get("!!ROSTER_ENHANCE_RARITY_INFO"), GameObject.Find("UIManager/m_ScreenRoot/frontEnd_ss_enhance_info/TileGrid_Root/EnhanceInfoTile(Clone)/Title").GetComponent<Text>().text);
                run.Do("click UIManager/m_ScreenRoot/frontEnd_ss_enhance_info/Close");
                run.RunUntil(() => GameRun.TopScreen == "frontEnd_roster_ss");
                WaitIdle(run);

                run.Do("click " + Hub + "/Details/Enhance");
                run.RunUntil(() => GameRun.TopScreen == "frontEnd_roster_management_evo");
                WaitIdle(run);
                run.Do("click UIManager/m_ScreenRoot/frontEnd_roster_management_evo/Evo");
                Assert.Equal(LORNETIALocalization.Get("!!AWAKENING_TITLE"), PopupTitle());
                run.Do("click SimplePopupController/Button1");
                run.RunUntil(() => Resources.GetWrestler("SS_TheRock_Tattoo_1Star_Silver") != null, 1200);
                Assert.Null(Resources.GetWrestler(Rock));
                run.RunUntil(() => Resources.SoftCurrency == 500);
                Assert.Equal(2, Resources.GetTokenCount(TokenDataManager.Instance.GetData("TKN_SS_Bronze")));
                Assert.Equal(500, ServerPlayer.Currencies["SoftCurrency"]);
                Assert.Equal(0, ServerPlayer.Tokens["TKN_Universal_Bronze"]);
                Assert.Equal(10450, Json.Long(ServerWrestler("SS_TheRock_Tattoo_1Star_Silver"), "xp"));
            }
        }

        // ROS6: an awakening the player can't pay for is refused with the game's message.
        [Fact]
        public void AnAwakeningThePlayerCannotPayForIsRefusedWithTheGamesMessage()
        {
            using (var run = StartInMaxedSuperstar(999, 10))
            {
                run.Do("click " + Hub + "/Details/Enhance");
                Assert.Equal(LORNETIALocalization.Get("!!NEED_MONEY_TITLE"), PopupTitle());
                Engine.RunFrames(60);
                Assert.Equal("frontEnd_roster_ss", GameRun.TopScreen);
                Assert.DoesNotContain(GameHost.Host.Server.Requests, r => r.Contains("superstar/evo"));
            }
        }
        // POS1, POS3, POS7: the roster's Posters button lists the player's posters; one's Info shows
        // its wrestler and moves, and Recruit spends the poster on that wrestler, who joins the
        // roster, on the server too.
        [Fact]
        public void APosterFromThePosterListRecruitsItsWrestler()
        {
            using (var run = StartInRoster(p => { p.Posters["Poster_TP_1_Red"] = 1; p.Posters["Poster_HighFlyer_1Star_Bronze"] = 1; }))
            {
                const string Screen = "UIManager/m_ScreenRoot/frontEnd_roster_default";
                run.Do("click " + Screen + "/Posters");
                run.Do("click " + TileOf<PosterTileScript>(Screen + "/PosterMain/List/Container", t => t.Poster.ID == "Poster_HighFlyer_1Star_Bronze"));
                run.Do("click " + Screen + "/PosterMain/Info");
                Assert.Equal(LORNETIALocalization.Get("!!SSG_HIGHFLYER_NAME"), GameObject.Find(Screen + "/PosterInfo/mTextName").GetComponent<Text>().text);
                Assert.Equal("Dropkick", GameObject.Find(Screen + "/PosterInfo/mTextMoveName").GetComponent<Text>().text);

                run.Do("click " + Screen + "/PosterMain/Recruit");
                Assert.NotNull(Resources.GetWrestler("WR_HighFlyer_1Star_Bronze"));
                Assert.Equal(0, Resources.GetPosterCount(PosterDataManager.Instance.GetData("Poster_HighFlyer_1Star_Bronze")));
                run.RunUntil(() => ServerPlayer.Posters["Poster_HighFlyer_1Star_Bronze"] == 0);
                run.RunUntil(() => ServerPlayer.Wrestlers.Any(w => Json.Str(w, "ID") == "WR_HighFlyer_1Star_Bronze"));
            }
        }

        // POS2, MOV4: a poster of the roster's poster panel opens its details: its wrestler at its
        // best, and its moves as move info tiles.
        [Fact]
        public void APosterOfTheRosterOpensItsDetailsWithItsWrestlersMoves()
        {
            using (var run = StartInRoster(p => p.Posters["Poster_HighFlyer_1Star_Bronze"] = 1))
            {
                run.Do("click " + TileOf<PosterTileScript>(Grid + "/Posters/Container", t => t.Poster.ID == "Poster_HighFlyer_1Star_Bronze"));
                run.RunUntil(() => GameRun.TopScreen == "frontEnd_poster_detail");
                WaitIdle(run);
                const string Detail = "UIManager/m_ScreenRoot/frontEnd_poster_detail";
                Assert.Equal(LORNETIALocalization.Get("!!SSG_HIGHFLYER_NAME"), GameObject.Find(Detail + "/mSSName").GetComponent<Text>().text);
                Assert.Equal(LORNETIALocalization.Get("!!MAX_LV") + " 20", GameObject.Find(Detail + "/TextSSLevel").GetComponent<Text>().text);
                Assert.Equal("Dropkick " + LORNETIALocalization.Get("!!LV") + "1", GameObject.Find(Detail + "/Moves/Container/frontEnd_tile_move_info(Clone)/MoveName").GetComponent<Text>().text);
            }
        }
    }
}
