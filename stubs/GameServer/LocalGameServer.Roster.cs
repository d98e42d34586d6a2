// Part of the plain stand-in for the game's server (not the real server): the roster's operations,
// a wrestler's level-up, evolution, saved state and moves, and the player's posters, priced from
// the game's data tables (StreamingAssets/Blueprints under the files folder).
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
        private const string SoftCurrency = "SoftCurrency";

        private void AddRosterRoutes()
        {
            Route("wp_superstars/superstar/level_up/", LevelUp);
            Route("wp_superstars/superstar/evo/", Evolve);
            Route("ic_multiplayer/superstar/update/", UpdateWrestler);
            Route("wp_superstars/superstar/assign_active_moves/", AssignMoves);
            Route("wp_userdata/add_user_posters/", r =>
            {
                string posterId = r.Param("poster_id") ?? "";
                int have;
                r.Player.Posters.TryGetValue(posterId, out have);
                r.Player.Posters[posterId] = Math.Max(0, have + (int)Json.Long(r.BodyJson, "amount"));
                return Reply(Msg(MessageType.ADD_POSTERS, 0, new JsonArray(posterId, r.Player.Posters[posterId])));
            });
        }

        /// <summary>
        /// Body {"wrestler_id", "level"}: raises the wrestler that many levels (to its row's max
        /// level at most), for the XP the levels need, paid one soft currency a point. The reply is
        /// the wrestler, then the soft currency left; a wrestler at its max level, or one the player
        /// can't pay for, is refused with NOT_ENOUGH_RESOURCES.
        /// </summary>
        private ServerReply LevelUp(ServerRequest r)
        {
            JsonObject wrestler = OwnedWrestler(r.Player, r.Param("wrestler_id"));
            JsonObject form = wrestler == null ? null : Row("Wrestler", Json.Str(wrestler, "ID"));
            if (form == null)
                return Reply(Msg(MessageType.LEVEL_UP_WRESTLER, NOT_ENOUGH_RESOURCES));
            int[] xpTable = Numbers(Json.Str(Row("XPTable", Json.Str(form, "a6")), "XP"));
            int maxLevel = Math.Min((int)Json.Long(form, "a7"), xpTable.Length);
            int xp = (int)Json.Long(wrestler, "xp");
            int level = Math.Max(1, xpTable.Count(needed => xp >= needed));
            int target = Math.Min(maxLevel, level + Math.Max(1, (int)Json.Long(r.BodyJson, "level")));
            int cost = target > level ? xpTable[target - 1] - xp : 0;
            if (cost <= 0 || !Pay(r.Player, SoftCurrency, cost))
                return Reply(Msg(MessageType.LEVEL_UP_WRESTLER, NOT_ENOUGH_RESOURCES));
            wrestler["xp"] = xpTable[target - 1];
            return Reply(Msg(MessageType.LEVEL_UP_WRESTLER, 0, wrestler.DeepClone()), Holdings(r.Player, SoftCurrency));
        }

        /// <summary>
        /// Body {"wrestler_id"}: awakens the wrestler to its group's next tier, or from Gold evolves
        /// it to the next rarity's Bronze, keeping its progress. It costs the row's evolution price
        /// in soft currency (EvoParams "EvoCost_{rarity}Star_{tier}") and the tokens of its
        /// evolution row (EvoTable). The reply is the new wrestler, then what the player has left; a
        /// wrestler with no next row, or one the player can't pay for, is refused with
        /// NOT_ENOUGH_RESOURCES.
        /// </summary>
        private ServerReply Evolve(ServerRequest r)
        {
            JsonObject wrestler = OwnedWrestler(r.Player, r.Param("wrestler_id"));
            JsonObject form = wrestler == null ? null : Row("Wrestler", Json.Str(wrestler, "ID"));
            JsonObject next = form == null ? null : NextForm(form);
            if (next == null)
                return Reply(Msg(MessageType.EVO_WRESTLER, NOT_ENOUGH_RESOURCES));
            var costs = new Dictionary<string, int>();
            JsonObject price = Table("EvoParams").OfType<JsonObject>().FirstOrDefault(p => Json.Str(p, "Parameter") == "EvoCost_" + Json.Str(form, "a0") + "Star_" + Json.Str(form, "e9"));
            costs[SoftCurrency] = price == null ? 0 : (int)Json.Long(price, "Value");
            JsonObject evo = Row("EvoTable", Json.Str(form, "e6"));
            foreach (string token in evo == null ? new string[0] : (Json.Str(evo, "MainToken") + ";" + Json.Str(evo, "SecondaryToken")).Split(';'))
            {
                string[] pair = token.Split(':');
                if (pair.Length == 2)
                    costs[pair[0].Trim()] = int.Parse(pair[1].Trim());
            }
            if (costs.Any(c => Held(r.Player, c.Key) < c.Value))
                return Reply(Msg(MessageType.EVO_WRESTLER, NOT_ENOUGH_RESOURCES));
            foreach (KeyValuePair<string, int> c in costs)
                Pay(r.Player, c.Key, c.Value);
            wrestler["ID"] = Json.Str(next, "ID");
            return Reply(Msg(MessageType.EVO_WRESTLER, 0, wrestler.DeepClone()), Holdings(r.Player, costs.Keys.ToArray()));
        }

        /// <summary>
        /// Body {"wrestler_id", "wrestler_data"} (the client's entry of the wrestler, as JSON text):
        /// the entry kept for the wrestler becomes the client's; XP, currencies and rows are not the
        /// client's to set, so its form and XP stay the server's. The reply says nothing changed ("0").
        /// </summary>
        private ServerReply UpdateWrestler(ServerRequest r)
        {
            JsonObject wrestler = OwnedWrestler(r.Player, r.Param("wrestler_id"));
            JsonObject data = Json.TryParseObject(r.Param("wrestler_data"));
            if (wrestler == null || data == null)
                return Reply(Msg(MessageType.UPDATE_WRESTLER, NOT_ENOUGH_RESOURCES));
            foreach (KeyValuePair<string, JsonNode> pair in data.ToList())
            {
                if (pair.Key != "ID" && pair.Key != "xp")
                    wrestler[pair.Key] = pair.Value == null ? null : pair.Value.DeepClone();
            }
            return Reply(Msg(MessageType.UPDATE_WRESTLER, 0, "0"));
        }

        /// <summary>
        /// Body {"wrestler_id", "moves": [move ID or "" per card slot]}: the wrestler's equipped
        /// moves, each one of its own. The reply is the wrestler.
        /// </summary>
        private ServerReply AssignMoves(ServerRequest r)
        {
            JsonObject wrestler = OwnedWrestler(r.Player, r.Param("wrestler_id"));
            JsonObject form = wrestler == null ? null : Row("Wrestler", Json.Str(wrestler, "ID"));
            List<string> moves = Json.Strings(r.BodyJson, "moves");
            if (form == null || moves.Any(m => m != "" && !Enumerable.Range(0, 10).Any(i => Json.Str(form, "c" + i) == m)))
                return Reply(Msg(MessageType.ASSIGN_MOVES, NOT_ENOUGH_RESOURCES));
            wrestler["ActiveMoves"] = new JsonArray(moves.Select(m => (JsonNode)m).ToArray());
            return Reply(Msg(MessageType.ASSIGN_MOVES, 0, wrestler.DeepClone()));
        }

        private static JsonObject OwnedWrestler(PlayerRecord p, string wrestlerId)
        {
            return p.Wrestlers.FirstOrDefault(w => Json.Str(w, "ID") == wrestlerId);
        }

        /// <summary>The row of the group's next tier (from Gold, the next rarity's Bronze), or null.</summary>
        private JsonObject NextForm(JsonObject form)
        {
            string[] tiers = { "Bronze", "Silver", "Gold" };
            int tier = Array.IndexOf(tiers, Json.Str(form, "e9"));
            long rarity = Json.Long(form, "a0");
            if (tier == tiers.Length - 1 && rarity >= Json.Long(form, "e5"))
                return null;
            string nextTier = tier == tiers.Length - 1 ? tiers[0] : tiers[tier + 1];
            long nextRarity = tier == tiers.Length - 1 ? rarity + 1 : rarity;
            return Table("Wrestler").OfType<JsonObject>().FirstOrDefault(w => Json.Str(w, "e8") == Json.Str(form, "e8")
                && Json.Str(w, "e9") == nextTier && Json.Long(w, "a0") == nextRarity);
        }

        /// <summary>What the player holds of a currency, poster or token.</summary>
        private static int Held(PlayerRecord p, string id)
        {
            int have;
            if (p.Currencies.TryGetValue(id, out have) || p.Tokens.TryGetValue(id, out have) || p.Posters.TryGetValue(id, out have))
                return have;
            return 0;
        }

        /// <summary>Takes the amount of a currency or token when the player has it; false otherwise.</summary>
        private static bool Pay(PlayerRecord p, string id, int amount)
        {
            if (Held(p, id) < amount)
                return false;
            Dictionary<string, int> from = p.Tokens.ContainsKey(id) ? p.Tokens : p.Currencies;
            from[id] = Held(p, id) - amount;
            return true;
        }

        /// <summary>An inventory update with what the player now holds of each.</summary>
        private static JsonArray Holdings(PlayerRecord p, params string[] ids)
        {
            var held = new JsonObject();
            foreach (string id in ids)
                held[id] = Held(p, id);
            return Msg(MessageType.INVENTORY_UPDATE_PARTIAL, 0, held);
        }

        private static int[] Numbers(string list)
        {
            return (list ?? "").Split(',').Where(s => s.Trim().Length > 0).Select(s => int.Parse(s.Trim())).ToArray();
        }
    }
}
