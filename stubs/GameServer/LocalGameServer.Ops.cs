// Part of the plain stand-in for the game's server (not the real server): the game's operations,
// one handler per route of the client's route table (src/Multiplayer/ICUrls.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using MessageType = ICMPMessageType;

namespace GameServer
{
    /// <summary>
    /// Each operation is a POST whose JSON body carries its parameters. Its reply is
    /// {"success": true, "data": [message...]} where a message is [type, errorCode, payload...]
    /// (MessageType); an error code below 0 is a refusal. Routes the stand-in does not model yet
    /// answer their message type with NOT_SERVED.
    /// </summary>
    public sealed partial class LocalGameServer
    {
        private const int NOT_ENOUGH_RESOURCES = -11;
        private const int INVALID_INPUT = -34;

        private readonly Dictionary<string, List<JsonObject>> tables = new Dictionary<string, List<JsonObject>>();

        /// <summary>
        /// The rows of one of the game's data tables (StreamingAssets/Blueprints/db_NAME.json under
        /// FilesFolder), read once; none when it is not there.
        /// </summary>
        private List<JsonObject> Table(string name)
        {
            List<JsonObject> rows;
            if (tables.TryGetValue(name, out rows))
                return rows;
            string path = string.IsNullOrEmpty(FilesFolder) ? null : System.IO.Path.Combine(FilesFolder, "StreamingAssets", "Blueprints", "db_" + name + ".json");
            JsonArray all = path != null && System.IO.File.Exists(path) ? JsonNode.Parse(System.IO.File.ReadAllText(path)) as JsonArray : null;
            tables[name] = rows = all == null ? new List<JsonObject>() : all.OfType<JsonObject>().ToList();
            return rows;
        }

        /// <summary>The row of a data table whose ID is given, or null.</summary>
        private JsonObject Row(string table, string id)
        {
            return Table(table).FirstOrDefault(row => Json.Str(row, "ID") == id);
        }

        /// <summary>A number of the game's MiscParams table ("true" is 1); the default when it is not there.</summary>
        private double Misc(string name, double fallback)
        {
            JsonObject row = Table("MiscParams").FirstOrDefault(p => Json.Str(p, "Parameter") == name);
            string value = Json.Str(row, "Value");
            double d;
            if (value == "true" || value == "false")
                return value == "true" ? 1 : 0;
            return value != null && double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d) ? d : fallback;
        }

        /// <summary>A whole number of the game's parameter table (db_MiscParams.json), or the fallback.</summary>
        private long MiscParam(string name, long fallback)
        {
            return (long)Misc(name, fallback);
        }

        private void AddOpRoutes()
        {
            // The save
            Route("ic_multiplayer/set_client_data/", r =>
            {
                string save = r.Param("client_data");
                if (string.IsNullOrEmpty(save))
                    return ServerReply.Error(400, "no client_data");
                r.Player.TakeSave(save);
                return Reply();
            });

            // The login's fetch chain, and the merged request that answers it at once
            Route("wp_userdata/get_user_xp/", r => Reply(Msg(MessageType.GET_XP, 0, r.Player.XP)));
            Route("wp_userdata/get_all_user_posters/", r => Reply(Msg(MessageType.GET_ALL_POSTERS, 0, Json.Counts(r.Player.Posters).ToJsonString())));
            Route("wp_userdata/get_all_user_tokens/", r => Reply(Msg(MessageType.GET_ALL_TOKENS, 0, Json.Counts(r.Player.Tokens).ToJsonString())));
            Route("pve/progress/", r => Reply(Msg(MessageType.GET_PVE_PROGRESS, 0, r.Player.PveProgress.DeepClone())));
            Route("ic_multiplayer/superstars/get/", r => Reply(Msg(MessageType.GET_ALL_WRESTLERS, 0, WrestlerData(r.Player))));
            Route("wp_userdata/get_all_user_color_tp/", r => Reply(Msg(MessageType.GET_ALL_COLOR_TP, 0, Json.Counts(r.Player.ColorTP, "TP_Color_"))));
            Route("ic_multiplayer/get_player_profile/", r => Reply(new[] { Msg(MessageType.GET_PLAYER_PROFILE, 0, Profile(r.Player)) }.Concat(PlayerFactionMessages(r.Player)).ToArray()));
            Route("wp_userdata/get_user_data/", r => Reply(Msg(MessageType.GET_USER_DATA, 0,
                Json.Counts(Regenerate(r.Player)).ToJsonString(), r.Player.XP, Json.Counts(r.Player.Posters).ToJsonString(),
                Json.Counts(r.Player.Tokens).ToJsonString(), r.Player.PveProgress.DeepClone(), WrestlerData(r.Player),
                Json.Counts(r.Player.ColorTP, "TP_Color_"), RunningOffers(r.Player))));
            Route("wp_userdata/reset_user_from_tutorial/", r => { r.Player.ResetFromTutorial(); return Reply(Msg(MessageType.RESET_USER, 0)); });
            Route("ic_syndicate/migrate_syndicate_to_r12/", r => Reply(Msg(MessageType.MIGRATE_ALLIANCE_DATA, 0)));

            // Wrestlers
            Route("wp_superstars/superstar/recruit/", Recruit);

            // Daily things, notices, events, contracts
            Route("wp_cashcontract/get_player_contract_info/", r => Reply(Msg(MessageType.GET_PLAYER_CASH_CONTRACT_INFO, 0, new JsonObject())));

            // Routes the client calls whose game rules the stand-in does not model yet
            NotServed(MessageType.EXIT_FIGHT_CARD, "pve/exit_fight_card/");
            NotServed(MessageType.CLAIM_CASH_CONTRACT_REWARDS, "wp_cashcontract/claim_contract_rewards/");
        }

        private void NotServed(MessageType type, params string[] paths)
        {
            if (paths == null)
                return;
            foreach (string path in paths)
                Route(path, r => Reply(Msg(type, NOT_SERVED)));
        }

        /// <summary>One reply message: [type, errorCode, payload...].</summary>
        public static JsonArray Msg(MessageType type, int errorCode, params JsonNode[] payload)
        {
            var message = new JsonArray((int)type, errorCode);
            foreach (JsonNode node in payload)
                message.Add(node);
            return message;
        }

        private static ServerReply Reply(params JsonArray[] messages)
        {
            return ServerReply.JsonReply(200, new JsonObject { ["success"] = true, ["data"] = new JsonArray(messages.Cast<JsonNode>().ToArray()) });
        }

        private static JsonObject WrestlerData(PlayerRecord p)
        {
            var list = new JsonArray(p.Wrestlers.Select(w => (JsonNode)w.DeepClone()).ToArray());
            return new JsonObject { ["wrestler_data"] = list.ToJsonString() };
        }

        private static JsonObject Profile(PlayerRecord p)
        {
            return new JsonObject { ["user_id"] = p.PlayerId, ["player_name"] = p.PlayerName, ["xp"] = p.XP };
        }

        /// <summary>[name, amount, name, amount...] for the names asked (all when none are).</summary>
        private static JsonArray Pairs(Dictionary<string, int> counts, List<string> names)
        {
            var list = new JsonArray();
            foreach (string name in names.Count > 0 ? names : counts.Keys.ToList())
            {
                int amount;
                counts.TryGetValue(name, out amount);
                list.Add(name);
                list.Add(amount);
            }
            return list;
        }

        /// <summary>Body {"currency", "amount"}: sets or adds; the reply is [name, new amount].</summary>
        private static ServerReply ChangeCurrency(ServerRequest r, MessageType type, bool add)
        {
            string name = r.Param("currency");
            if (string.IsNullOrEmpty(name))
                return Reply(Msg(type, -34));
            int amount = (int)Json.Long(r.BodyJson, "amount");
            int have;
            r.Player.Currencies.TryGetValue(name, out have);
            int now = Math.Max(0, add ? have + amount : amount);
            r.Player.Currencies[name] = now;
            return Reply(Msg(type, 0, new JsonArray(name, now)));
        }

        /// <summary>
        /// Body {"poster_id"}: spends one of the player's posters on the wrestler it shows (the
        /// poster table's WrestlerID, unless RecruitMap says otherwise; else "Poster_X" recruits "SS_X"). The reply is the new
        /// wrestler, then the poster's new count; no such poster is NOT_ENOUGH_RESOURCES.
        /// </summary>
        private ServerReply Recruit(ServerRequest r)
        {
            string posterId = r.Param("poster_id") ?? "";
            int count;
            if (!r.Player.Posters.TryGetValue(posterId, out count) || count <= 0)
                return Reply(Msg(MessageType.RECRUIT_WRESTLER, NOT_ENOUGH_RESOURCES));
            string wrestlerId;
            if (!RecruitMap.TryGetValue(posterId, out wrestlerId))
                wrestlerId = Json.Str(Row("Poster", posterId), "WrestlerID");
            if (string.IsNullOrEmpty(wrestlerId))
                wrestlerId = posterId.StartsWith("Poster_", StringComparison.Ordinal) ? "SS_" + posterId.Substring("Poster_".Length) : posterId;

            r.Player.Posters[posterId] = count - 1;
            JsonObject wrestler = r.Player.Wrestlers.FirstOrDefault(w => Json.Str(w, "ID") == wrestlerId);
            if (wrestler == null)
            {
                wrestler = new JsonObject { ["ID"] = wrestlerId, ["xp"] = 0 };
                r.Player.Wrestlers.Add(wrestler);
            }
            return Reply(Msg(MessageType.RECRUIT_WRESTLER, 0, wrestler.DeepClone()),
                Msg(MessageType.GET_POSTERS, 0, new JsonArray(posterId, count - 1)));
        }

        private static long Now()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }

        /// <summary>A daily token: now when a day has passed since the last (and it is granted), else 0.</summary>
        private static long DailyToken(ref long last)
        {
            long now = Now();
            if (now - last < 24 * 3600)
                return 0;
            last = now;
            return now;
        }
    }
}
