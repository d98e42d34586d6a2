// Part of the plain stand-in for the game's server (not the real server): what it keeps for one
// player, and how that is written to and read from its data file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// One player as the stand-in keeps it: the device that made it, the session token of its last
    /// login, its save (the client's own JSON text, null until it posts one), its inventory and
    /// roster, and any ban a test put on it.
    /// </summary>
    public sealed class PlayerRecord
    {
        public string PlayerId;
        public string DeviceId;
        public string AliasId;
        /// <summary>The social account (its connect id) linked to this player, if any.</summary>
        public string SocialId;
        public string PlayerName = "";
        public string AuthMethod = "device";
        public string SessionToken;
        public long SessionTokenTime;

        /// <summary>The client's save text, as posted to set_client_data; null for a new player.</summary>
        public string Save;
        public int SaveVersion;

        public Dictionary<string, int> Currencies = new Dictionary<string, int>();
        public Dictionary<string, int> Posters = new Dictionary<string, int>();
        public Dictionary<string, int> Tokens = new Dictionary<string, int>();
        /// <summary>Other items drawn from gachas (badges, skins...), by item id.</summary>
        public Dictionary<string, int> Items = new Dictionary<string, int>();
        /// <summary>Colour pools by plain colour name ("Red"); replies name them "TP_Color_Red".</summary>
        public Dictionary<string, int> ColorTP = new Dictionary<string, int>();
        public int XP;
        /// <summary>The roster: one object per wrestler, in the form the client's save keeps them.</summary>
        public List<JsonObject> Wrestlers = new List<JsonObject>();
        public JsonObject PveProgress = new JsonObject();
        public JsonArray Offers = new JsonArray();
        public string FeatureGates = "";
        public long LastDailyGachaToken;
        public long LastDailyBagToken;
        /// <summary>When each regenerating currency's timer started (Unix seconds; 0 at its maximum).</summary>
        public Dictionary<string, int> RegenStarted = new Dictionary<string, int>();
        /// <summary>How many of each offer the player bought.</summary>
        public Dictionary<string, int> OffersBought = new Dictionary<string, int>();
        /// <summary>The platform store's transactions already granted.</summary>
        public List<string> Transactions = new List<string>();
        /// <summary>Mail, notifications, missions and the daily reward (LocalGameServer.Mail.cs keeps its parts).</summary>
        public JsonObject Mail = new JsonObject();

        /// <summary>PVP: rank points (Elo), battles fought, wins attacking and defending, the win streak and fame.</summary>
        public int Elo, Battles, AttackWins, DefenseWins, WinStreak, Fame, LastMilestoneFame;
        /// <summary>The defensive line-up other players fight: the wrestlers' entries as the client sent them.</summary>
        public JsonArray Defense = new JsonArray();
        /// <summary>The PVP battles, newest first.</summary>
        public JsonArray BattleLog = new JsonArray();
        /// <summary>The opponents last offered, the match started (its opponent) and the revenge asked for.</summary>
        public List<string> OpponentsOffered = new List<string>();
        public string MatchOpponent, RevengeOpponent, RevengeId;
        /// <summary>Rules-based events: uses of each point method ("event/method"), and the milestones claimed.</summary>
        public Dictionary<string, int> EventPoints = new Dictionary<string, int>();
        public List<string> MilestonesClaimed = new List<string>();

        public bool Banned;
        /// <summary>The client's BanType number: 0 whole app, 1 tournaments, 2 chat, 3 both.</summary>
        public int BanType;
        /// <summary>Unix seconds when the ban ends; 0 for a permanent ban.</summary>
        public long BannedUntil;
        public string BanReason = "";

        public bool IsNew { get { return Save == null; } }

        /// <summary>
        /// Takes in a save the client posted: besides keeping its text, the roster, currencies,
        /// colour pools and PVE progress it carries become what the server answers with (the
        /// progress keeping what the server recorded that the save's copy lacks).
        /// </summary>
        public void TakeSave(string save)
        {
            Save = save;
            SaveVersion++;
            JsonObject root = Json.TryParseObject(save);
            if (root == null)
                return;
            JsonObject resources = root["ResourcesData"] as JsonObject;
            if (resources != null)
            {
                JsonArray wrestlers = resources["Wrestlers"] as JsonArray;
                if (wrestlers != null)
                    Wrestlers = wrestlers.OfType<JsonObject>().Select(w => (JsonObject)w.DeepClone()).ToList();
                Json.ReadCounts(resources["Currencies"] as JsonObject, Currencies);
                Json.ReadCounts(resources["ColorTP"] as JsonObject, ColorTP);
            }
            JsonObject pve = root["PVEProgressionData"] as JsonObject;
            if (pve != null)
                PveProgress = LocalGameServer.KeepPveProgress(PveProgress, (JsonObject)pve.DeepClone());
        }

        /// <summary>
        /// The save as the load-game reply hands it out: "new" when there is none, and with the
        /// ban a test set written into its PlayerData (the keys the client's player data reads).
        /// </summary>
        public string SaveForReply()
        {
            if (Save == null)
                return "new";
            if (!Banned)
                return Save;
            JsonObject root = Json.TryParseObject(Save);
            if (root == null)
                return Save;
            JsonObject playerData = root["PlayerData"] as JsonObject;
            if (playerData == null)
            {
                playerData = new JsonObject();
                root["PlayerData"] = playerData;
            }
            playerData["BanHammer"] = true;
            playerData["BanHammerType"] = BanType;
            playerData["BanHammerLength"] = BannedUntil;
            playerData["BanHammerReason"] = BanReason;
            return root.ToJsonString();
        }

        /// <summary>Clears what the tutorial reset clears: everything but the inventory.</summary>
        public void ResetFromTutorial()
        {
            Save = null;
            SaveVersion++;
            Wrestlers.Clear();
            PveProgress = new JsonObject();
            XP = 0;
        }

        public JsonObject ToJson()
        {
            var o = new JsonObject
            {
                ["player_id"] = PlayerId,
                ["device_id"] = DeviceId,
                ["alias_id"] = AliasId,
                ["social_id"] = SocialId,
                ["player_name"] = PlayerName,
                ["auth_method"] = AuthMethod,
                ["save"] = Save,
                ["save_version"] = SaveVersion,
                ["currencies"] = Json.Counts(Currencies),
                ["posters"] = Json.Counts(Posters),
                ["tokens"] = Json.Counts(Tokens),
                ["items"] = Json.Counts(Items),
                ["color_tp"] = Json.Counts(ColorTP),
                ["xp"] = XP,
                ["wrestlers"] = new JsonArray(Wrestlers.Select(w => (JsonNode)w.DeepClone()).ToArray()),
                ["pve_progress"] = PveProgress.DeepClone(),
                ["offers"] = Offers.DeepClone(),
                ["feature_gates"] = FeatureGates,
                ["last_daily_gacha_token"] = LastDailyGachaToken,
                ["last_daily_bag_token"] = LastDailyBagToken,
                ["regen_started"] = Json.Counts(RegenStarted),
                ["offers_bought"] = Json.Counts(OffersBought),
                ["transactions"] = new JsonArray(Transactions.Select(t => (JsonNode)t).ToArray()),
                ["mail"] = Mail.DeepClone(),
                ["pvp"] = new JsonObject
                {
                    ["elo"] = Elo, ["battles"] = Battles, ["atk_wins"] = AttackWins, ["def_wins"] = DefenseWins, ["win_streak"] = WinStreak,
                    ["fame"] = Fame, ["last_milestone_fame"] = LastMilestoneFame, ["defense"] = Defense.DeepClone(), ["battle_log"] = BattleLog.DeepClone(),
                    ["offered"] = new JsonArray(OpponentsOffered.Select(t => (JsonNode)t).ToArray()),
                    ["match_opponent"] = MatchOpponent, ["revenge_opponent"] = RevengeOpponent, ["revenge_id"] = RevengeId,
                    ["event_points"] = Json.Counts(EventPoints), ["milestones_claimed"] = new JsonArray(MilestonesClaimed.Select(t => (JsonNode)t).ToArray()),
                },
                ["banned"] = Banned,
                ["ban_type"] = BanType,
                ["banned_until"] = BannedUntil,
                ["ban_reason"] = BanReason,
            };
            return o;
        }

        public static PlayerRecord FromJson(JsonObject o)
        {
            var p = new PlayerRecord
            {
                PlayerId = Json.Str(o, "player_id"),
                DeviceId = Json.Str(o, "device_id"),
                AliasId = Json.Str(o, "alias_id"),
                SocialId = Json.Str(o, "social_id"),
                PlayerName = Json.Str(o, "player_name") ?? "",
                AuthMethod = Json.Str(o, "auth_method") ?? "device",
                Save = Json.Str(o, "save"),
                SaveVersion = (int)Json.Long(o, "save_version"),
                XP = (int)Json.Long(o, "xp"),
                PveProgress = o["pve_progress"] as JsonObject != null ? (JsonObject)o["pve_progress"].DeepClone() : new JsonObject(),
                Offers = o["offers"] as JsonArray != null ? (JsonArray)o["offers"].DeepClone() : new JsonArray(),
                FeatureGates = Json.Str(o, "feature_gates") ?? "",
                LastDailyGachaToken = Json.Long(o, "last_daily_gacha_token"),
                LastDailyBagToken = Json.Long(o, "last_daily_bag_token"),
                Mail = o["mail"] as JsonObject != null ? (JsonObject)o["mail"].DeepClone() : new JsonObject(),
                Banned = Json.Bool(o, "banned"),
                BanType = (int)Json.Long(o, "ban_type"),
                BannedUntil = Json.Long(o, "banned_until"),
                BanReason = Json.Str(o, "ban_reason") ?? "",
            };
            Json.ReadCounts(o["currencies"] as JsonObject, p.Currencies);
            Json.ReadCounts(o["posters"] as JsonObject, p.Posters);
            Json.ReadCounts(o["tokens"] as JsonObject, p.Tokens);
            Json.ReadCounts(o["items"] as JsonObject, p.Items);
            Json.ReadCounts(o["color_tp"] as JsonObject, p.ColorTP);
            Json.ReadCounts(o["regen_started"] as JsonObject, p.RegenStarted);
            Json.ReadCounts(o["offers_bought"] as JsonObject, p.OffersBought);
            p.Transactions = Json.Strings(o, "transactions");
            JsonObject pvp = o["pvp"] as JsonObject;
            if (pvp != null)
            {
                p.Elo = (int)Json.Long(pvp, "elo");
                p.Battles = (int)Json.Long(pvp, "battles");
                p.AttackWins = (int)Json.Long(pvp, "atk_wins");
                p.DefenseWins = (int)Json.Long(pvp, "def_wins");
                p.WinStreak = (int)Json.Long(pvp, "win_streak");
                p.Fame = (int)Json.Long(pvp, "fame");
                p.LastMilestoneFame = (int)Json.Long(pvp, "last_milestone_fame");
                p.Defense = pvp["defense"] as JsonArray != null ? (JsonArray)pvp["defense"].DeepClone() : new JsonArray();
                p.BattleLog = pvp["battle_log"] as JsonArray != null ? (JsonArray)pvp["battle_log"].DeepClone() : new JsonArray();
                p.OpponentsOffered = Json.Strings(pvp, "offered");
                p.MatchOpponent = Json.Str(pvp, "match_opponent");
                p.RevengeOpponent = Json.Str(pvp, "revenge_opponent");
                p.RevengeId = Json.Str(pvp, "revenge_id");
                Json.ReadCounts(pvp["event_points"] as JsonObject, p.EventPoints);
                p.MilestonesClaimed = Json.Strings(pvp, "milestones_claimed");
            }
            JsonArray wrestlers = o["wrestlers"] as JsonArray;
            if (wrestlers != null)
                p.Wrestlers = wrestlers.OfType<JsonObject>().Select(w => (JsonObject)w.DeepClone()).ToList();
            return p;
        }
    }
}
