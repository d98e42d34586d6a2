// Part of the plain stand-in for the game's server (not the real server): the factions (the
// server's "syndicates"), their members, roles and join requests, the faction routes of the
// client's route table, and what a faction change tells its members on their channels.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using MessageType = ICMPMessageType;

namespace GameServer
{
    /// <summary>
    /// One faction as the stand-in keeps it. Members hold a role of the faction role table
    /// (Blueprints/db_FactionPermissions.json); the creator is its highest role and owner.
    /// </summary>
    public sealed class FactionRecord
    {
        public string Id;
        public string Name = "";
        public string Description = "";
        public string Headline = "";
        public string Symbol = "";
        public string Language = "";
        public string RecruitmentStatus = "open";
        public string Color = "";
        public string Owner;
        public int Level = 1;
        public int XP;
        public long Created;
        /// <summary>Member id to role id, in the order they joined.</summary>
        public List<KeyValuePair<string, string>> Members = new List<KeyValuePair<string, string>>();
        /// <summary>The players who asked to join and wait for an answer.</summary>
        public List<string> Applicants = new List<string>();
        /// <summary>The members' help requests, as the faction chat carries them.</summary>
        public List<JsonObject> HelpRequests = new List<JsonObject>();

        public string RoleOf(string playerId)
        {
            return Members.Where(m => m.Key == playerId).Select(m => m.Value).FirstOrDefault();
        }

        public void SetRole(string playerId, string role)
        {
            int i = Members.FindIndex(m => m.Key == playerId);
            if (i >= 0)
                Members[i] = new KeyValuePair<string, string>(playerId, role);
        }

        public JsonObject ToJson()
        {
            return new JsonObject
            {
                ["id"] = Id, ["name"] = Name, ["description"] = Description, ["headline"] = Headline,
                ["symbol"] = Symbol, ["language"] = Language, ["recruitment_status"] = RecruitmentStatus,
                ["color"] = Color, ["owner"] = Owner, ["level"] = Level, ["xp"] = XP, ["created"] = Created,
                ["members"] = new JsonArray(Members.Select(m => (JsonNode)new JsonObject { ["id"] = m.Key, ["role"] = m.Value }).ToArray()),
                ["applicants"] = new JsonArray(Applicants.Select(a => (JsonNode)a).ToArray()),
                ["help_requests"] = new JsonArray(HelpRequests.Select(h => (JsonNode)h.DeepClone()).ToArray()),
            };
        }

        public static FactionRecord FromJson(JsonObject o)
        {
            var f = new FactionRecord
            {
                Id = Json.Str(o, "id"), Name = Json.Str(o, "name") ?? "", Description = Json.Str(o, "description") ?? "",
                Headline = Json.Str(o, "headline") ?? "", Symbol = Json.Str(o, "symbol") ?? "", Language = Json.Str(o, "language") ?? "",
                RecruitmentStatus = Json.Str(o, "recruitment_status") ?? "open", Color = Json.Str(o, "color") ?? "",
                Owner = Json.Str(o, "owner"), Level = (int)Json.Long(o, "level"), XP = (int)Json.Long(o, "xp"), Created = Json.Long(o, "created"),
                Applicants = Json.Strings(o, "applicants"),
            };
            JsonArray members = o["members"] as JsonArray;
            if (members != null)
                f.Members = members.OfType<JsonObject>().Select(m => new KeyValuePair<string, string>(Json.Str(m, "id"), Json.Str(m, "role"))).ToList();
            JsonArray help = o["help_requests"] as JsonArray;
            if (help != null)
                f.HelpRequests = help.OfType<JsonObject>().Select(h => (JsonObject)h.DeepClone()).ToList();
            return f;
        }
    }

    public sealed partial class LocalGameServer
    {
        // The client's error codes (ICMultiplayer.ErrorCodes)
        private const int ALLIANCE_EXISTS = -16;
        private const int ALLIANCE_NOT_FOUND = -18;
        private const int NO_PERMISSION = -20;
        private const int NOT_OWNER = -21;
        private const int RANK_TOO_LOW = -22;
        private const int RANK_TOO_HIGH = -23;
        private const int NOT_OPEN = -24;
        private const int ALLIANCE_FULL = -25;
        private const int OPEN_JOIN_DIRECTLY = -26;
        private const int CANNOT_KICK_SELF = -27;
        private const int HELP_EXISTS = -32;
        private const int IN_ANOTHER_ALLIANCE = -37;
        private const int CANNOT_KICK_LEADER = -38;
        private const int LEADER_CANNOT_LEAVE = -39;

        private const string SOFT_CURRENCY = "SoftCurrency";

        private readonly List<FactionRecord> factions = new List<FactionRecord>();
        private int nextFaction = 1;
        private List<JsonObject> roleTable;

        #region Test hooks

        /// <summary>How many members a faction takes.</summary>
        public int FactionMemberLimit { get; set; } = 30;

        /// <summary>A copy of the factions kept.</summary>
        public List<FactionRecord> Factions
        {
            get { lock (gate) { return factions.ToList(); } }
        }

        #endregion

        private void AddAllianceRoutes()
        {
            Route("ic_syndicate/create_syndicate/", CreateFaction);
            Route("ic_syndicate/get_player_syndicate/", r =>
            {
                FactionRecord f = FactionOf(r.Player);
                if (f == null)
                    return Reply(Msg(MessageType.GET_PLAYER_ALLIANCE, ALLIANCE_NOT_FOUND));
                // Then the members' power, one id and power after another, for the screens to redraw.
                JsonArray power = Msg(MessageType.UPDATE_ALLIANCE_DATA, 0, f.Id, "power", "0");
                foreach (KeyValuePair<string, string> m in f.Members)
                {
                    power.Add(m.Key);
                    power.Add(0);
                }
                return Reply(Msg(MessageType.GET_PLAYER_ALLIANCE, 0, FactionText(f)), power);
            });
            Route("ic_syndicate/get_open_syndicates/", r => Reply(Msg(MessageType.GET_OPEN_ALLIANCES, 0, FactionList(f => f.RecruitmentStatus != "closed"))));
            Route("ic_syndicate/get_open_syndicates_by_name/", r =>
            {
                string name = (r.Param("name") ?? "").ToLowerInvariant();
                return Reply(Msg(MessageType.GET_OPEN_ALLIANCES_BY_NAME, 0, FactionList(f => f.RecruitmentStatus != "closed" && f.Name.ToLowerInvariant().Contains(name))));
            });
            Route("ic_syndicate/get_other_syndicates/", r =>
            {
                List<string> names = Json.Strings(r.BodyJson, "names").Select(n => n.ToLowerInvariant()).ToList();
                return Reply(Msg(MessageType.GET_OTHER_ALLIANCES, 0, FactionList(f => names.Contains(f.Name.ToLowerInvariant()))));
            });
            Route("ic_syndicate/join_syndicate/", JoinFaction);
            Route("ic_syndicate/apply_to_syndicate/", ApplyToFaction);
            Route("ic_syndicate/revoke_application/", r =>
            {
                FactionRecord f = FindFaction(r.Param("syndicate_id"));
                if (f == null || !f.Applicants.Remove(r.Player.PlayerId))
                    return Reply(Msg(MessageType.REVOKE_APPLICATION_TO_ALLIANCE_SENT, ALLIANCE_NOT_FOUND));
                Notify(f, Msg(MessageType.REVOKE_APPLICATION_TO_ALLIANCE_RECEIVED, 0, f.Id, r.Player.PlayerId));
                PublishChat(f, r.Player, "RequestRevoked", "");
                return Reply(Msg(MessageType.REVOKE_APPLICATION_TO_ALLIANCE_SENT, 0, f.Id, r.Player.PlayerId));
            });
            Route("ic_syndicate/leave_syndicate/", LeaveFaction);
            Route("ic_syndicate/transfer_leadership/", r =>
            {
                FactionRecord f = FactionOf(r.Player);
                string newLeader = r.Param("new_leader_id");
                if (f == null || f.Id != r.Param("syndicate_id"))
                    return Reply(Msg(MessageType.TRANSFER_LEADERSHIP, ALLIANCE_NOT_FOUND));
                if (f.Owner != r.Player.PlayerId)
                    return Reply(Msg(MessageType.TRANSFER_LEADERSHIP, NOT_OWNER));
                if (f.RoleOf(newLeader) == null)
                    return Reply(Msg(MessageType.TRANSFER_LEADERSHIP, INVALID_INPUT));
                return Reply(TransferLeadership(f, r.Player, newLeader));
            });
            Route("ic_syndicate/kick_member/", KickMember);
            foreach (string route in new[] { "ic_syndicate/promote_syndicate_member/", "ic_syndicate/demote_syndicate_member/" })
                Route(route, r => SetMemberRank(r, false));
            foreach (string route in new[] { "ic_syndicate/r12/promote_syndicate_member/", "ic_syndicate/r12/demote_syndicate_member/" })
                Route(route, r => SetMemberRank(r, true));
            Route("ic_syndicate/set_syndicate_description/", r => SetFactionValue(r, "description", "EditFactionDetails"));
            Route("ic_syndicate/set_syndicate_headline/", r => SetFactionValue(r, "headline", "EditFactionDetails"));
            Route("ic_syndicate/set_syndicate_symbol/", r => SetFactionValue(r, "symbol", "EditFactionDetails"));
            Route("ic_syndicate/set_syndicate_recruitment_status/", r => SetFactionValue(r, "recruitment_status", "EditFactionStatus"));
            Route("wp_healtask/request_heal/", RequestHelp);
        }

        /// <summary>The messages that tell a client its faction (none without one): the profile's reply carries them.</summary>
        private JsonArray[] PlayerFactionMessages(PlayerRecord p)
        {
            FactionRecord f = FactionOf(p);
            return f == null ? new JsonArray[0] : new[] { Msg(MessageType.GET_PLAYER_ALLIANCE, 0, FactionText(f)) };
        }

        #region Routes

        /// <summary>
        /// Body {"name", "display_name", "description", "headline", "symbol", "language",
        /// "recruitment_status", "color"}: a new faction led by the player, for AllianceCreateCost
        /// soft currency. A blank name is INVALID_INPUT, a name in use ALLIANCE_EXISTS.
        /// </summary>
        private ServerReply CreateFaction(ServerRequest r)
        {
            string name = (r.Param("display_name") ?? r.Param("name") ?? "").Trim();
            if (name.Length == 0)
                return Reply(Msg(MessageType.ALLIANCE_CREATED, INVALID_INPUT));
            if (FactionOf(r.Player) != null)
                return Reply(Msg(MessageType.ALLIANCE_CREATED, IN_ANOTHER_ALLIANCE));
            if (factions.Any(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)))
                return Reply(Msg(MessageType.ALLIANCE_CREATED, ALLIANCE_EXISTS));
            int cost = (int)MiscParam("AllianceCreateCost", 12000);
            int have;
            r.Player.Currencies.TryGetValue(SOFT_CURRENCY, out have);
            if (have < cost)
                return Reply(Msg(MessageType.ALLIANCE_CREATED, NOT_ENOUGH_RESOURCES));
            r.Player.Currencies[SOFT_CURRENCY] = have - cost;

            string status = r.Param("recruitment_status");
            var f = new FactionRecord
            {
                Id = NewFactionId(), Name = name, Description = r.Param("description") ?? "", Headline = r.Param("headline") ?? "",
                Symbol = r.Param("symbol") ?? "", Language = r.Param("language") ?? "", Color = r.Param("color") ?? "",
                RecruitmentStatus = status == "closed" || status == "request_only" ? status : "open",
                Owner = r.Player.PlayerId, Created = Now(),
            };
            f.Members.Add(new KeyValuePair<string, string>(r.Player.PlayerId, HighestRole()));
            factions.Add(f);
            PublishChat(f, r.Player, "Management", "!!FACTION_SYS_MES_CREATED");
            // The cost first: the client saves as soon as it takes the faction in.
            return Reply(Msg(MessageType.GET_CURRENCY, 0, new JsonArray(SOFT_CURRENCY, have - cost)),
                Msg(MessageType.ALLIANCE_CREATED, 0, FactionText(f), f.Created));
        }

        /// <summary>
        /// Body {"syndicate_id"}: joins an open faction. One that is not open is NOT_OPEN, a full one
        /// ALLIANCE_FULL; a player in a faction is IN_ANOTHER_ALLIANCE. The reply is the join, then
        /// the faction; its members hear of the new one.
        /// </summary>
        private ServerReply JoinFaction(ServerRequest r)
        {
            FactionRecord f = FindFaction(r.Param("syndicate_id"));
            int refusal = f == null ? ALLIANCE_NOT_FOUND : FactionOf(r.Player) != null ? IN_ANOTHER_ALLIANCE
                : f.RecruitmentStatus != "open" ? NOT_OPEN : f.Members.Count >= FactionMemberLimit ? ALLIANCE_FULL : 0;
            if (refusal != 0)
                return Reply(Msg(MessageType.JOIN_ALLIANCE, refusal));
            AddMember(f, r.Player);
            return Reply(Msg(MessageType.JOIN_ALLIANCE, 0, f.Id, f.Name), Msg(MessageType.GET_PLAYER_ALLIANCE, 0, FactionText(f)));
        }

        /// <summary>Body {"syndicate_id", "message"}: asks a faction that takes requests to let the player in.</summary>
        private ServerReply ApplyToFaction(ServerRequest r)
        {
            FactionRecord f = FindFaction(r.Param("syndicate_id"));
            int refusal = f == null ? ALLIANCE_NOT_FOUND : FactionOf(r.Player) != null ? IN_ANOTHER_ALLIANCE
                : f.RecruitmentStatus == "open" ? OPEN_JOIN_DIRECTLY : f.RecruitmentStatus != "request_only" ? NOT_OPEN
                : f.Members.Count >= FactionMemberLimit ? ALLIANCE_FULL : 0;
            if (refusal != 0)
                return Reply(Msg(MessageType.APPLY_TO_ALLIANCE_SENT, refusal));
            if (!f.Applicants.Contains(r.Player.PlayerId))
            {
                f.Applicants.Add(r.Player.PlayerId);
                Notify(f, Msg(MessageType.APPLY_TO_ALLIANCE_RECEIVED, 0, f.Id, r.Player.PlayerId));
                PublishChat(f, r.Player, "Request", r.Param("message") ?? "");
            }
            return Reply(Msg(MessageType.APPLY_TO_ALLIANCE_SENT, 0, f.Id, r.Param("message") ?? ""));
        }

        /// <summary>
        /// Body {"syndicate_id"(, "new_leader_id")}: the player leaves. The owner of a faction with
        /// other members hands it to new_leader_id first (without one: LEADER_CANNOT_LEAVE); the
        /// last member's leave ends the faction.
        /// </summary>
        private ServerReply LeaveFaction(ServerRequest r)
        {
            FactionRecord f = FactionOf(r.Player);
            if (f == null || f.Id != r.Param("syndicate_id"))
                return Reply(Msg(MessageType.LEAVE_ALLIANCE, ALLIANCE_NOT_FOUND));
            var messages = new List<JsonArray>();
            if (f.Owner == r.Player.PlayerId && f.Members.Count > 1)
            {
                string next = r.Param("new_leader_id");
                if (string.IsNullOrEmpty(next) || next == r.Player.PlayerId || f.RoleOf(next) == null)
                    return Reply(Msg(MessageType.LEAVE_ALLIANCE, LEADER_CANNOT_LEAVE));
                messages.Add(TransferLeadership(f, r.Player, next));
            }
            RemoveMember(f, r.Player, false, null);
            messages.Add(Msg(MessageType.LEAVE_ALLIANCE, 0, f.Id));
            messages.Add(NoFaction());
            return Reply(messages.ToArray());
        }

        /// <summary>Body {"syndicate_id", "member_id"}: puts out a member of a lower role.</summary>
        private ServerReply KickMember(ServerRequest r)
        {
            FactionRecord f = FactionOf(r.Player);
            string target = r.Param("member_id");
            if (f == null || f.Id != r.Param("syndicate_id") || f.RoleOf(target) == null)
                return Reply(Msg(MessageType.KICK_ALLIANCE_MEMBER, ALLIANCE_NOT_FOUND));
            int refusal = target == r.Player.PlayerId ? CANNOT_KICK_SELF : target == f.Owner ? CANNOT_KICK_LEADER
                : RankOf(f.RoleOf(r.Player.PlayerId)) <= RankOf(f.RoleOf(target)) ? NO_PERMISSION : 0;
            if (refusal != 0)
                return Reply(Msg(MessageType.KICK_ALLIANCE_MEMBER, refusal));
            RemoveMember(f, Need(target), true, r.Player);
            Publish("user_" + target, NoFaction().ToJsonString());
            return Reply(Msg(MessageType.KICK_ALLIANCE_MEMBER, 0, f.Id, f.Id, target));
        }

        /// <summary>
        /// Body {"syndicate_id", "member_id", "rank"}: gives a member the role of that rank. The
        /// player must rank above the member (RANK_TOO_LOW) and above the rank given
        /// (RANK_TOO_HIGH). The r12 routes answer with the role's id, the older ones with its rank.
        /// </summary>
        private ServerReply SetMemberRank(ServerRequest r, bool byRole)
        {
            FactionRecord f = FactionOf(r.Player);
            string target = r.Param("member_id");
            string role = RoleOfRank((int)Json.Long(r.BodyJson, "rank"));
            if (f == null || f.Id != r.Param("syndicate_id") || f.RoleOf(target) == null || role == null)
                return Reply(Msg(MessageType.SET_MEMBER_RANK, f == null || f.RoleOf(target) == null ? ALLIANCE_NOT_FOUND : INVALID_INPUT));
            int mine = RankOf(f.RoleOf(r.Player.PlayerId));
            int refusal = mine <= RankOf(f.RoleOf(target)) ? RANK_TOO_LOW : mine <= RankOf(role) ? RANK_TOO_HIGH : 0;
            if (refusal != 0)
                return Reply(Msg(MessageType.SET_MEMBER_RANK, refusal));
            bool promoted = RankOf(role) > RankOf(f.RoleOf(target));
            f.SetRole(target, role);
            JsonArray message = Msg(MessageType.SET_MEMBER_RANK, 0, target, byRole ? (JsonNode)role : RankOf(role));
            Notify(f, message);
            PublishChat(f, Need(target), "Management", promoted ? "!!FACTION_SYS_MES_PROMOTED" : "!!FACTION_SYS_MES_DEOMOTED",
                new JsonObject { ["new_rank"] = role, ["by"] = NameOf(r.Player) });
            return Reply((JsonArray)message.DeepClone());
        }

        /// <summary>Body {"syndicate_id", property}: changes one of the faction's texts, for a role that may.</summary>
        private ServerReply SetFactionValue(ServerRequest r, string property, string permission)
        {
            FactionRecord f = FactionOf(r.Player);
            if (f == null || f.Id != r.Param("syndicate_id"))
                return Reply(Msg(MessageType.UPDATE_ALLIANCE_DATA, ALLIANCE_NOT_FOUND));
            JsonObject role = RoleRow(f.RoleOf(r.Player.PlayerId));
            if (role == null || !Json.Bool(role, permission))
                return Reply(Msg(MessageType.UPDATE_ALLIANCE_DATA, NO_PERMISSION));
            string value = r.Param(property) ?? "";
            if (property == "recruitment_status" && value != "open" && value != "closed" && value != "request_only")
                return Reply(Msg(MessageType.UPDATE_ALLIANCE_DATA, INVALID_INPUT));
            if (property == "description") f.Description = value;
            else if (property == "headline") f.Headline = value;
            else if (property == "symbol") f.Symbol = value;
            else f.RecruitmentStatus = value;
            JsonArray message = Msg(MessageType.UPDATE_ALLIANCE_DATA, 0, f.Id, property, value);
            Notify(f, message);
            return Reply((JsonArray)message.DeepClone());
        }

        /// <summary>
        /// Body {"wrestler_id"}: asks the faction's members to help an injured wrestler of the
        /// player's heal; the request goes in the faction chat and lasts until the wrestler's
        /// injury ends. One request a wrestler at a time, and at most HelpCount (the game's
        /// parameter table) at once; a player with no faction or no such injured wrestler is
        /// refused.
        /// </summary>
        private ServerReply RequestHelp(ServerRequest r)
        {
            FactionRecord f = FactionOf(r.Player);
            string wrestlerId = r.Param("wrestler_id") ?? "";
            JsonObject wrestler = r.Player.Wrestlers.FirstOrDefault(w => Json.Str(w, "ID") == wrestlerId);
            long now = Now();
            long recovery = wrestler == null ? 0 : Json.Long(wrestler, "hp_time");
            List<JsonObject> open = f == null ? null : f.HelpRequests.Where(h => Json.Str(h, "UserId") == r.Player.PlayerId
                && Json.Long(h, "timeExpire") > now && Json.Long(h, "progressCurrent") < Json.Long(h, "progressMax")).ToList();
            int refusal = f == null ? ALLIANCE_NOT_FOUND : wrestler == null || wrestler["hp"] == null || Json.Long(wrestler, "hp") > 0 || recovery <= now ? INVALID_INPUT
                : open.Any(h => Json.Str(h, "wrestlerId") == wrestlerId) || open.Count >= MiscParam("HelpCount", 0) ? HELP_EXISTS : 0;
            if (refusal != 0)
                return Reply(Msg(MessageType.HEAL_REQUEST_SENT, refusal));
            var help = new JsonObject
            {
                ["UserId"] = r.Player.PlayerId, ["playerName"] = NameOf(r.Player), ["wrestlerId"] = wrestlerId, ["timeSubmission"] = now,
                ["timeExpire"] = recovery, ["progressCurrent"] = 0, ["progressMax"] = Math.Max(1, f.Members.Count - 1),
            };
            f.HelpRequests.Add(help);
            Publish("Chat" + f.Id, Msg(MessageType.GET_HEAL_REQUEST, 0, help.DeepClone()).ToJsonString());
            return Reply(Msg(MessageType.HEAL_REQUEST_SENT, 0, wrestlerId));
        }

        #endregion

        #region Members

        /// <summary>Tells a player it has no faction now (its standing with an empty faction id).</summary>
        private static JsonArray NoFaction()
        {
            return Msg(MessageType.UPDATE_PLAYER_ALLIANCE_DATA, 0, "", "", "", "[]", "[]", "[]");
        }

        /// <summary>A new member's applications elsewhere end with its joining.</summary>
        private void AddMember(FactionRecord f, PlayerRecord p)
        {
            foreach (FactionRecord other in factions)
                other.Applicants.Remove(p.PlayerId);
            f.Members.Add(new KeyValuePair<string, string>(p.PlayerId, LowestRole()));
            Notify(f, Msg(MessageType.ADD_ALLIANCE_MEMBER, 0, f.Id, p.PlayerId, NameOf(p), "", 0));
            PublishChat(f, p, "Management", "!!FACTION_SYS_MES_JOINED");
        }

        /// <summary>Takes the member out (kicked: by), telling the members; the last one's leave ends the faction.</summary>
        private void RemoveMember(FactionRecord f, PlayerRecord p, bool kicked, PlayerRecord by)
        {
            f.Members.RemoveAll(m => m.Key == p.PlayerId);
            Notify(f, Msg(MessageType.REMOVE_ALLIANCE_MEMBER, 0, f.Id, NameOf(p), p.PlayerId, kicked, 0));
            if (kicked)
                PublishChat(f, p, "Management", "!!FACTION_SYS_MES_KICKED", new JsonObject { ["by"] = NameOf(by) });
            else
                PublishChat(f, p, "Management", "!!FACTION_SYS_MES_LEFT");
            if (f.Members.Count == 0)
                factions.Remove(f);
        }

        /// <summary>The owner's role goes to the new leader; the old one steps a rank down.</summary>
        private JsonArray TransferLeadership(FactionRecord f, PlayerRecord owner, string newLeader)
        {
            string highest = HighestRole();
            f.SetRole(newLeader, highest);
            f.SetRole(owner.PlayerId, RoleBelow(highest));
            f.Owner = newLeader;
            JsonArray message = Msg(MessageType.TRANSFER_LEADERSHIP, 0, f.Id, owner.PlayerId, newLeader);
            Notify(f, message);
            PublishChat(f, Need(newLeader), "Management", "!!FACTION_SYS_MES_TRANSFER", new JsonObject { ["by"] = NameOf(owner) });
            return (JsonArray)message.DeepClone();
        }

        private FactionRecord FactionOf(PlayerRecord p)
        {
            return factions.FirstOrDefault(f => f.RoleOf(p.PlayerId) != null);
        }

        private FactionRecord FindFaction(string id)
        {
            return factions.FirstOrDefault(f => f.Id == id);
        }

        private string NewFactionId()
        {
            string id;
            do
            {
                id = "f" + (nextFaction++).ToString("D5");
            } while (factions.Any(f => f.Id == id));
            return id;
        }

        /// <summary>The name the player goes by: the one it chose in the game, else its account's.</summary>
        private static string NameOf(PlayerRecord p)
        {
            if (p == null)
                return "";
            JsonObject save = Json.TryParseObject(p.Save);
            string chosen = Json.Str(save == null ? null : save["PlayerData"] as JsonObject, "MultiplayerPlayerName");
            return !string.IsNullOrEmpty(chosen) ? chosen : !string.IsNullOrEmpty(p.PlayerName) ? p.PlayerName : p.PlayerId;
        }

        #endregion

        #region Roles (the client's faction role table)

        private List<JsonObject> Roles()
        {
            return roleTable ?? (roleTable = Table("FactionPermissions").OrderBy(o => Json.Long(o, "FactionRank")).ToList());
        }

        private JsonObject RoleRow(string role)
        {
            return Roles().FirstOrDefault(o => Json.Str(o, "ID") == role);
        }

        private int RankOf(string role)
        {
            JsonObject row = RoleRow(role);
            return row == null ? 0 : (int)Json.Long(row, "FactionRank");
        }

        private string RoleOfRank(int rank)
        {
            return Roles().Where(o => Json.Long(o, "FactionRank") == rank).Select(o => Json.Str(o, "ID")).FirstOrDefault();
        }

        private string HighestRole() { return Json.Str(Roles().LastOrDefault(), "ID") ?? "Leader"; }

        private string LowestRole() { return Json.Str(Roles().FirstOrDefault(), "ID") ?? "Recruit"; }

        private string RoleBelow(string role)
        {
            int i = Roles().FindIndex(o => Json.Str(o, "ID") == role);
            return i > 0 ? Json.Str(Roles()[i - 1], "ID") : LowestRole();
        }


        #endregion

        #region What clients are told

        /// <summary>
        /// The faction as the client reads it (the JSON text of an object with "syndicate_" keys),
        /// with its members' objects.
        /// </summary>
        private string FactionText(FactionRecord f)
        {
            return FactionObject(f).ToJsonString();
        }

        private JsonObject FactionObject(FactionRecord f)
        {
            var members = new JsonArray();
            foreach (KeyValuePair<string, string> m in f.Members)
            {
                PlayerRecord p = players.FirstOrDefault(x => x.PlayerId == m.Key);
                members.Add(new JsonObject { ["id"] = m.Key, ["name"] = NameOf(p), ["role"] = m.Value, ["rank"] = RankOf(m.Value), ["level"] = 1, ["power"] = 0 });
            }
            return new JsonObject
            {
                ["syndicate_id"] = f.Id, ["syndicate_name"] = f.Name, ["syndicate_display_name"] = f.Name,
                ["syndicate_description"] = f.Description, ["syndicate_headline"] = f.Headline, ["syndicate_symbol"] = f.Symbol,
                ["syndicate_language"] = f.Language, ["syndicate_color"] = f.Color, ["syndicate_recruitment_status"] = f.RecruitmentStatus,
                ["syndicate_owner"] = f.Owner, ["syndicate_level"] = f.Level, ["syndicate_xp"] = f.XP,
                ["syndicate_member_count"] = f.Members.Count, ["syndicate_max_member_count"] = FactionMemberLimit,
                ["syndicate_members"] = members,
            };
        }

        /// <summary>The JSON text of a list of the factions that pass the filter ("[]" for none).</summary>
        private string FactionList(Func<FactionRecord, bool> filter)
        {
            return new JsonArray(factions.Where(filter).Select(f => (JsonNode)FactionObject(f)).ToArray()).ToJsonString();
        }

        /// <summary>Tells the faction's members (on the faction's own channel, named by its id).</summary>
        private void Notify(FactionRecord f, JsonArray message)
        {
            Publish(f.Id, message.ToJsonString());
        }

        /// <summary>Puts an entry in the faction's chat ("Chat" + its id), as the client's chat entries are written.</summary>
        private void PublishChat(FactionRecord f, PlayerRecord about, string type, string message, JsonObject customData = null)
        {
            var entry = new JsonObject
            {
                ["UDID"] = about.PlayerId, ["UserName"] = NameOf(about), ["Message"] = message, ["TargetAlliance"] = f.Name,
                ["TeamID"] = "", ["TimestampSubmissionMS"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), ["Type"] = type,
            };
            if (customData != null)
                entry["CustomData"] = customData;
            Publish("Chat" + f.Id, entry.ToJsonString());
        }

        #endregion

        #region Kept between runs

        private JsonArray FactionsToJson()
        {
            return new JsonArray(factions.Select(f => (JsonNode)f.ToJson()).ToArray());
        }

        private void LoadFactions(JsonArray list)
        {
            if (list == null)
                return;
            foreach (JsonObject o in list.OfType<JsonObject>())
                factions.Add(FactionRecord.FromJson(o));
            nextFaction = factions.Count + 1;
        }

        /// <summary>The chat channels' messages (the players' own push channels are not kept).</summary>
        private JsonObject ChannelsToJson()
        {
            var o = new JsonObject();
            foreach (KeyValuePair<string, List<JsonObject>> c in channels.Where(c => !c.Key.StartsWith("user_", StringComparison.Ordinal)))
                o[c.Key] = new JsonArray(c.Value.Select(m => (JsonNode)m.DeepClone()).ToArray());
            return o;
        }

        private void LoadChannels(JsonObject o)
        {
            if (o == null)
                return;
            foreach (KeyValuePair<string, JsonNode> c in o)
            {
                List<JsonObject> list = (c.Value as JsonArray ?? new JsonArray()).OfType<JsonObject>().Select(m => (JsonObject)m.DeepClone()).ToList();
                channels[c.Key] = list;
                if (list.Count > 0)
                    lastTimetoken = Math.Max(lastTimetoken, Json.Long(list[list.Count - 1], "timetoken"));
            }
        }

        #endregion
    }
}
