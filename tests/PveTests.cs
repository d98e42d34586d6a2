// The PVE campaign (jobs PVE2-PVE6, PVE9, PVE10): the bottom menu's campaign button, a circuit's
// tours, a tour's cylinder map and its sidebar, a quest's info, prep screen and special rules, and
// its battle; the server's stand-in keeps a story match's end and heals with health packs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    using static GameRun;

    public class PveTests
    {
        const string Screens = "UIManager/m_ScreenRoot/";

        /// <summary>
        /// A returning player on the home screen with these currencies and the story's first league
        /// open (as the first-time tutorial's last quest leaves it), at the server and on the device.
        /// </summary>
        internal static GameRun StartWithLeagueOpen(Dictionary<string, int> currencies)
        {
            GameRun run = InventoryTests.StartInFrontEnd(currencies);
            Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.AddUnlockedLeague(0, "League_NXT");
            Singleton<PlayerInfoScript>.Instance.SaveWP();
            run.RunUntil(() => GameRun.SavedOnServer("\"League_FTUE\",\"League_NXT\""));
            return run;
        }

        static GameServer.PlayerRecord Server()
        {
            return GameHost.Host.Server.FindPlayerByDevice(SystemInfo.deviceUniqueIdentifier);
        }

        internal static void WaitFor(GameRun run, string screen)
        {
            run.RunUntil(() => GameRun.TopScreen == screen && !Singleton<UIManager>.Instance.isScreenBusy && Singleton<UIManager>.Instance.QueueCount == 0);
        }

        /// <summary>From the home screen to the story league's cylinder map: the campaign button, its circuit, its tour.</summary>
        internal static void OpenMap(GameRun run)
        {
            run.Do("click BottomMenu/Campaign");
            WaitFor(run, "frontEnd_circuit");
            run.Do("click " + Screens + "frontEnd_circuit/Scroller/Container/CircuitTile(Clone)");
            WaitFor(run, "frontEnd_tour_select");
            run.Do("click " + Screens + "frontEnd_tour_select/Scroller/Container/TourTile(Clone)");
            // The map shows its sidebar over it.
            WaitFor(run, "frontEnd_pve_sidebar");
        }

        /// <summary>Taps a node of the map and the fight button of its quest's info.</summary>
        internal static void PickQuest(GameRun run, string node)
        {
            run.Do("click MapCylinderController/Cylinder/Node_" + node);
            WaitFor(run, "frontEnd_event_info");
            run.Do("click " + Screens + "frontEnd_event_info/Fight");
            Engine.RunFrames(5);
        }

        static MapNodeClass Node(string node)
        {
            return Singleton<MapCylinderController>.Instance.MapNodeScripts.First(n => n.MapNodeData.NodeIndex == node).MapNodeData;
        }

        /// <summary>The star tile of the map's quest at this level ("1-1"): how many of its stars are lit.</summary>
        static int LitStars(string levelNo)
        {
            MapStarTileScript tile = GameObject.Find("MapCylinderController/Stars").GetComponentsInChildren<MapStarTileScript>().First(t => t.QuestName.text == levelNo);
            return tile.StarImages.Count(i => i.color == Color.white);
        }

        // PVE2, PVE3, PVE10, PVE5: the campaign button lists the story's circuit with the player's
        // stars; its tour opens the league's map, where the league's first quest is open and the
        // rest locked; its node's info leads to the prep screen, whose fight button loads the
        // battle with the quest, the player's line-up and the quest's opponent.
        [Fact]
        public void AQuestIsReachedFromTheHomeScreenAndItsFightLoadsTheBattle()
        {
            using (var run = StartWithLeagueOpen(new Dictionary<string, int> { { "SoftCurrency", 500 } }))
            {
                run.Do("click BottomMenu/Campaign");
                WaitFor(run, "frontEnd_circuit");
                Assert.Equal("0 / 12", Text(Screens + "frontEnd_circuit/Scroller/Container/CircuitTile(Clone)/Stars"));
                run.Do("click " + Screens + "frontEnd_circuit/Scroller/Container/CircuitTile(Clone)");
                WaitFor(run, "frontEnd_tour_select");
                run.Do("click " + Screens + "frontEnd_tour_select/Scroller/Container/TourTile(Clone)");
                WaitFor(run, "frontEnd_pve_sidebar");
                Assert.Equal(MapProgression.Unlocked, Node("Q1").ProgressionStatus);
                Assert.Equal(MapProgression.Locked, Node("Q2").ProgressionStatus);

                PickQuest(run, "Q1");
                WaitFor(run, "frontEnd_event");
                Assert.Equal(WrestlerDataManager.Instance.GetData("WR_HighFlyer_1Star_Bronze", true).Name, Text(Screens + "frontEnd_event/Opponent/Slot1/WrestlerName"));
                run.Do("click " + Screens + "frontEnd_event/Fight");
                run.RunUntil(() => GameRun.Scene == "Battle", 600);

                GameStateData state = Singleton<PlayerInfoScript>.Instance.StateData;
                Assert.Equal("Q_NXT_001", state.CurrentActiveQuest.ID);
                Assert.Equal("WR_HighFlyer_1Star_Bronze", state.OpponentWrestlers[0].Form.ID);
                Assert.Same(Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers.First(w => w.Form.ID == state.PlayerWrestlers[0].Form.ID), state.PlayerWrestlers[0]);
                Assert.Equal("Q_NXT_001", Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.LastActiveQuest);
            }
        }

        // PVE10: a node not open yet shows its quest, but its fight button says it is locked and
        // opens nothing.
        [Fact]
        public void ALockedNodeSaysSoAndOpensNothing()
        {
            using (var run = StartWithLeagueOpen(new Dictionary<string, int> { { "SoftCurrency", 500 } }))
            {
                OpenMap(run);
                PickQuest(run, "Q3");
                Engine.RunFrames(30);
                Assert.Equal("frontEnd_event_info", GameRun.TopScreen);
                Assert.Equal("Locked", Singleton<SimplePopupController>.Instance.Title.text);
                Assert.False(Singleton<MapCylinderController>.Instance.QuestSelected);
            }
        }

        /// <summary>A story match's end as the client posts it (Multiplayer.EndMatch), at the stand-in; the reply's message.</summary>
        static JsonArray EndMatch(string questId, bool win, int stars, string wrestlerId, int damage)
        {
            var body = new JsonObject
            {
                ["battle_type"] = "pve", ["book_id"] = "Book_1", ["league_id"] = "League_NXT", ["quest_id"] = questId, ["win"] = win,
                ["stars"] = stars, ["difficulty"] = 0, ["xp"] = 0, ["wrestler_ids"] = new JsonArray(wrestlerId), ["wrestler_damages"] = new JsonArray(damage),
            };
            var request = new GameServer.ServerRequest { Method = "POST", Route = "wp_match/r21/match/end_match", Body = body.ToJsonString() };
            request.BodyJson = (JsonObject)JsonNode.Parse(request.Body);
            request.Headers["X-Session-Token"] = Server().SessionToken;
            JsonObject reply = (JsonObject)JsonNode.Parse(System.Text.Encoding.UTF8.GetString(GameHost.Host.Server.Handle(request).Body));
            return (JsonArray)reply["data"][0];
        }

        // PVE9, PVE3: a won story match keeps its stars at the server, opens the quest after it on
        // the map and pays the quest's XP; its wrestler keeps the damage. A match on a quest not
        // open is refused and changes nothing. After a restart the map shows the stars and the
        // next node open.
        [Fact]
        public void AStoryWinIsKeptAtTheServerAndShownOnTheMapAfterARestart()
        {
            using (var run = StartWithLeagueOpen(new Dictionary<string, int> { { "SoftCurrency", 500 } }))
            {
                WrestlerItem wrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers[0];
                string wrestlerId = wrestler.Form.ID;
                JsonArray refused = EndMatch("Q_NXT_004", true, 3, wrestlerId, 0);
                Assert.Equal(-34, (int)refused[1]);

                int xp = Server().XP;
                JsonArray won = EndMatch("Q_NXT_001", true, 3, wrestlerId, 400);
                Assert.Equal(0, (int)won[1]);
                Assert.Equal(xp + 10, Server().XP);
                JsonObject quests = (JsonObject)Server().PveProgress["Quests"]["0"];
                Assert.Equal(3, (int)quests["Q_NXT_001"]);
                Assert.Equal(0, (int)quests["Q_NXT_003"]);
                Assert.Null(quests["Q_NXT_004"]);
                Assert.Equal(wrestler.HP - 400, (int)Server().Wrestlers.First(w => (string)w["ID"] == wrestlerId)["hp"]);

                run.Restart();
                run.WaitForHome();
                OpenMap(run);
                Assert.Equal(MapProgression.Completed, Node("Q1").ProgressionStatus);
                Assert.Equal(MapProgression.Unlocked, Node("Q2").ProgressionStatus);
                Assert.Equal(MapProgression.Locked, Node("Q3").ProgressionStatus);
                Assert.Equal(3, LitStars("1-1"));
                Assert.Equal(0, LitStars("1-3"));
            }
        }

        /// <summary>Hurts the player's first wrestler to this health, and saves it at the server.</summary>
        static WrestlerItem Hurt(GameRun run, int hp)
        {
            WrestlerItem wrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers[0];
            wrestler.SetCurrentHP(hp);
            Singleton<PlayerInfoScript>.Instance.SaveWP();
            run.RunUntil(() => Server().Wrestlers.Any(w => (string)w["ID"] == wrestler.Form.ID && w["hp"] != null && (int)w["hp"] == hp));
            return wrestler;
        }

        // PVE5: a hurt wrestler's slot on the prep screen offers a heal: one health pack, taken at
        // the server, fills it and the panel goes; without packs or cash for one, the heal asks
        // the player to buy cash instead and nothing is healed.
        [Fact]
        public void HealingFromAPrepSlotSpendsAHealthPackAndWithoutOneAsksForCash()
        {
            using (var run = StartWithLeagueOpen(new Dictionary<string, int> { { "HealthPack", 1 } }))
            {
                WrestlerItem wrestler = Hurt(run, 300);
                OpenMap(run);
                PickQuest(run, "Q1");
                WaitFor(run, "frontEnd_event");
                string health = Screens + "frontEnd_event/Player/Slot1/Health/Root/";
                Assert.Equal(wrestler.GetCurrentHP() + " / " + wrestler.HP, Text(health + "HP"));
                run.Do("click " + health + "Heal");
                run.RunUntil(() => GameObject.Find(health + "HP") == null, 600);
                Assert.Equal(wrestler.HP, wrestler.GetCurrentHP());
                Assert.Equal(0, Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.HealthPack);
                Assert.Equal(0, Server().Currencies["HealthPack"]);

                Hurt(run, 300);
                run.RunUntil(() => GameObject.Find(health + "HP") != null);
                int requests = GameHost.Host.Server.Requests.Count(q => q.Contains("superstar/heal"));
                run.Do("click " + health + "Heal");
                Engine.RunFrames(30);
                Assert.Equal(LORNETIALocalization.Get("!!Wrestler_Resurrect"), Singleton<SimplePopupController>.Instance.Title.text);
                Assert.Equal(300, wrestler.GetCurrentHP());
                Assert.Equal(requests, GameHost.Host.Server.Requests.Count(q => q.Contains("superstar/heal")));
            }
        }
        // PVE6: a quest with a special gem rule shows its rules popup the first time its prep
        // screen opens, with the rule's modifier, and the bar shows the rule's gem; the prep
        // screen's rules button opens the popup again.
        [Fact]
        public void AQuestsSpecialRulesShowOnItsFirstPrepAndOnItsRulesButton()
        {
            using (var run = StartWithLeagueOpen(new Dictionary<string, int> { { "SoftCurrency", 500 } }))
            {
                // The quest after the first is open, as a win on the first leaves it.
                Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.AddQuestToCompList(0, "Q_NXT_003");
                OpenMap(run);
                PickQuest(run, "Q2");
                WaitFor(run, "frontEnd_popup_stipulation_rules");
                string popup = Screens + "frontEnd_popup_stipulation_rules/";
                Assert.Equal("!!STIP_RULE_POPUP_TITLE_SUB_MATCHTYPE", Text(popup + "TextTitle"));
                Assert.Contains("!!STIP_RULE_POPUP_INFO_GEM_MOD_MULTIPLIER", Text(popup + "GemModSpawnInfo"));
                Assert.True(GameObject.Find(popup + "ModIcon0").activeSelf);
                Assert.True(Singleton<TopMenuTitleBarController>.Instance.ListGemIconInfo[0].activeSelf);

                run.Do("click " + popup + "Close");
                WaitFor(run, "frontEnd_event");
                run.Do("click " + Screens + "frontEnd_event/Layout/Rules");
                WaitFor(run, "frontEnd_popup_stipulation_rules");
            }
        }

        // PVE4: the map's sidebar shows the links placed on the map; an offer's link opens the
        // offer's purchase modal.
        [Fact]
        public void TheMapsSidebarLinksOpenWhatTheyLinkTo()
        {
            using (var run = StartWithLeagueOpen(new Dictionary<string, int> { { "SoftCurrency", 500 } }))
            {
                OpenMap(run);
                string links = Screens + "frontEnd_pve_sidebar/SidebarLinkParent";
                run.RunUntil(() => GameObject.Find(links).GetComponentsInChildren<SidebarLinkButtonScript>().Length == 2);
                Assert.Equal(new[] { "SL_StarterPack", "SL_Loot" }, GameObject.Find(links).GetComponentsInChildren<SidebarLinkButtonScript>().Select(l => l.SidebarLinkBtn.data.ID));

                run.Do("click " + links + "/SidebarLinkButton(Clone)/button");
                StoreConfirmModals modals = Singleton<StoreConfirmModals>.Instance;
                run.RunUntil(() => modals.OffersModalObject.activeInHierarchy);
                Assert.Equal(OffersDataManager.Instance.GetData("offer_starter_pack", true).StoreItemName, modals.OfferTitleText.text);
            }
        }
        // PVE1, PVE7: the league select lists a tile a league with its name; a league's tile opens
        // its map with a node a map reward; a node shows what its reward gives, and another node
        // swaps the panel to its own.
        [Fact]
        public void TheLeagueSelectOpensALeaguesMapWhoseRewardsShowWhatTheyGive()
        {
            using (var run = StartWithLeagueOpen(new Dictionary<string, int> { { "SoftCurrency", 500 } }))
            {
                run.Do("click BottomMenu/Leagues");
                Engine.RunFrames(5);
                List<PVELeagueTileScript> tiles = GameObject.Find("PVELeague/Scroll/Tiles").GetComponentsInChildren<PVELeagueTileScript>().ToList();
                // A tile a league with quests, in the table's order.
                Assert.Equal(LeagueDataManager.Instance.GetDatabase().Where(l => l.Quests.Count > 0).Select(l => l.Name), tiles.Select(t => t.LeagueName.text));
                // Both tiles are named alike, so the story league's is tapped through its own button.
                tiles[1].OpenLeagueButton.onClick.Invoke();
                Engine.RunFrames(5);
                string map = "FrontEndMapController/SpawnPoint/Map_Orlando(Clone)/Rewards/";

                run.Do("click " + map + "MR_NXT_1");
                Engine.RunFrames(5);
                Func<string[]> shown = () => GameObject.Find("PVERewardInfoController/Grid").GetComponentsInChildren<RewardTileScript>().Select(t => t.Amount.text + " " + t.Name.text).ToArray();
                Assert.Equal(new[] { "+ 1000 " + LORNETIALocalization.Get("!!CURRENCY_SOFT") }, shown());
                run.Do("click " + map + "MR_NXT_2");
                run.RunUntil(() => shown().Length == 2);
                Engine.RunFrames(2);
                Assert.Equal(new[] { "+ 20 " + LORNETIALocalization.Get("!!CURRENCY_HARD"), "+ 2000 " + LORNETIALocalization.Get("!!CURRENCY_SOFT") }, shown());
            }
        }
    }
}
