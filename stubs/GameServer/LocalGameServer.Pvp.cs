// Part of the plain stand-in for the game's server (not the real server): PVP. The tournament of
// the season running now, each player's standing and defensive line-up, the opponents offered,
// matches started and their results scored, the battle log and revenge, the leaderboards, and the
// rules-based events with the points PVP wins earn in them. Its rules come from the game's tables
// (PVPSchedule, PVPLeaderboard, PVPConfig, Quest, Wrestler, XPTable, RBEEvent, MiscParams).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using MessageType = ICMPMessageType;

namespace GameServer
{
    public sealed partial class LocalGameServer
    {
        /// <summary>No tournament, opponent or revenge of that kind (the client's "opponent unavailable").</summary>
        private const int OPPONENT_UNAVAILABLE = -1;
        /// <summary>A result for no match started (ICMultiplayer.ProcessMatchResult's -2020).</summary>
        private const int NO_MATCH_STARTED = -2020;
        private const int OpponentsOffered = 3;
        private const int BattleLogLength = 20;
        private const int BoardLength = 50;
        private const int BoardBelowPlayer = 5;

        private void AddPvpRoutes()
        {
            const string tournament = "wp_tournament/r6/";
            Route(tournament + "get_tournaments/", r =>
            {
                JsonObject season = RunningSeason();
                return Reply(season == null ? Msg(MessageType.GET_TOURNAMENTS, OPPONENT_UNAVAILABLE) : Msg(MessageType.GET_TOURNAMENTS, 0, TournamentOf(season)));
            });
            Route(tournament + "get_pvp/", r => Reply(Msg(MessageType.GET_PVP, 0, Standing(r.Player))));
            Route(tournament + "set_pvp/", SetPvp);
            Route(tournament + "request_opponents/", RequestOpponents);
            Route(tournament + "match_start/", MatchStart);
            Route(tournament + "match_result/", MatchResult);
            Route(tournament + "match_revenge/", MatchRevenge);
            Route(tournament + "get_battle_log/", r => Reply(Msg(MessageType.GET_BATTLE_LOG, 0,
                new JsonObject { ["log"] = new JsonArray(r.Player.BattleLog.Select(e => e.DeepClone()).ToArray()) })));
            Route(tournament + "global_lb/", r => Reply(Msg(MessageType.GLOBAL_LEADERBOARD, 0, Board(r.Player, false))));
            Route(tournament + "user_lb/", r => Reply(Msg(MessageType.USER_LEADERBOARD, 0, Board(r.Player, true))));
            Route(tournament + "syndicate_lb/", r => Reply(Msg(MessageType.FACTION_LEADERBOARD, 0, FactionBoard(r.Player))));
            Route("wp_rules_events/get_active_events/", r => Reply(Msg(MessageType.GET_RULES_BASED_EVENTS, 0,
                new JsonArray(RunningEvents().Select(e => e.DeepClone()).ToArray()))));
            Route("wp_rules_events/get_progress/", r => Reply(Msg(MessageType.GET_RULES_BASED_EVENTS_PROGRESS, 0,
                new JsonArray(RunningEvents().Select(e => (JsonNode)EventProgress(r.Player, e)).ToArray()))));
            Route("wp_rules_events/claim_milestone_reward/", ClaimMilestone);
            Route("wp_rules_events/get_leaderboard/", EventLeaderboard);
        }

        #region Tournament and standing

        /// <summary>The PVPSchedule season whose dates hold now (the first in table order), or null.</summary>
        private JsonObject RunningSeason()
        {
            DateTime now = DateTime.UtcNow;
            return Table("PVPSchedule").FirstOrDefault(s => !Dated(s, "StartDate", d => now < d) && !Dated(s, "EndDate", d => now >= d));
        }

        /// <summary>
        /// The season's tournament: {"tournament_id", "season_id", "season_name", "logo_art",
        /// "quest_id" (the quest its matches are played as), "end_date" (Unix seconds), "rewards" (the
        /// PVPLeaderboard rows that give rewards, one a league)}.
        /// </summary>
        private JsonObject TournamentOf(JsonObject season)
        {
            DateTime end;
            DateTime.TryParse(Json.Str(season, "EndDate"), null, System.Globalization.DateTimeStyles.AdjustToUniversal, out end);
            return new JsonObject
            {
                ["tournament_id"] = Json.Str(season, "ID"),
                ["season_id"] = Json.Str(season, "ID"),
                ["season_name"] = Json.Str(season, "SeasonName"),
                ["logo_art"] = Json.Str(season, "LogoArt") ?? "",
                ["quest_id"] = Json.Str(season, "QuestID") ?? "",
                ["end_date"] = new DateTimeOffset(DateTime.SpecifyKind(end, DateTimeKind.Utc)).ToUnixTimeSeconds(),
                ["rewards"] = new JsonArray(Table("PVPLeaderboard").Where(l => !string.IsNullOrEmpty(Json.Str(l, "Reward1"))).Select(l => l.DeepClone()).ToArray()),
            };
        }

        /// <summary>The name the player is known by in PVP: the one it set, else one from its id.</summary>
        private static string PvpName(PlayerRecord p)
        {
            return string.IsNullOrEmpty(p.PlayerName) ? "Player " + p.PlayerId : p.PlayerName;
        }

        /// <summary>The league whose rank point range holds these rank points (table order).</summary>
        private string League(int elo)
        {
            JsonObject league = Table("PVPLeaderboard").FirstOrDefault(l => elo >= Json.Long(l, "RankPointRangeStart")
                && (Json.Long(l, "RankPointRangeEnd") == 0 || elo <= Json.Long(l, "RankPointRangeEnd")));
            return league == null ? "" : Json.Str(league, "ID");
        }

        /// <summary>Every player, best first: by rank points, then by attack wins, then by id.</summary>
        private List<PlayerRecord> Ranking()
        {
            return players.OrderByDescending(p => p.Elo).ThenByDescending(p => p.AttackWins).ThenBy(p => p.PlayerId, StringComparer.Ordinal).ToList();
        }

        private JsonObject Standing(PlayerRecord p)
        {
            return new JsonObject
            {
                ["player_name"] = PvpName(p), ["league_id"] = League(p.Elo), ["battles"] = p.Battles, ["atk_wins"] = p.AttackWins,
                ["def_wins"] = p.DefenseWins, ["win_streak"] = p.WinStreak, ["fame"] = p.Fame, ["last_milestone_fame"] = p.LastMilestoneFame,
                ["elo"] = p.Elo, ["current_rank"] = Ranking().IndexOf(p) + 1, ["win_streak_reset_time"] = 0,
            };
        }

        /// <summary>
        /// The players' leaderboard: the top BoardLength players; around the player (aroundPlayer),
        /// from the top down to a few below the player.
        /// </summary>
        private JsonObject Board(PlayerRecord me, bool aroundPlayer)
        {
            List<PlayerRecord> ranking = Ranking();
            int myRank = ranking.IndexOf(me) + 1;
            int count = aroundPlayer ? Math.Min(ranking.Count, myRank + BoardBelowPlayer) : Math.Min(ranking.Count, BoardLength);
            return Board(ranking.Select(p => new KeyValuePair<string, int>(PvpName(p), p.Elo)).ToList(), count, myRank);
        }

        /// <summary>
        /// The factions' leaderboard: the stored factions (the top BoardLength), best first by their
        /// members' rank points added up (a faction's rank points), the player's faction its row.
        /// </summary>
        private JsonObject FactionBoard(PlayerRecord me)
        {
            Func<FactionRecord, int> points = f => f.Members.Sum(m => players.Where(p => p.PlayerId == m.Key).Sum(p => p.Elo));
            List<FactionRecord> ranking = factions.OrderByDescending(points).ToList();
            return Board(ranking.Select(f => new KeyValuePair<string, int>(f.Name, points(f))).ToList(), Math.Min(ranking.Count, BoardLength), ranking.IndexOf(FactionOf(me)) + 1);
        }

        /// <summary>
        /// A leaderboard as the client reads it, {"lb": [{"name", "rank", "elo", "league"}...],
        /// "my_rank"}: the first count of the ranking (names and rank points, best first), each in
        /// the league of its rank points. my_rank is the player's rank when it is listed, else 0.
        /// </summary>
        private JsonObject Board(List<KeyValuePair<string, int>> ranking, int count, int myRank)
        {
            var lb = new JsonArray();
            for (int i = 0; i < count; i++)
                lb.Add(new JsonObject { ["name"] = ranking[i].Key, ["rank"] = i + 1, ["elo"] = ranking[i].Value, ["league"] = League(ranking[i].Value) });
            return new JsonObject { ["lb"] = lb, ["my_rank"] = myRank <= count ? myRank : 0 };
        }

        /// <summary>
        /// Body {"player_name", "defense" (JSON text: the defensive wrestlers' entries)}: keeps the
        /// player's PVP name and defensive line-up, which other players are then offered. A line-up
        /// with no wrestler of the player's roster is refused with INVALID_INPUT.
        /// </summary>
        private ServerReply SetPvp(ServerRequest r)
        {
            JsonArray defense;
            try { defense = JsonNode.Parse(r.Param("defense") ?? "") as JsonArray; }
            catch (System.Text.Json.JsonException) { defense = null; }
            List<JsonObject> wrestlers = defense == null ? new List<JsonObject>()
                : defense.OfType<JsonObject>().Where(w => r.Player.Wrestlers.Any(o => Json.Str(o, "ID") == Json.Str(w, "ID"))).ToList();
            if (wrestlers.Count == 0)
                return Reply(Msg(MessageType.SET_PVP, INVALID_INPUT));
            r.Player.Defense = new JsonArray(wrestlers.Select(w => w.DeepClone()).ToArray());
            string name = r.Param("player_name");
            if (!string.IsNullOrEmpty(name))
                r.Player.PlayerName = name;
            return Reply(Msg(MessageType.SET_PVP, 0));
        }

        #endregion

        #region Opponents and matches

        /// <summary>The PVPConfig parameter's number (0 when missing).</summary>
        private int PvpConfig(string parameter)
        {
            JsonObject row = Table("PVPConfig").FirstOrDefault(c => Json.Str(c, "Parameter") == parameter);
            return row == null ? 0 : (int)Json.Long(row, "Value");
        }

        /// <summary>The rank points a player of elo wins (win) or loses against one of opponentElo (Elo's rule, K from PVPConfig EloK).</summary>
        private int EloDelta(int elo, int opponentElo, bool win)
        {
            double expected = 1.0 / (1.0 + Math.Pow(10.0, (opponentElo - elo) / 400.0));
            return (int)Math.Round(PvpConfig("EloK") * ((win ? 1.0 : 0.0) - expected), MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// An opponent as the client reads it (ICMultiplayer.ParseOpponentData): {"user_id",
        /// "player_name", "talent" (0: the client sums its wrestlers'), "elo", "league_id",
        /// "elos_expected" {"p1_win_delta", "p1_lose_delta"}, "loadout" (JSON text)}.
        /// </summary>
        private JsonObject Opponent(PlayerRecord me, string id, string name, int elo, string league, IEnumerable<JsonObject> wrestlers)
        {
            return new JsonObject
            {
                ["user_id"] = id, ["player_name"] = name, ["talent"] = 0, ["elo"] = elo, ["league_id"] = league,
                ["elos_expected"] = new JsonObject { ["p1_win_delta"] = EloDelta(me.Elo, elo, true), ["p1_lose_delta"] = EloDelta(me.Elo, elo, false) },
                ["loadout"] = new JsonArray(wrestlers.Select(w => (JsonNode)Loadout(w)).ToArray()).ToJsonString(),
            };
        }

        private JsonObject Opponent(PlayerRecord me, PlayerRecord other, IEnumerable<JsonObject> wrestlers)
        {
            return Opponent(me, other.PlayerId, PvpName(other), other.Elo, League(other.Elo), wrestlers);
        }

        /// <summary>
        /// One wrestler of a loadout, {"ID", "level", "cards" [{"ID", "level"}], "badges" []}, from
        /// the client's entry of it: its level from its XP (its row's XP table), its cards the moves
        /// it equipped, else its row's innate moves.
        /// </summary>
        private JsonObject Loadout(JsonObject wrestler)
        {
            JsonObject form = Row("Wrestler", Json.Str(wrestler, "ID"));
            JsonObject xpRow = form == null ? null : Row("XPTable", Json.Str(form, "a6"));
            long xp = Json.Long(wrestler, "xp");
            int level = Math.Max(1, (Json.Str(xpRow, "XP") ?? "").Split(',').Count(t => long.TryParse(t, out long needed) && xp >= needed));
            List<string> moves = Json.Strings(wrestler, "ActiveMoves").Where(m => m != "").ToList();
            if (moves.Count == 0 && form != null)
                moves = Enumerable.Range(0, 3).Select(i => Json.Str(form, "c" + i)).Where(m => !string.IsNullOrEmpty(m)).ToList();
            JsonObject learned = wrestler["Moves"] as JsonObject;
            var cards = new JsonArray(moves.Select(m => (JsonNode)new JsonObject { ["ID"] = m, ["level"] = Math.Max(1, Json.Long(learned == null ? null : learned[m] as JsonObject, "Level")) }).ToArray());
            var entry = new JsonObject { ["ID"] = Json.Str(wrestler, "ID"), ["level"] = level, ["cards"] = cards, ["badges"] = new JsonArray() };
            if (wrestler["StartStar"] != null)
                entry["StartStar"] = Json.Long(wrestler, "StartStar");
            return entry;
        }

        /// <summary>The running tournament's quest row, or null.</summary>
        private JsonObject TournamentQuest()
        {
            JsonObject season = RunningSeason();
            return season == null ? null : Row("Quest", Json.Str(season, "QuestID"));
        }

        /// <summary>The wrestlers a side fights the tournament's matches with: as many as the tournament quest's set loadouts (one at least).</summary>
        private int TeamSize()
        {
            JsonArray loadouts = TournamentQuest()?["SetLoadouts"] as JsonArray;
            return Math.Max(1, loadouts == null ? 0 : loadouts.Count);
        }

        /// <summary>Whether the player's defence can be fought in the tournament's matches: it holds a team (TeamSize).</summary>
        private bool CanDefend(PlayerRecord p)
        {
            return p.Defense.Count >= TeamSize();
        }

        /// <summary>
        /// The house opponent of the tables: the tournament quest's set loadouts, at the player's
        /// own rank points, named by PVPConfig's HouseOpponentName row.
        /// </summary>
        private JsonObject HouseOpponent(PlayerRecord me)
        {
            JsonObject quest = TournamentQuest();
            JsonArray loadouts = quest == null ? null : quest["SetLoadouts"] as JsonArray;
            if (loadouts == null || loadouts.Count == 0)
                return null;
            JsonObject nameRow = Table("PVPConfig").FirstOrDefault(c => Json.Str(c, "Parameter") == "HouseOpponentName");
            return Opponent(me, "house_" + Json.Str(quest, "ID"), Json.Str(nameRow, "Value") ?? Json.Str(quest, "ID"), me.Elo, League(me.Elo),
                loadouts.OfType<JsonObject>().Select(l => new JsonObject { ["ID"] = Json.Str(l, "WrestlerID"), ["xp"] = 0 }));
        }

        /// <summary>
        /// Body {"force_refresh"}: the other players with a defence to fight (CanDefend), closest in rank points
        /// first (OpponentsOffered at most), or the house opponent of the tables when there is none.
        /// A refresh the player asks for costs MiscParams' PVPCostToFindNewMatch in soft currency:
        /// too little is NOT_ENOUGH_RESOURCES and changes nothing. The reply is {"opponents",
        /// "cost", "balance"}, then the soft currency left.
        /// </summary>
        private ServerReply RequestOpponents(ServerRequest r)
        {
            PlayerRecord me = r.Player;
            int cost = 0;
            if (Json.Bool(r.BodyJson, "force_refresh"))
            {
                cost = (int)MiscParam("PVPCostToFindNewMatch", 0);
                Dictionary<string, int> currencies = Regenerate(me);
                int have;
                currencies.TryGetValue(SoftCurrencyId, out have);
                if (have < cost)
                    return Reply(Msg(MessageType.REQUEST_OPPONENTS, NOT_ENOUGH_RESOURCES));
                currencies[SoftCurrencyId] = have - cost;
            }
            List<JsonObject> offered = players.Where(p => p != me && CanDefend(p))
                .OrderBy(p => Math.Abs(p.Elo - me.Elo)).ThenBy(p => p.PlayerId, StringComparer.Ordinal).Take(OpponentsOffered)
                .Select(p => Opponent(me, p, p.Defense.OfType<JsonObject>())).ToList();
            if (offered.Count == 0)
            {
                JsonObject house = HouseOpponent(me);
                if (house == null)
                    return Reply(Msg(MessageType.REQUEST_OPPONENTS, OPPONENT_UNAVAILABLE));
                offered.Add(house);
            }
            me.OpponentsOffered = offered.Select(o => Json.Str(o, "user_id")).ToList();
            int balance;
            Regenerate(me).TryGetValue(SoftCurrencyId, out balance);
            return Reply(Msg(MessageType.REQUEST_OPPONENTS, 0, new JsonObject
            {
                ["opponents"] = new JsonArray(offered.Cast<JsonNode>().ToArray()), ["cost"] = cost, ["balance"] = balance,
            }), Msg(MessageType.GET_CURRENCY, 0, new JsonArray(SoftCurrencyId, balance)));
        }

        private const string SoftCurrencyId = "SoftCurrency";

        /// <summary>
        /// Body {"opponent_id"}: starts a match against one of the opponents last offered, or the
        /// revenge opponent last asked for; any other is OPPONENT_UNAVAILABLE.
        /// </summary>
        private ServerReply MatchStart(ServerRequest r)
        {
            string id = r.Param("opponent_id") ?? "";
            if (!r.Player.OpponentsOffered.Contains(id) && id != r.Player.RevengeOpponent)
                return Reply(Msg(MessageType.MATCH_START, OPPONENT_UNAVAILABLE));
            r.Player.MatchOpponent = id;
            return Reply(Msg(MessageType.MATCH_START, 0));
        }

        /// <summary>
        /// Body {"win", "stars", "pins", "pinned", "loot_gems_destroyed", "user_total_talent",
        /// "opponent_total_talent"}: scores the match started. The player's rank points move by Elo's
        /// rule against the opponent's (a stored opponent's move the other way), its battles, wins,
        /// win streak (PVPConfig MaxWinStreak at most) and fame (FameBonusPerWin a win, times the
        /// streak) with it, a win earns the tournament quest's XP and the WinPVP points of the
        /// running events; both sides' battle logs get the match, the defender's with a revenge it
        /// can take when it lost. Without a match started it is NO_MATCH_STARTED. The reply is
        /// {"win", "win_streak", "fame", "fame_delta", "elo", "elo_delta", "opponent_elo",
        /// "opponent_elo_delta", "xp", "win_streak_reset_time"}.
        /// </summary>
        private ServerReply MatchResult(ServerRequest r)
        {
            JsonObject result = ScorePvpMatch(r.Player, Json.Bool(r.BodyJson, "win"));
            return Reply(result == null ? Msg(MessageType.MATCH_RESULT, NO_MATCH_STARTED) : Msg(MessageType.MATCH_RESULT, 0, result));
        }

        /// <summary>
        /// The end of the player's PVP match (the one its match start recorded): both sides' standing
        /// and battle logs are scored. The result the client reads, or null when no match was started.
        /// </summary>
        private JsonObject ScorePvpMatch(PlayerRecord me, bool win)
        {
            string opponentId = me.MatchOpponent;
            if (string.IsNullOrEmpty(opponentId))
                return null;
            me.MatchOpponent = null;
            PlayerRecord other = players.FirstOrDefault(p => p.PlayerId == opponentId);
            JsonObject opponent = other != null ? Opponent(me, other, other.Defense.OfType<JsonObject>()) : HouseOpponent(me);
            int opponentElo = other != null ? other.Elo : me.Elo;
            int eloBefore = me.Elo;
            int delta = EloDelta(me.Elo, opponentElo, win);
            me.Elo = Math.Max(0, me.Elo + delta);
            me.Battles++;
            me.WinStreak = win ? Math.Min(me.WinStreak + 1, Math.Max(1, PvpConfig("MaxWinStreak"))) : 0;
            int fameDelta = win ? PvpConfig("FameBonusPerWin") * me.WinStreak : 0;
            me.Fame += fameDelta;
            int xp = 0;
            if (win)
            {
                me.AttackWins++;
                xp = (int)Json.Long(TournamentQuest(), "XPReward");
                me.XP += xp;
                EarnEventPoints(me, "WinPVP");
            }
            int opponentDelta = 0;
            List<string> myLineup = SavedOffense(me);
            string revengeTaken = opponentId == me.RevengeOpponent ? me.RevengeId : null;
            if (other != null)
            {
                opponentDelta = EloDelta(other.Elo, eloBefore, !win);
                other.Elo = Math.Max(0, other.Elo + opponentDelta);
                other.Battles++;
                if (!win)
                    other.DefenseWins++;
                LogBattle(other, true, !win, Opponent(other, me, myLineup.Select(id => me.Wrestlers.FirstOrDefault(w => Json.Str(w, "ID") == id)).Where(w => w != null)),
                    eloBefore, opponentElo, other.Defense.OfType<JsonObject>().Select(w => Json.Str(w, "ID")).ToList(), opponentDelta, win ? Guid.NewGuid().ToString("N") : "");
            }
            LogBattle(me, false, win, opponent, opponentElo, eloBefore, myLineup, delta, "");
            if (revengeTaken != null)
            {
                foreach (JsonObject entry in me.BattleLog.OfType<JsonObject>().Where(e => Json.Str(e, "revenge_id") == revengeTaken))
                    entry["revenge_id"] = "";
            }
            me.RevengeOpponent = null;
            me.RevengeId = null;
            return new JsonObject
            {
                ["win"] = win, ["win_streak"] = me.WinStreak, ["fame"] = me.Fame, ["fame_delta"] = fameDelta, ["elo"] = me.Elo, ["elo_delta"] = delta,
                ["opponent_elo"] = other != null ? other.Elo : opponentElo, ["opponent_elo_delta"] = opponentDelta, ["xp"] = xp, ["win_streak_reset_time"] = 0,
            };
        }

        /// <summary>
        /// The row IDs of the team that fought the player's match: the first TeamSize of its
        /// offensive line-up as the client fills it (WPMultiplayerData.RefreshWrestlers): its last
        /// save's wrestlers still on its roster, then the roster's others.
        /// </summary>
        private List<string> SavedOffense(PlayerRecord p)
        {
            JsonObject save = Json.TryParseObject(p.Save);
            List<string> roster = p.Wrestlers.Select(w => Json.Str(w, "ID")).ToList();
            return Json.Strings(save == null ? null : save["MultiplayerData"] as JsonObject, "Offensive").Where(roster.Contains).Concat(roster).Distinct().Take(TeamSize()).ToList();
        }

        /// <summary>
        /// Adds a battle to the front of the player's log (BattleLogLength entries kept):
        /// {"defender", "time", "win", "opponent", "opponent_elo", "elo_snapshot",
        /// "total_player_talent", "league_id", "wrestlers", "elo_delta", "revenge_id"}.
        /// </summary>
        private void LogBattle(PlayerRecord p, bool defender, bool win, JsonObject opponent, int opponentElo, int eloBefore, List<string> lineup, int delta, string revengeId)
        {
            p.BattleLog.Insert(0, new JsonObject
            {
                ["defender"] = defender, ["time"] = Now(), ["win"] = win, ["opponent"] = opponent, ["opponent_elo"] = opponentElo,
                ["elo_snapshot"] = eloBefore, ["total_player_talent"] = 0, ["league_id"] = League(p.Elo),
                ["wrestlers"] = new JsonArray(lineup.Select(id => (JsonNode)id).ToArray()), ["elo_delta"] = delta, ["revenge_id"] = revengeId,
            });
            while (p.BattleLog.Count > BattleLogLength)
                p.BattleLog.RemoveAt(p.BattleLog.Count - 1);
        }

        /// <summary>
        /// Body {"revenge_id"}: the attacker of a defence the player lost, as an opponent with its
        /// defensive line-up now, whom the player may then start a match against. An unknown or taken
        /// revenge, or an attacker gone or with no defence to fight, is OPPONENT_UNAVAILABLE.
        /// </summary>
        private ServerReply MatchRevenge(ServerRequest r)
        {
            string revengeId = r.Param("revenge_id") ?? "";
            JsonObject entry = revengeId == "" ? null : r.Player.BattleLog.OfType<JsonObject>().FirstOrDefault(e => Json.Str(e, "revenge_id") == revengeId);
            PlayerRecord attacker = entry == null ? null : players.FirstOrDefault(p => p.PlayerId == Json.Str(entry["opponent"] as JsonObject, "user_id"));
            if (attacker == null || !CanDefend(attacker))
                return Reply(Msg(MessageType.MATCH_REVENGE, OPPONENT_UNAVAILABLE));
            r.Player.RevengeOpponent = attacker.PlayerId;
            r.Player.RevengeId = revengeId;
            return Reply(Msg(MessageType.MATCH_REVENGE, 0, Opponent(r.Player, attacker, attacker.Defense.OfType<JsonObject>())));
        }

        #endregion

        #region Rules-based events

        /// <summary>The RBEEvent rows whose dates hold now.</summary>
        private List<JsonObject> RunningEvents()
        {
            DateTime now = DateTime.UtcNow;
            return Table("RBEEvent").Where(e => !Dated(e, "StartDate", d => now < d) && !Dated(e, "EndDate", d => now >= d)).ToList();
        }

        /// <summary>Counts one use of the point method in each running event that scores it.</summary>
        private void EarnEventPoints(PlayerRecord p, string method)
        {
            foreach (JsonObject e in RunningEvents().Where(e => EventMethods(e).ContainsKey(method)))
            {
                string key = Json.Str(e, "ID") + "/" + method;
                int count;
                p.EventPoints.TryGetValue(key, out count);
                p.EventPoints[key] = count + 1;
            }
        }

        private static Dictionary<string, int> EventMethods(JsonObject e)
        {
            var methods = new Dictionary<string, int>();
            foreach (JsonObject m in (e["PointMethods"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
                methods[Json.Str(m, "ID")] = (int)Json.Long(m, "Score");
            return methods;
        }

        /// <summary>The event's milestones of its first segment (every player is in it).</summary>
        private static List<JsonObject> Milestones(JsonObject e, out string segment)
        {
            JsonObject first = (e["Segments"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().FirstOrDefault();
            segment = Json.Str(first, "SegmentID") ?? "";
            return first == null ? new List<JsonObject>() : (first["Milestones"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().OrderBy(m => Json.Long(m, "MilestonePoint")).ToList();
        }

        private int EventScore(PlayerRecord p, JsonObject e)
        {
            int score = 0;
            foreach (KeyValuePair<string, int> m in EventMethods(e))
            {
                int count;
                p.EventPoints.TryGetValue(Json.Str(e, "ID") + "/" + m.Key, out count);
                score += m.Value * count;
            }
            return score;
        }

        /// <summary>
        /// The player's progress in an event, as RBEUser reads it: {"eventID", "segment", "score",
        /// "rank" (among the players with points), "event_active", "name", "event_points" {method:
        /// count}, "claimable_milestones" [the numbers reached and not claimed]}.
        /// </summary>
        private JsonObject EventProgress(PlayerRecord p, JsonObject e)
        {
            string id = Json.Str(e, "ID");
            string segment;
            int score = EventScore(p, e);
            var points = new JsonObject();
            foreach (string method in EventMethods(e).Keys)
            {
                int count;
                if (p.EventPoints.TryGetValue(id + "/" + method, out count))
                    points[method] = count;
            }
            var claimable = new JsonArray(Milestones(e, out segment).Where(m => Json.Long(m, "MilestonePoint") <= score && !p.MilestonesClaimed.Contains(Json.Str(m, "MilestoneNumID")))
                .Select(m => (JsonNode)Json.Long(m, "MilestoneNumID")).ToArray());
            int rank = score == 0 ? 0 : players.Count(o => EventScore(o, e) > score) + 1;
            return new JsonObject
            {
                ["eventID"] = id, ["segment"] = segment, ["score"] = score, ["rank"] = rank, ["event_active"] = true, ["name"] = PvpName(p),
                ["event_points"] = points, ["claimable_milestones"] = claimable,
            };
        }

        /// <summary>
        /// Body {"event_id"}: the running event's leaderboard, {"eventID", "lb": [{"name", "score"}...]},
        /// the players with points in it, best first (then by id). An event not running is INVALID_INPUT.
        /// </summary>
        private ServerReply EventLeaderboard(ServerRequest r)
        {
            JsonObject e = RunningEvents().FirstOrDefault(x => Json.Str(x, "ID") == r.Param("event_id"));
            if (e == null)
                return Reply(Msg(MessageType.GET_RULES_BASED_EVENT_LEADERBOARD, INVALID_INPUT));
            var lb = new JsonArray(players.Select(p => new { p, score = EventScore(p, e) }).Where(x => x.score > 0)
                .OrderByDescending(x => x.score).ThenBy(x => x.p.PlayerId, StringComparer.Ordinal)
                .Select(x => (JsonNode)new JsonObject { ["name"] = PvpName(x.p), ["score"] = x.score }).ToArray());
            return Reply(Msg(MessageType.GET_RULES_BASED_EVENT_LEADERBOARD, 0, new JsonObject { ["eventID"] = Json.Str(e, "ID"), ["lb"] = lb }));
        }

        /// <summary>
        /// Body {"event_id"}: claims the lowest milestone the player reached in the running event
        /// and has not claimed, giving its rewards (Reward1, Reward2... "item:amount"). Nothing to
        /// claim is INVALID_INPUT. The reply is the milestone's number, then the new amounts.
        /// </summary>
        private ServerReply ClaimMilestone(ServerRequest r)
        {
            JsonObject e = RunningEvents().FirstOrDefault(x => Json.Str(x, "ID") == r.Param("event_id"));
            string segment;
            int score = e == null ? 0 : EventScore(r.Player, e);
            JsonObject milestone = e == null ? null : Milestones(e, out segment).FirstOrDefault(m => Json.Long(m, "MilestonePoint") <= score && !r.Player.MilestonesClaimed.Contains(Json.Str(m, "MilestoneNumID")));
            if (milestone == null)
                return Reply(Msg(MessageType.CLAIM_RULES_BASED_EVENT_MILESTONE_REWARD, INVALID_INPUT));
            r.Player.MilestonesClaimed.Add(Json.Str(milestone, "MilestoneNumID"));
            var given = new JsonObject();
            for (int i = 1; !string.IsNullOrEmpty(Json.Str(milestone, "Reward" + i)); i++)
            {
                string[] reward = Json.Str(milestone, "Reward" + i).Split(':');
                given[reward[0].Trim()] = Give(r.Player, reward[0].Trim(), reward.Length > 1 ? int.Parse(reward[1].Trim()) : 1);
            }
            return Reply(Msg(MessageType.INVENTORY_UPDATE_PARTIAL, 0, given),
                Msg(MessageType.CLAIM_RULES_BASED_EVENT_MILESTONE_REWARD, 0, Json.Long(milestone, "MilestoneNumID")));
        }

        #endregion
    }
}
