// Part of the plain stand-in for the game's server (not the real server): the inventory and gacha
// routes (the gachas running, opening packs and grab bags, the daily tokens), drawn from the game's
// own tables.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using MessageType = ICMPMessageType;

namespace GameServer
{
    public sealed partial class LocalGameServer
    {
        /// <summary>The draws' random numbers; a test may seed it.</summary>
        public Random GachaRandom { get; set; } = new Random();

        private void AddInventoryRoutes()
        {
            Route("wp_gacha/r7/get_gacha_details/", r => Reply(Msg(MessageType.GET_GACHA_DETAILS, 0,
                new JsonArray(RunningGachas().Select(e => (JsonNode)new JsonObject { ["id"] = Json.Str(e, "ID") }).ToArray()))));
            Route("wp_gacha/r7/open_gacha/", OpenGacha);
            Route("wp_userdata/get_daily_gacha_token/", r => DailyToken(r, MessageType.GET_DAILY_GACHA_TOKEN, ref r.Player.LastDailyGachaToken, "DailyGachaToken"));
            Route("wp_userdata/r21/get_daily_bag_token/", r => DailyToken(r, MessageType.GET_DAILY_BAG_TOKEN, ref r.Player.LastDailyBagToken, null));
            Route("wp_grabbag/open_bag/", OpenGrabBag);
        }

        /// <summary>
        /// A daily token: once a day has passed since the last, the reply is now (and the token's
        /// currency, when it has one, is granted and sent as an inventory update); else 0.
        /// </summary>
        private ServerReply DailyToken(ServerRequest r, MessageType type, ref long last, string currency)
        {
            long granted = DailyToken(ref last);
            var messages = new List<JsonArray>();
            // The update comes first: the token's handler saves the player's data.
            if (granted > 0 && currency != null)
                messages.Add(Msg(MessageType.INVENTORY_UPDATE_PARTIAL, 0, new JsonObject { [currency] = Give(r.Player, currency, 1) }));
            messages.Add(Msg(type, 0, new JsonArray(granted)));
            return Reply(messages.ToArray());
        }

        /// <summary>A table of Assets/StreamingAssets/Blueprints (db_NAME.json) as its rows; empty when missing.</summary>
        /// <summary>
        /// The gacha events whose dates (when they have any) hold now, less those whose machine a
        /// running event took over (its Machine column).
        /// </summary>
        private List<JsonObject> RunningGachas()
        {
            DateTime now = DateTime.UtcNow;
            List<JsonObject> running = Table("GachaEvent").OfType<JsonObject>().Where(e => !Dated(e, "StartDate", d => now < d) && !Dated(e, "EndDate", d => now >= d)).ToList();
            var taken = new HashSet<string>(running.Select(e => Json.Str(e, "Machine") ?? ""));
            return running.Where(e => !taken.Contains(Json.Str(e, "ID"))).ToList();
        }

        private static bool Dated(JsonObject row, string column, Func<DateTime, bool> test)
        {
            DateTime date;
            return DateTime.TryParse(Json.Str(row, column), null, System.Globalization.DateTimeStyles.AdjustToUniversal, out date) && test(date);
        }

        private static double Number(JsonObject o, string key)
        {
            double d;
            return double.TryParse(Json.Str(o, key), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d) ? d : 0;
        }

        /// <summary>
        /// Body {"gacha_id", "use_token", "count", "free_count"}: a running gacha's count packs are
        /// paid with its token (its Cost each) or with the token's alternate currency (the token's
        /// AlternateCurrencyCost a token, less the discount of the pull option of that count), and
        /// count + free_count items are drawn from its pool by weight and kept for the player.
        /// The reply is one JSON text a drawn item ({"item_id", "amount", "drop_level", "balance",
        /// "is_bonus_item", "converted_to", "converted_to_amount"}). An unknown gacha or count is
        /// INVALID_INPUT; a price the player can't pay is NOT_ENOUGH_RESOURCES, and nothing changes.
        /// </summary>
        private ServerReply OpenGacha(ServerRequest r)
        {
            JsonObject gacha = RunningGachas().FirstOrDefault(e => Json.Str(e, "ID") == r.Param("gacha_id"));
            int count = (int)Json.Long(r.BodyJson, "count");
            int free = Math.Max(0, (int)Json.Long(r.BodyJson, "free_count"));
            if (gacha == null || count <= 0)
                return Reply(Msg(MessageType.OPEN_GACHA, INVALID_INPUT));

            string token = Json.Str(gacha, "Currency");
            int cost = (int)Number(gacha, "Cost") * count;
            string pay = token;
            if (!Json.Bool(r.BodyJson, "use_token"))
            {
                JsonObject tokenRow = Row("Currency", token);
                pay = Json.Str(tokenRow, "AlternateCurrency");
                int option = Enumerable.Range(1, 3).FirstOrDefault(i => (int)Number(gacha, "GachaPullOption" + i) == count);
                if (string.IsNullOrEmpty(pay) || option == 0)
                    return Reply(Msg(MessageType.OPEN_GACHA, INVALID_INPUT));
                int price = (int)Number(tokenRow, "AlternateCurrencyCost") * cost;
                cost = price - (int)(price * Number(gacha, "GachaPullOption" + option + "_Discount"));
            }
            int have;
            r.Player.Currencies.TryGetValue(pay, out have);
            if (have < cost)
                return Reply(Msg(MessageType.OPEN_GACHA, NOT_ENOUGH_RESOURCES));

            r.Player.Currencies[pay] = have - cost;
            var results = new JsonArray();
            for (int i = 0; i < count + free; i++)
            {
                JsonObject drawn = Draw(Json.Str(gacha, "WeightTable"));
                if (drawn == null)
                    continue;
                results.Add(GiveDrawn(r.Player, Json.Str(drawn, "Item"), Math.Max(1, (int)Number(drawn, "Amount"))));
            }
            return Reply(Msg(MessageType.OPEN_GACHA, 0, results));
        }

        /// <summary>
        /// One row of the pool (a pool's rows start at its ID and go on while the ID is "^"),
        /// picked by weight; a row naming another pool draws from that one.
        /// </summary>
        private JsonObject Draw(string poolId, int depth = 0)
        {
            var rows = new List<JsonObject>();
            string current = null;
            foreach (JsonObject row in Table("GachaPool").OfType<JsonObject>())
            {
                string id = Json.Str(row, "ID");
                if (id != "^")
                    current = id;
                if (current == poolId)
                    rows.Add(row);
            }
            JsonObject picked = depth > 8 ? null : Pick(rows, row => (int)Number(row, "Weight"));
            if (picked == null)
                return null;
            string item = Json.Str(picked, "Item");
            bool isPool = Table("GachaPool").OfType<JsonObject>().Any(o => Json.Str(o, "ID") == item);
            return isPool ? Draw(item, depth + 1) : picked;
        }

        /// <summary>One of the choices, each as likely as its weight (none below 0); null when no weight is above 0.</summary>
        private T Pick<T>(List<T> choices, Func<T, int> weight) where T : class
        {
            int total = choices.Sum(c => Math.Max(0, weight(c)));
            if (total <= 0)
                return null;
            int pick = GachaRandom.Next(total);
            return choices.FirstOrDefault(c => (pick -= Math.Max(0, weight(c))) < 0);
        }

        /// <summary>
        /// Body {"bag_id", "count", "buy", "cash_contract"}: count bags of the grab bag table are
        /// opened, each paid with one of its token (its Currency), or when bought with its Cost of
        /// that currency; each gives PullCountMin to PullCountMax items, each drawn from one of its
        /// Pools ("poolID:weight", gacha pools) picked by weight, and kept for the player. The new
        /// counts of the currency paid and of the currencies, posters and tokens drawn come first as
        /// an inventory update; the reply lists the items ({"bag_id", "item_id", "amount",
        /// "balance"}). An unknown bag or a count below 1 is INVALID_INPUT; a price the player can't
        /// pay is NOT_ENOUGH_RESOURCES, and nothing changes.
        /// </summary>
        private ServerReply OpenGrabBag(ServerRequest r)
        {
            string bagId = r.Param("bag_id");
            JsonObject bag = Row("GrabBag", bagId);
            int count = (int)Json.Long(r.BodyJson, "count");
            if (bag == null || count <= 0)
                return Reply(Msg(MessageType.GRABBAG_OPEN, INVALID_INPUT));
            string pay = Json.Str(bag, "Currency") ?? "";
            int cost = (Json.Bool(r.BodyJson, "buy") ? (int)Number(bag, "Cost") : 1) * count;
            int have;
            r.Player.Currencies.TryGetValue(pay, out have);
            if (pay.Length == 0 || have < cost)
                return Reply(Msg(MessageType.GRABBAG_OPEN, NOT_ENOUGH_RESOURCES));

            r.Player.Currencies[pay] = have - cost;
            var update = new JsonObject { [pay] = have - cost };
            JsonArray items = DrawBag(r.Player, bagId, count, update);
            return Reply(Msg(MessageType.INVENTORY_UPDATE_PARTIAL, 0, update), Msg(MessageType.GRABBAG_OPEN, 0, items));
        }

        /// <summary>
        /// Opens count bags of the grab bag table's row for the player (its items kept); adds the new
        /// counts of the currencies, posters and tokens drawn to update and returns the items.
        /// </summary>
        private JsonArray DrawBag(PlayerRecord p, string bagId, int count, JsonObject update)
        {
            JsonObject bag = Row("GrabBag", bagId);
            var items = new JsonArray();
            List<string[]> pools = (Json.Str(bag, "Pools") ?? "").Split(',').Select(x => x.Split(':')).Where(x => x[0].Trim().Length > 0).ToList();
            int min = Math.Max(0, (int)Number(bag, "PullCountMin"));
            int max = Math.Max(min, (int)Number(bag, "PullCountMax"));
            for (int opened = 0; opened < count; opened++)
            {
                for (int pull = GachaRandom.Next(min, max + 1); pull > 0; pull--)
                {
                    string[] pool = Pick(pools, x => x.Length > 1 ? int.Parse(x[1].Trim()) : 1);
                    JsonObject drawn = pool == null ? null : Draw(pool[0].Trim());
                    if (drawn == null)
                        continue;
                    string item = Json.Str(drawn, "Item");
                    int amount = Math.Max(1, (int)Number(drawn, "Amount"));
                    int balance = Give(p, item, amount);
                    if (!p.Items.ContainsKey(item))
                        update[item] = balance;
                    items.Add(new JsonObject { ["bag_id"] = bagId, ["item_id"] = item, ["amount"] = amount, ["balance"] = balance });
                }
            }
            return items;
        }

        /// <summary>
        /// Gives the player an item drawn or won (Give), as the JSON text the client reads such an
        /// item from: {"item_id", "amount", "drop_level", "balance", "is_bonus_item",
        /// "converted_to", "converted_to_amount"}.
        /// </summary>
        private string GiveDrawn(PlayerRecord p, string item, int amount)
        {
            return new JsonObject
            {
                ["item_id"] = item,
                ["amount"] = amount,
                ["drop_level"] = -1,
                ["balance"] = Give(p, item, amount),
                ["is_bonus_item"] = false,
                ["converted_to"] = "",
                ["converted_to_amount"] = 0,
            }.ToJsonString();
        }

        /// <summary>Adds amount of an item to the player's currencies, posters, tokens or other items; returns the new count.</summary>
        private int Give(PlayerRecord p, string item, int amount)
        {
            Dictionary<string, int> into = Row("Currency", item) != null ? p.Currencies
                : Row("Poster", item) != null ? p.Posters
                : Row("Token", item) != null ? p.Tokens
                : p.Items;
            int have;
            into.TryGetValue(item, out have);
            into[item] = have + amount;
            return have + amount;
        }
    }
}
