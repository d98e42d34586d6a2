// Part of the plain stand-in for the game's server (not the real server): the faction feud. One
// feud runs at a time (a week from when the stand-in first serves it). A faction's members join a
// team; the team's search pairs it with another faction's team, else with the house faction of
// the tables; each member claims an opponent of the other team, and each fight's end
// scores by the feud's scoring table for the member and the faction. The brawl ends when every
// opponent is beaten, or with the feud.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using MessageType = ICMPMessageType;

namespace GameServer
{
    public sealed partial class LocalGameServer
    {
        // The client's error codes (ICMultiplayer.ErrorCodes)
        private const int FEUD_NOT_RUNNING = -2000;
        private const int INVALID_OPPONENT = -2010;
        private const int NO_BRAWL = -2020;
        private const int WRONG_BRAWL_STATE = -2030;
        private const int OPPONENT_CLAIMED = -2040;

        /// <summary>The quest a feud fight is played on (WPGame sets it for every feud match); its set loadouts make the house faction.</summary>
        private const string FEUD_QUEST = "Q_NXT_001";

        /// <summary>
        /// The feud kept: {"feud": the feud object as the client reads it, "teams": [team objects],
        /// "scores": {faction id: war score}, "member_scores": {player id: war score}, "next": the
        /// next number for a team or brawl id}.
        /// </summary>
        private JsonObject feudRecord;

        #region Test hooks

        /// <summary>Wrestlers a member fights with (the feud's one slot).</summary>
        public int FeudSlotCount { get; set; } = 3;

        /// <summary>The running feud as the client reads it (made when first asked for).</summary>
        public JsonObject Feud { get { lock (gate) { return (JsonObject)RunningFeud()["feud"].DeepClone(); } } }

        /// <summary>A faction's war score in the feud.</summary>
        public int FeudScore(string factionId)
        {
            lock (gate) { return (int)Json.Long(Section(RunningFeud(), "scores"), factionId); }
        }

        /// <summary>A copy of the player's team in the feud (the newest), or null.</summary>
        public JsonObject FeudTeamOf(string playerId)
        {
            lock (gate) { return (JsonObject)Teams().LastOrDefault(t => MemberOf(t, playerId) != null)?.DeepClone(); }
        }

        /// <summary>A copy of the team the player's newest team fights, or null.</summary>
        public JsonObject FeudOpponentsOf(string playerId)
        {
            lock (gate) { return (JsonObject)TeamById(Json.Str(FeudTeamOf(playerId), "opponent_id"))?.DeepClone(); }
        }

        /// <summary>Ends the running feud now (and with it the brawls still on).</summary>
        public void EndFeud()
        {
            lock (gate)
            {
                JsonObject feud = (JsonObject)RunningFeud()["feud"];
                feud["end_time"] = Now() - 1;
                foreach (JsonObject team in Teams().Where(t => Json.Bool(t, "is_active") && Json.Str(t, "opponent_id") != ""))
                    EndBrawl(team);
                SaveData();
            }
        }

        #endregion

        private void AddFeudRoutes()
        {
            const string feud = "wp_faction_feud/faction_feud/";
            Route(feud + "get_feud_state/", r => Reply(Msg(MessageType.FF_GET_FEUD_STATE, 0, FeudState(r.Player))));
            Route(feud + "join_team/", JoinFeudTeam);
            Route(feud + "leave_team/", LeaveFeudTeam);
            Route(feud + "join_faction_feud_matchmaker/", JoinMatchmaker);
            Route(feud + "claim_opponent/", r => ClaimOpponent(r, true));
            Route(feud + "release_opponent/", r => ClaimOpponent(r, false));
            Route(feud + "get_leaderboard/", r => Reply(Msg(MessageType.GET_FEUD_LEADERBOARD, 0, FeudLeaderboard())));
            Route(feud + "get_user_leaderboard/", r => Reply(Msg(MessageType.FF_GET_USER_LEADERBOARD, 0, MemberLeaderboard(FactionOf(r.Player)))));
        }

        /// <summary>
        /// The feud running, made from the tables when there is none: its scoring rules are the
        /// scoring table's first, its prize tiers the leaderboard table's first; a member fights with
        /// one slot of FeudSlotCount wrestlers.
        /// </summary>
        private JsonObject RunningFeud()
        {
            if (feudRecord != null)
                return feudRecord;
            long start = Now() - 3600;
            feudRecord = new JsonObject
            {
                ["feud"] = new JsonObject
                {
                    ["id"] = "FF_" + start, ["name"] = "!!NAV_TITLE_FACTION_FEUD", ["prior_time"] = start - 24 * 3600, ["start_time"] = start,
                    ["end_time"] = start + 7 * 24 * 3600, ["scoring_id"] = Json.Str(Table("FactionWarsScoring").FirstOrDefault(), "ScoringID"),
                    ["leaderboard_id"] = Json.Str(Table("FactionWarsLeaderboards").FirstOrDefault(), "LeaderboardID"), ["consumable_limit"] = 3,
                    ["slots"] = new JsonArray(new JsonObject { ["slot_count"] = FeudSlotCount }),
                },
                ["teams"] = new JsonArray(), ["scores"] = new JsonObject(), ["member_scores"] = new JsonObject(), ["next"] = 1,
            };
            return feudRecord;
        }

        private bool FeudRunning()
        {
            JsonObject feud = (JsonObject)RunningFeud()["feud"];
            return Now() >= Json.Long(feud, "start_time") && Now() < Json.Long(feud, "end_time");
        }

        private List<JsonObject> Teams()
        {
            return ((JsonArray)RunningFeud()["teams"]).OfType<JsonObject>().ToList();
        }

        private static JsonObject MemberOf(JsonObject team, string playerId)
        {
            return Members(team).FirstOrDefault(m => Json.Str(m, "user_id") == playerId);
        }

        private static List<JsonObject> Members(JsonObject team)
        {
            return team == null ? new List<JsonObject>() : ((JsonArray)team["members"]).OfType<JsonObject>().ToList();
        }

        private JsonObject TeamById(string id)
        {
            return Teams().FirstOrDefault(t => Json.Str(t, "team_id") == id);
        }

        /// <summary>The player's team still in play: waiting, searching or in a brawl.</summary>
        private JsonObject LiveTeamOf(PlayerRecord p)
        {
            return Teams().FirstOrDefault(t => MemberOf(t, p.PlayerId) != null && (Json.Bool(t, "is_active") || Json.Str(t, "opponent_id") == ""));
        }

        private static bool InBrawl(JsonObject team)
        {
            return team != null && Json.Bool(team, "is_active") && Json.Str(team, "opponent_id") != "";
        }

        private string NextFeudId(string prefix)
        {
            long n = Json.Long(RunningFeud(), "next");
            RunningFeud()["next"] = n + 1;
            return prefix + n;
        }

        /// <summary>
        /// {"feud", "team" (the player's team in play), "opponent_team", "prev_team" and
        /// "prev_opponent_team" (the player's last finished brawl), "faction_war_score",
        /// "leaderboard"}, as FactionFeudManager.ParseUnifiedUpdate reads it.
        /// </summary>
        private JsonObject FeudState(PlayerRecord p)
        {
            FactionRecord f = FactionOf(p);
            var state = new JsonObject { ["feud"] = RunningFeud()["feud"].DeepClone(), ["leaderboard"] = FeudLeaderboard() };
            JsonObject team = LiveTeamOf(p);
            if (team != null)
            {
                state["team"] = TeamView(team);
                if (InBrawl(team))
                    state["opponent_team"] = TeamView(TeamById(Json.Str(team, "opponent_id")));
            }
            JsonObject previous = Teams().LastOrDefault(t => MemberOf(t, p.PlayerId) != null && !Json.Bool(t, "is_active") && Json.Str(t, "opponent_id") != "");
            if (previous != null)
            {
                state["prev_team"] = TeamView(previous);
                state["prev_opponent_team"] = TeamView(TeamById(Json.Str(previous, "opponent_id")));
            }
            state["faction_war_score"] = f == null ? 0 : Json.Long(Section(RunningFeud(), "scores"), f.Id);
            return state;
        }

        /// <summary>
        /// A team as the client reads it (FactionFeudMatchup.FromDict): its faction's score and size
        /// as they are now, its members placed in joining order.
        /// </summary>
        private JsonObject TeamView(JsonObject team)
        {
            JsonObject view = (JsonObject)team.DeepClone();
            FactionRecord f = FindFaction(Json.Str(team, "faction_id"));
            view["faction_war_score"] = Json.Long(Section(RunningFeud(), "scores"), Json.Str(team, "faction_id"));
            view["faction_member_count"] = f != null ? f.Members.Count : Members(team).Count;
            List<JsonObject> members = Members(view);
            for (int i = 0; i < members.Count; i++)
                members[i]["rank_in_faction"] = i + 1;
            return view;
        }

        /// <summary>
        /// Body {"wrestler_ids"}: the player joins their faction's team that is still forming (a new
        /// one when there is none), fighting with those of their wrestlers (FeudSlotCount at most).
        /// No faction is ALLIANCE_NOT_FOUND; no feud running FEUD_NOT_RUNNING; a player on a team
        /// in play already, or one naming no wrestler of theirs, WRONG_BRAWL_STATE or INVALID_INPUT.
        /// The faction is told the team changed (UPDATE_TEAM).
        /// </summary>
        private ServerReply JoinFeudTeam(ServerRequest r)
        {
            FactionRecord f = FactionOf(r.Player);
            int error = f == null ? ALLIANCE_NOT_FOUND : !FeudRunning() ? FEUD_NOT_RUNNING : LiveTeamOf(r.Player) != null ? WRONG_BRAWL_STATE : 0;
            var wrestlers = new JsonArray(Json.Strings(r.BodyJson, "wrestler_ids").Distinct().Take(FeudSlotCount)
                .Select(id => r.Player.Wrestlers.FirstOrDefault(w => Json.Str(w, "ID") == id)).Where(w => w != null).Select(w => w.DeepClone()).ToArray());
            if (error == 0 && wrestlers.Count == 0)
                error = INVALID_INPUT;
            if (error != 0)
                return Reply(Msg(MessageType.JOIN_TEAM, error));

            JsonObject team = Teams().FirstOrDefault(t => Json.Str(t, "faction_id") == f.Id && !Json.Bool(t, "is_active") && Json.Str(t, "opponent_id") == "");
            if (team == null)
            {
                team = NewTeam(f.Id, f.Name, f.Symbol, f.Level);
                ((JsonArray)RunningFeud()["teams"]).Add(team);
            }
            ((JsonArray)team["members"]).Add(new JsonObject
            {
                ["user_id"] = r.Player.PlayerId, ["name"] = NameOf(r.Player), ["role"] = f.RoleOf(r.Player.PlayerId), ["war_score"] = 0,
                ["wrestlers"] = wrestlers, ["claimed_by"] = "", ["fights_by_claimed"] = 0,
            });
            Section(RunningFeud(), "scores")[f.Id] = Json.Long(Section(RunningFeud(), "scores"), f.Id);
            TellFaction(team, Msg(MessageType.UPDATE_TEAM, 0, Json.Str(team, "team_id")));
            return Reply(Msg(MessageType.JOIN_TEAM, 0, Json.Str(team, "team_id")));
        }

        private JsonObject NewTeam(string factionId, string name, string logo, int level)
        {
            return new JsonObject
            {
                ["team_id"] = NextFeudId("team_"), ["faction_id"] = factionId, ["name"] = name, ["faction_name"] = name, ["faction_logo"] = logo,
                ["faction_level"] = level, ["brawl_id"] = "", ["opponent_id"] = "", ["is_active"] = false, ["start_ts"] = 0, ["members"] = new JsonArray(),
            };
        }

        /// <summary>
        /// The player leaves their team before it searches; a team left empty is gone. No team is
        /// NO_BRAWL; a team searching or in a brawl cannot be left (WRONG_BRAWL_STATE).
        /// </summary>
        private ServerReply LeaveFeudTeam(ServerRequest r)
        {
            JsonObject team = LiveTeamOf(r.Player);
            int error = team == null ? NO_BRAWL : Json.Bool(team, "is_active") ? WRONG_BRAWL_STATE : 0;
            if (error != 0)
                return Reply(Msg(MessageType.LEAVE_TEAM, error));
            ((JsonArray)team["members"]).Remove(MemberOf(team, r.Player.PlayerId));
            if (Members(team).Count == 0)
                ((JsonArray)RunningFeud()["teams"]).Remove(team);
            TellFaction(team, Msg(MessageType.UPDATE_TEAM, 0, Json.Str(team, "team_id")));
            return Reply(Msg(MessageType.LEAVE_TEAM, 0));
        }

        /// <summary>
        /// The player's forming team starts searching, and is paired at once with another faction's
        /// team not in a brawl (one searching first, else one forming), else with the house faction
        /// of the tables: a brawl starts between them,
        /// and both factions are told (FEUD_MATCH_FOUND: team, opponent team, brawl, opponent name).
        /// The reply is the team's id. No forming team is NO_BRAWL (WRONG_BRAWL_STATE when it
        /// searches or fights already); no feud running FEUD_NOT_RUNNING.
        /// </summary>
        private ServerReply JoinMatchmaker(ServerRequest r)
        {
            JsonObject team = LiveTeamOf(r.Player);
            int error = !FeudRunning() ? FEUD_NOT_RUNNING : team == null ? NO_BRAWL : Json.Bool(team, "is_active") ? WRONG_BRAWL_STATE : 0;
            if (error != 0)
                return Reply(Msg(MessageType.JOIN_FEUD_MATCHMAKER, error));
            team["is_active"] = true;
            JsonObject opponent = Teams().Where(t => t != team && Json.Str(t, "opponent_id") == "" && Json.Str(t, "faction_id") != Json.Str(team, "faction_id"))
                .OrderByDescending(t => Json.Bool(t, "is_active")).FirstOrDefault() ?? HouseTeam();
            if (opponent != null)
            {
                string brawl = NextFeudId("brawl_");
                foreach (JsonObject[] side in new[] { new[] { team, opponent }, new[] { opponent, team } })
                {
                    side[0]["is_active"] = true;
                    side[0]["opponent_id"] = Json.Str(side[1], "team_id");
                    side[0]["brawl_id"] = brawl;
                    side[0]["start_ts"] = Now();
                    TellFaction(side[0], Msg(MessageType.FEUD_MATCH_FOUND, 0, Json.Str(side[0], "team_id"),
                        Json.Str(side[1], "team_id"), brawl, Json.Str(side[1], "name")));
                }
            }
            return Reply(Msg(MessageType.JOIN_FEUD_MATCHMAKER, 0, Json.Str(team, "team_id")));
        }

        /// <summary>
        /// The house faction's team, of the tables: the feud quest's league names it, and each of the
        /// quest's set loadouts is a member (named by its wrestler's group) fighting with that wrestler.
        /// </summary>
        private JsonObject HouseTeam()
        {
            JsonObject quest = Row("Quest", FEUD_QUEST);
            JsonArray loadouts = quest == null ? null : quest["SetLoadouts"] as JsonArray;
            if (loadouts == null || loadouts.Count == 0)
                return null;
            JsonObject team = NewTeam("house_" + FEUD_QUEST, Json.Str(Row("League", Json.Str(quest, "LeagueID")), "Name") ?? FEUD_QUEST,
                Json.Str(Table("AllianceLogo").LastOrDefault(), "Name") ?? "", 1);
            team["is_active"] = true;
            foreach (JsonObject loadout in loadouts.OfType<JsonObject>())
            {
                string wrestler = Json.Str(loadout, "WrestlerID");
                ((JsonArray)team["members"]).Add(new JsonObject
                {
                    ["user_id"] = NextFeudId("house_member_"), ["name"] = Json.Str(Row("SSGroup", Json.Str(Row("Wrestler", wrestler), "e8")), "Name") ?? wrestler,
                    ["war_score"] = 0, ["wrestlers"] = new JsonArray(new JsonObject { ["ID"] = wrestler, ["xp"] = 0 }), ["claimed_by"] = "", ["fights_by_claimed"] = 0,
                });
            }
            ((JsonArray)RunningFeud()["teams"]).Add(team);
            return team;
        }

        /// <summary>
        /// Body {"opponent_id"}: claims (or releases) a member of the team the player's team fights.
        /// A player holds one claim: a new claim lets the old one go. Not in a brawl is NO_BRAWL;
        /// no such member of the other team, or one already beaten, INVALID_OPPONENT; one claimed by
        /// another OPPONENT_CLAIMED; a release of no claim INVALID_OPPONENT. Both factions are told
        /// (FF_CLAIM_OPPONENT_BROADCAST or FF_RELEASE_OPPONENT_BROADCAST: their team, the brawl).
        /// </summary>
        private ServerReply ClaimOpponent(ServerRequest r, bool claim)
        {
            MessageType type = claim ? MessageType.FF_CLAIM_OPPONENT : MessageType.FF_RELEASE_OPPONENT;
            JsonObject team = LiveTeamOf(r.Player);
            if (!InBrawl(team))
                return Reply(Msg(type, NO_BRAWL));
            JsonObject opponents = TeamById(Json.Str(team, "opponent_id"));
            JsonObject held = Members(opponents).FirstOrDefault(m => Json.Str(m, "claimed_by") == r.Player.PlayerId);
            JsonObject target = claim ? MemberOf(opponents, r.Param("opponent_id")) : held;
            int error = target == null || (claim && Beaten(target)) ? INVALID_OPPONENT
                : claim && Json.Str(target, "claimed_by") != "" && target != held ? OPPONENT_CLAIMED : 0;
            if (error != 0)
                return Reply(Msg(type, error));
            if (held != null)
                held["claimed_by"] = "";
            if (claim)
                target["claimed_by"] = r.Player.PlayerId;
            TellBrawl(team, opponents, claim ? MessageType.FF_CLAIM_OPPONENT_BROADCAST : MessageType.FF_RELEASE_OPPONENT_BROADCAST);
            return Reply(Msg(type, 0));
        }

        /// <summary>Tells both sides' factions of a change in their brawl: [type, 0, their team, the brawl, extra...].</summary>
        private void TellBrawl(JsonObject team, JsonObject opponents, MessageType type, params JsonNode[] extra)
        {
            foreach (JsonObject side in new[] { team, opponents })
                TellFaction(side, Msg(type, 0, new JsonNode[] { Json.Str(side, "team_id"), Json.Str(side, "brawl_id") }.Concat(extra.Select(e => e?.DeepClone())).ToArray()));
        }

        /// <summary>Tells the team's faction on its channel (the house faction has none).</summary>
        private void TellFaction(JsonObject team, JsonArray message)
        {
            FactionRecord f = FindFaction(Json.Str(team, "faction_id"));
            if (f != null)
                Notify(f, message);
        }

        /// <summary>Whether each of the member's wrestlers has no health left in the feud.</summary>
        private static bool Beaten(JsonObject member)
        {
            return ((JsonArray)member["wrestlers"]).OfType<JsonObject>().All(w => w["hp"] != null && Json.Long(w, "hp") <= 0);
        }

        /// <summary>
        /// A feud fight's end (end_match with battle type "ff"), against the member the player
        /// claimed: the player's wrestlers lose the damage they took; the opponent's keep the share
        /// of health left ("opponent_health_left" by "opponent_wrestler_ids"). It scores by the
        /// feud's scoring table: FW_Damage gives OutValue per InValue of damage dealt,
        /// FW_DefeatOpponent_StarRating on a win the OutValue of the opponents' highest star rating,
        /// FW_GemMatchBonus OutValue per match of InValue gems ("four_match_count",
        /// "five_match_count"). The score goes to the member, the player and the faction; a win lets
        /// the claim go. The reply is ["ff", win, the wrestlers changed, score, {"damage_score",
        /// "ss_defeat_score", "match_4_score", "match_5_score"}]; both factions are told the result
        /// (FF_MATCH_RESULT_BROADCAST), and once every opponent is beaten the brawl ends. Not in a
        /// brawl with a claim is NO_BRAWL.
        /// </summary>
        private ServerReply FeudMatchEnd(ServerRequest r)
        {
            JsonObject team = LiveTeamOf(r.Player);
            JsonObject opponents = InBrawl(team) ? TeamById(Json.Str(team, "opponent_id")) : null;
            JsonObject target = Members(opponents).FirstOrDefault(m => Json.Str(m, "claimed_by") == r.Player.PlayerId);
            if (target == null)
                return Reply(Msg(MessageType.END_MATCH, NO_BRAWL));
            bool win = Json.Bool(r.BodyJson, "win");
            JsonArray changed = TakeDamage(r);

            List<string> ids = Json.Strings(r.BodyJson, "opponent_wrestler_ids");
            List<string> left = Json.Strings(r.BodyJson, "opponent_health_left");
            double dealt = 0;
            int rarity = 0;
            foreach (JsonObject w in ((JsonArray)target["wrestlers"]).OfType<JsonObject>())
            {
                int i = ids.IndexOf(Json.Str(w, "ID"));
                double share;
                if (i < 0 || i >= left.Count || !double.TryParse(left[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out share))
                    continue;
                int max = MaxHP(w);
                int before = w["hp"] == null ? max : (int)Json.Long(w, "hp");
                int after = Math.Min(before, (int)Math.Round(max * Math.Max(0, Math.Min(1, share))));
                dealt += before - after;
                w["hp"] = after;
                w["hp_time"] = Now();
                rarity = Math.Max(rarity, (int)Json.Long(Row("Wrestler", Json.Str(w, "ID")), "a0"));
            }

            List<JsonObject> rules = ScoringRules(Json.Str((JsonObject)RunningFeud()["feud"], "scoring_id"));
            Func<string, long, JsonObject> rule = (parameter, inValue) => rules.FirstOrDefault(x => Json.Str(x, "Parameter") == parameter && (inValue < 0 || Json.Long(x, "InValue") == inValue));
            JsonObject damageRule = rule("FW_Damage", -1);
            var breakdown = new JsonObject
            {
                ["damage_score"] = damageRule == null || Json.Long(damageRule, "InValue") <= 0 ? 0 : (long)(dealt / Json.Long(damageRule, "InValue")) * Json.Long(damageRule, "OutValue"),
                ["ss_defeat_score"] = win ? Json.Long(rule("FW_DefeatOpponent_StarRating", rarity), "OutValue") : 0,
                ["match_4_score"] = Json.Long(r.BodyJson, "four_match_count") * Json.Long(rule("FW_GemMatchBonus", 4), "OutValue"),
                ["match_5_score"] = Json.Long(r.BodyJson, "five_match_count") * Json.Long(rule("FW_GemMatchBonus", 5), "OutValue"),
            };
            long score = breakdown.Sum(p => (long)p.Value);

            JsonObject me = MemberOf(team, r.Player.PlayerId);
            me["war_score"] = Json.Long(me, "war_score") + score;
            Section(RunningFeud(), "member_scores")[r.Player.PlayerId] = Json.Long(Section(RunningFeud(), "member_scores"), r.Player.PlayerId) + score;
            Section(RunningFeud(), "scores")[Json.Str(team, "faction_id")] = Json.Long(Section(RunningFeud(), "scores"), Json.Str(team, "faction_id")) + score;
            target["fights_by_claimed"] = Json.Long(target, "fights_by_claimed") + 1;
            if (win)
                target["claimed_by"] = "";
            TellBrawl(team, opponents, MessageType.FF_MATCH_RESULT_BROADCAST, r.Player.PlayerId + ":" + Json.Str(target, "user_id"), new JsonArray(win));
            if (Members(opponents).All(Beaten))
                EndBrawl(team);
            return Reply(Msg(MessageType.END_MATCH, 0, "ff", win, changed, score, breakdown));
        }

        /// <summary>The scoring table's rows of the scoring id (a row whose ScoringID is "^" belongs to the one before).</summary>
        private List<JsonObject> ScoringRules(string scoringId)
        {
            var rules = new List<JsonObject>();
            string group = null;
            foreach (JsonObject row in Table("FactionWarsScoring"))
            {
                if (Json.Str(row, "ScoringID") != "^")
                    group = Json.Str(row, "ScoringID");
                if (group == scoringId)
                    rules.Add(row);
            }
            return rules;
        }

        /// <summary>Both sides of the team's brawl are done (kept as the members' last brawl), and their factions told (FF_END_BRAWL_BROADCAST).</summary>
        private void EndBrawl(JsonObject team)
        {
            JsonObject opponents = TeamById(Json.Str(team, "opponent_id"));
            foreach (JsonObject side in new[] { team, opponents })
            {
                side["is_active"] = false;
                foreach (JsonObject m in Members(side))
                    m["claimed_by"] = "";
            }
            TellBrawl(team, opponents, MessageType.FF_END_BRAWL_BROADCAST);
        }

        /// <summary>
        /// The factions in the feud, most war score first (then by name), as the client's
        /// leaderboard entries: {"rank", "name", "syndicate_symbol", "syndicate_level",
        /// "member_count", "score"}. The house faction stands among them once it has fought.
        /// </summary>
        private JsonArray FeudLeaderboard()
        {
            JsonObject scores = Section(RunningFeud(), "scores");
            var entries = Teams().GroupBy(t => Json.Str(t, "faction_id")).Select(g =>
            {
                FactionRecord f = FindFaction(g.Key);
                JsonObject team = g.Last();
                return new JsonObject
                {
                    ["name"] = f != null ? f.Name : Json.Str(team, "faction_name"), ["syndicate_symbol"] = f != null ? f.Symbol : Json.Str(team, "faction_logo"),
                    ["syndicate_level"] = f != null ? f.Level : Json.Long(team, "faction_level"), ["member_count"] = f != null ? f.Members.Count : Members(team).Count,
                    ["score"] = Json.Long(scores, g.Key),
                };
            }).OrderByDescending(e => Json.Long(e, "score")).ThenBy(e => Json.Str(e, "name"), StringComparer.Ordinal).ToList();
            for (int i = 0; i < entries.Count; i++)
                entries[i]["rank"] = i + 1;
            return new JsonArray(entries.Cast<JsonNode>().ToArray());
        }

        /// <summary>The faction's members by their war score in the feud: {"rank", "name", "level", "role", "score"}.</summary>
        private JsonArray MemberLeaderboard(FactionRecord f)
        {
            JsonObject scores = Section(RunningFeud(), "member_scores");
            var entries = (f == null ? new List<KeyValuePair<string, string>>() : f.Members)
                .Select(m => new JsonObject { ["name"] = NameOf(players.FirstOrDefault(p => p.PlayerId == m.Key)), ["level"] = 1, ["role"] = m.Value, ["score"] = Json.Long(scores, m.Key) })
                .OrderByDescending(e => Json.Long(e, "score")).ToList();
            for (int i = 0; i < entries.Count; i++)
                entries[i]["rank"] = i + 1;
            return new JsonArray(entries.Cast<JsonNode>().ToArray());
        }
    }
}
