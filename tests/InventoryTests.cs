// The inventory (jobs INV1-INV4, INV6) and grab bags (GAC4): the Inventory menu's categories, a
// category's grid and its drop-down, an item's modal, opening a grab bag, and the server's
// inventory updates and bag openings, through the front end a returning player reaches.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    using static GameRun;

    public class InventoryTests
    {
        const string Screens = "UIManager/m_ScreenRoot/";

        /// <summary>
        /// A returning player on the home screen who holds these currencies and two bronze tokens,
        /// with these tutorial blocks done besides the first-time tutorial's last.
        /// </summary>
        internal static GameRun StartInFrontEnd(Dictionary<string, int> currencies, params string[] tutorialBlocksDone)
        {
            var run = new GameRun();
            run.StartAsReturningPlayer();
            // The server keeps its players in its data file, which the restart reads.
            GameHost.Host.Stop();
            string file = System.IO.Path.Combine(run.DataPath, "server-players.json");
            JsonObject data = (JsonObject)JsonNode.Parse(System.IO.File.ReadAllText(file));
            JsonObject player = (JsonObject)data["players"][0];
            JsonObject save = (JsonObject)JsonNode.Parse((string)player["save"]);
            var held = new JsonObject();
            foreach (KeyValuePair<string, int> pair in currencies)
                held[pair.Key] = pair.Value;
            save["ResourcesData"]["Currencies"] = held.DeepClone();
            foreach (string block in tutorialBlocksDone)
                ((JsonArray)save["PlayerData"]["FTETracker"]).Add(new JsonObject { ["KEY"] = TutorialBlock.SAVE_KEY_PREFIX + block, ["VALUE"] = 1 });
            player["save"] = save.ToJsonString();
            player["currencies"] = held;
            player["tokens"] = new JsonObject { ["TKN_SS_Bronze"] = 2 };
            // The day's reward is taken, so the currencies are these alone.
            var record = GameServer.PlayerRecord.FromJson(player);
            GameRun.TakeTodaysReward(record);
            player["mail"] = record.Mail.DeepClone();
            System.IO.File.WriteAllText(file, data.ToJsonString());
            run.Restart();
            run.WaitForHome();
            return run;
        }

        static void WaitFor(GameRun run, string screen)
        {
            run.RunUntil(() => GameRun.TopScreen == screen && !Singleton<UIManager>.Instance.isScreenBusy && Singleton<UIManager>.Instance.QueueCount == 0);
        }

        /// <summary>The Inventory button, then the first category's tile: the loot grid.</summary>
        static void OpenTheLootGrid(GameRun run)
        {
            run.Do("click BottomMenu/Inventory");
            WaitFor(run, "frontEnd_inventory_menu");
            run.Do("click " + Screens + "frontEnd_inventory_menu/MenuGrid/CategoryTile(Clone)");
            WaitFor(run, "frontEnd_inventory_grid");
        }

        static List<T> Shown<T>(string parent) where T : Component
        {
            return GameObject.Find(parent).GetComponentsInChildren<T>().ToList();
        }

        // INV1, INV2, INV3: the Inventory button shows the categories with their counts; the loot
        // category's grid holds a tile a currency held, and a tile opens its item's modal.
        [Fact]
        public void TheInventoryMenuOpensACategorysGridAndAnItemsModal()
        {
            using (var run = StartInFrontEnd(new Dictionary<string, int> { { "RumbleGachaToken", 2 }, { "HealthPack", 3 }, { "SoftCurrency", 500 } }))
            {
                run.Do("click BottomMenu/Inventory");
                WaitFor(run, "frontEnd_inventory_menu");
                List<InventoryMenuTileScript> categories = Shown<InventoryMenuTileScript>(Screens + "frontEnd_inventory_menu/MenuGrid");
                Assert.Equal(new[] { InventoryType.Loot, InventoryType.Posters, InventoryType.Tokens, InventoryType.Consumables }, categories.Select(c => c.inventoryType));
                Assert.Equal("5", categories[0].Amount.text);
                Assert.Equal("2", categories[2].Amount.text);

                run.Do("click " + Screens + "frontEnd_inventory_menu/MenuGrid/CategoryTile(Clone)");
                WaitFor(run, "frontEnd_inventory_grid");
                List<InventoryTileScript> tiles = Shown<InventoryTileScript>(Screens + "frontEnd_inventory_grid/TileGrid");
                Assert.Equal(new[] { "HealthPack", "RumbleGachaToken" }, tiles.Select(t => ((CurrencyData)t.data).ID).OrderBy(id => id));

                tiles.Single(t => ((CurrencyData)t.data).ID == "RumbleGachaToken").OnClickItem();
                WaitFor(run, "frontEnd_inventory_modal");
                Assert.Equal("!!CURRENCY_RUMBLE_GACHA_TOKEN", Text(Screens + "frontEnd_inventory_modal/ItemTitle"));
                Assert.Equal("2", Text(Screens + "frontEnd_inventory_modal/SquareItemAmount"));
                Assert.True(GameObject.Find(Screens + "frontEnd_inventory_modal/ButtonGoLoot").activeInHierarchy);

                run.Do("click " + Screens + "frontEnd_inventory_modal/ButtonClose");
                WaitFor(run, "frontEnd_inventory_grid");
            }
        }

        // INV2: the drop-down switches the grid to another category; a token tile opens its modal.
        [Fact]
        public void TheDropDownSwitchesTheGridsCategory()
        {
            using (var run = StartInFrontEnd(new Dictionary<string, int> { { "HealthPack", 1 } }))
            {
                OpenTheLootGrid(run);

                run.Do("click " + Screens + "frontEnd_inventory_grid/DropDownButton");
                Shown<InventoryDropDownItem>(Screens + "frontEnd_inventory_grid/DropDown").Single(i => i.Type == InventoryType.Tokens).OnClickDropDownItem();
                run.RunUntil(() => Shown<InventoryTileScript>(Screens + "frontEnd_inventory_grid/TileGrid").All(t => t.data is TokenData), 10);
                InventoryTileScript token = Shown<InventoryTileScript>(Screens + "frontEnd_inventory_grid/TileGrid").Single();
                Assert.Equal("TKN_SS_Bronze", ((TokenData)token.data).ID);

                token.OnClickItem();
                WaitFor(run, "frontEnd_inventory_modal");
                Assert.Equal("!!TOKEN_SS_BRONZE", Text(Screens + "frontEnd_inventory_modal/ItemTitle"));
                Assert.True(GameObject.Find(Screens + "frontEnd_inventory_modal/ButtonGoRoster").activeInHierarchy);
            }
        }

        // INV3: an item no running gacha takes shows as unavailable, and a health pack without buttons.
        [Fact]
        public void AnItemsModalShowsOnlyTheButtonsItsKindTakes()
        {
            using (var run = StartInFrontEnd(new Dictionary<string, int> { { "PremiumGachaToken", 1 }, { "HealthPack", 2 } }))
            {
                InventoryModalsScript.ShowLoot(CurrencyDataManager.Instance.GetData("PremiumGachaToken"), 1);
                WaitFor(run, "frontEnd_inventory_modal");
                Assert.True(GameObject.Find(Screens + "frontEnd_inventory_modal/UnavailableGO").activeInHierarchy);
                Assert.Null(GameObject.Find(Screens + "frontEnd_inventory_modal/ButtonGoLoot"));

                run.Do("click " + Screens + "frontEnd_inventory_modal/ButtonClose");
                run.RunUntil(() => GameRun.TopScreen == BottomMenuController.HomeScreenName && !Singleton<UIManager>.Instance.isScreenBusy);
                InventoryModalsScript.ShowLoot(CurrencyDataManager.Instance.GetData("HealthPack"), 2);
                WaitFor(run, "frontEnd_inventory_modal");
                Assert.Null(GameObject.Find(Screens + "frontEnd_inventory_modal/UnavailableGO"));
                Assert.Null(GameObject.Find(Screens + "frontEnd_inventory_modal/ButtonConfirm"));
                Assert.Null(GameObject.Find(Screens + "frontEnd_inventory_modal/ButtonOpen"));

                // A wrestler's poster offers its superstar, whose button opens the wrestler's page.
                run.Do("click " + Screens + "frontEnd_inventory_modal/ButtonClose");
                run.RunUntil(() => GameRun.TopScreen == BottomMenuController.HomeScreenName && !Singleton<UIManager>.Instance.isScreenBusy);
                WrestlerItem wrestler = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers[1];
                InventoryModalsScript.ShowPoster(new InventoryPosterData { wrestler = wrestler, tp = 5 });
                WaitFor(run, "frontEnd_inventory_modal");
                Assert.Null(GameObject.Find(Screens + "frontEnd_inventory_modal/ButtonGoRoster"));
                run.Do("click " + Screens + "frontEnd_inventory_modal/ButtonGoSuperstar");
                WaitFor(run, "frontEnd_roster_ss");
                Assert.Same(wrestler, Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrentWrestler());
            }
        }

        // INV4, GAC4: a bag token in the loot grid is an unopened grab bag: its modal opens the bag's
        // screen with its pools; opening spends a token, the bag drops, a tap opens it and each tap
        // shows the next item the server drew, which the player then holds; the last bag opened
        // leaves the screen.
        [Fact]
        public void AGrabBagFromTheInventoryOpensAndThePlayerHoldsItsItems()
        {
            using (var run = StartInFrontEnd(new Dictionary<string, int> { { "TokenBagToken", 2 } }))
            {
                OpenTheLootGrid(run);
                run.Do("click " + Screens + "frontEnd_inventory_grid/TileGrid/ItemTile(Clone)");
                WaitFor(run, "frontEnd_inventory_modal");
                Assert.Equal("!!GRAB_BAG_TOKEN_LOW_NAME", Text(Screens + "frontEnd_inventory_modal/ItemTitle"));
                run.Do("click " + Screens + "frontEnd_inventory_modal/ButtonOpen");
                WaitFor(run, "frontEnd_grabBag");
                const string bag = Screens + "frontEnd_grabBag/";
                Assert.Equal("Available: 2", Text(bag + "NumAvailable"));
                // The bag's pools: its tokens by colour (bronze, silver) and the daily pool's currencies.
                Assert.Equal(3, Shown<GrabBagModalTileScript>(bag + "Tiles").Count);

                WPResourceData resources = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData;
                GameServer.PlayerRecord player = GameHost.Host.Server.FindPlayerByDevice(SystemInfo.deviceUniqueIdentifier);
                GameHost.Host.Server.GachaRandom = new System.Random(1);
                for (int left = 1; left >= 0; left--)
                {
                    var opened = new List<GrabBagOpenData>();
                    Singleton<ICMultiplayer>.Instance.onProcessGrabBagOpen += (items, transaction) => opened.AddRange(items);
                    run.Do("click " + bag + (left == 1 ? "ButtonOpen" : "ButtonOpenQuick"));
                    run.RunUntil(() => opened.Count > 0);
                    Assert.InRange(opened.Count, 2, 3);
                    Assert.Equal(left, player.Currencies["TokenBagToken"]);
                    Assert.Equal(left, resources.GetCurrencyAmount("TokenBagToken"));

                    Engine.RunFrames(10);
                    run.Do("click " + bag + "Prize");
                    foreach (GrabBagOpenData item in opened)
                    {
                        Engine.RunFrames(10);
                        // What the player holds of the item now: its balance after the last of it drawn.
                        int balance = opened.Last(o => o.itemID == item.itemID).balance;
                        TokenData token = TokenDataManager.Instance.GetData(item.itemID, true);
                        Assert.Equal(token != null ? token.Name : CurrencyDataManager.Instance.GetData(item.itemID).CurrencyName, Text(bag + "BagRevealItemName"));
                        Assert.Equal(balance, token != null ? resources.GetTokenCount(token) : resources.GetCurrencyAmount(item.itemID));
                        Assert.Equal(balance, token != null ? player.Tokens[item.itemID] : player.Currencies[item.itemID]);
                        run.Do("click " + bag + "Prize");
                    }
                    Engine.RunFrames(10);
                }
                WaitFor(run, "frontEnd_inventory_grid");
            }
        }

        // GAC4: the server opens as many bags as the tokens pay for, each giving between the bag's
        // fewest and most items, drawn from its pools; an opening without a token, or of a bag the
        // table lacks, is refused and changes nothing.
        [Fact]
        public void TheServerOpensBagsForTheirTokensFromTheBagsPools()
        {
            using (var run = StartInFrontEnd(new Dictionary<string, int> { { "TokenBagToken", 2 } }))
            {
                GrabBagData bag = GrabBagDataManager.Instance.GetData("TokenBag_Low");
                GameHost.Host.Server.GachaRandom = new System.Random(2);
                GameServer.PlayerRecord player = GameHost.Host.Server.FindPlayerByDevice(SystemInfo.deviceUniqueIdentifier);
                var opened = new List<GrabBagOpenData>();
                var replies = new List<bool>();
                Singleton<ICMultiplayer>.Instance.onProcessGrabBagOpen += (items, transaction) => opened.AddRange(items);
                Singleton<GrabBagManager>.Instance.RequestGrabBagBuyOpen(bag.ID, 2, false, (ok, dict) => replies.Add(ok));
                run.RunUntil(() => replies.Count == 1);
                Assert.InRange(opened.Count, 2 * bag.PullCountMin, 2 * bag.PullCountMax);
                string[] pools = bag.BagPoolIDs.SelectMany(id => GachaPoolDataManager.Instance.GetData(id).AllPossibleRewards).Select(r => r.ItemRewarded.GetItemID()).ToArray();
                Assert.All(opened, item => Assert.Contains(item.itemID, pools));
                Assert.Equal(0, player.Currencies["TokenBagToken"]);
                Assert.Equal(0, Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount("TokenBagToken"));

                string held = player.ToJson().ToJsonString();
                int drawn = opened.Count;
                foreach (string refused in new[] { bag.ID, "NoSuchBag" })
                {
                    Singleton<GrabBagManager>.Instance.RequestGrabBagBuyOpen(refused, 1, false, (ok, dict) => replies.Add(ok));
                    run.RunUntil(() => replies.Count == (refused == bag.ID ? 2 : 3));
                }
                Assert.Equal(drawn, opened.Count);
                Assert.Equal(new[] { true, false, false }, replies);
                Assert.Equal(held, player.ToJson().ToJsonString());
            }
        }

        // INV6, GAC5: the daily gacha token: the server grants it once a day and its inventory
        // update sets the player's count; a second claim the same day gets nothing.
        [Fact]
        public void TheDailyGachaTokenComesOnceADayThroughTheInventoryUpdate()
        {
            using (var run = StartInFrontEnd(new Dictionary<string, int> { { "DailyGachaToken", 2 } }))
            {
                WPPlayerData player = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData;
                WPResourceData resources = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData;
                player.ClaimDailyGachaToken();
                run.RunUntil(() => player.DailyGachaLastReceivedTime > 0 && resources.GetCurrencyAmount("DailyGachaToken") == 3);
                run.RunUntil(() => GameRun.SavedOnServer("\"DailyGachaToken\":3"));
                uint received = player.DailyGachaLastReceivedTime;

                int asked = GameHost.Host.Server.Requests.Count(r => r.EndsWith("get_daily_gacha_token"));
                player.ClaimDailyGachaToken();
                run.RunUntil(() => GameHost.Host.Server.Requests.Count(r => r.EndsWith("get_daily_gacha_token")) > asked);
                Engine.RunFrames(30);
                Assert.Equal(3, resources.GetCurrencyAmount("DailyGachaToken"));
                Assert.Equal(3, GameHost.Host.Server.FindPlayerByDevice(SystemInfo.deviceUniqueIdentifier).Currencies["DailyGachaToken"]);
                Assert.Equal(received, player.DailyGachaLastReceivedTime);
            }
        }
    }
}
