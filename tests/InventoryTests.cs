// The inventory (jobs INV1-INV4, INV6): the Inventory menu's categories, a category's grid and
// its drop-down, an item's modal, and the server's inventory updates, through the front end a
// returning player reaches.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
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
            System.IO.File.WriteAllText(file, data.ToJsonString());
            run.Restart();
            run.WaitForHome();
            return run;
        }

        static void WaitFor(GameRun run, string screen)
        {
            run.RunUntil(() => GameRun.TopScreen == screen && !Singleton<UIManager>.Instance.isScreenBusy && Singleton<UIManager>.Instance.QueueCount == 0);
        }

        static string Text(string path)
        {
            return GameObject.Find(path).GetComponent<Text>().text;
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
                Assert.Equal(new[] { InventoryType.Loot, InventoryType.Posters, InventoryType.Tokens }, categories.Select(c => c.inventoryType));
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
                run.Do("click BottomMenu/Inventory");
                WaitFor(run, "frontEnd_inventory_menu");
                run.Do("click " + Screens + "frontEnd_inventory_menu/MenuGrid/CategoryTile(Clone)");
                WaitFor(run, "frontEnd_inventory_grid");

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
