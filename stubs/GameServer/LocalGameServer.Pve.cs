// Part of the plain stand-in for the game's server (not the real server): the PVE campaign's
// routes. A story match's end records its stars and opens the quests after it on the league's
// map (and the league its quest unlocks), pays the quest's rewards and takes the damage the
// line-up took; health packs heal a wrestler.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using MessageType = ICMPMessageType;

namespace GameServer
{
    public sealed partial class LocalGameServer
    {
        private const string HEALTH_PACK = "HealthPack";

        private void AddPveRoutes()
        {
            Route("wp_match/r21/match/end_match/", EndMatch);
            Route("wp_superstars/r9/superstar/heal/", r => Heal(r, false));
            Route("wp_superstars/r9/superstar/heal_max/", r => Heal(r, true));
        }

        /// <summary>
        /// Body {"battle_type", "quest_id", "difficulty", "win", "stars", "wrestler_ids",
        /// "wrestler_damages", ...}. A story match ("pve") must be on a quest the player has open on
        /// that difficulty (else INVALID_INPUT, and nothing changes). Its wrestlers lose the damage
        /// they took; a win keeps the best stars (1 to 3) on the quest, opens the quests its map
        /// node leads to and the league it unlocks, and gives the quest's XP and guaranteed drop.
        /// The reply is ["pve", win, the wrestlers changed, [xp, the drop as a drawn item's JSON text
        /// (GiveDrawn) or ""], {}, faction XP 0],
        /// after the XP's new total (GET_XP) when XP was given.
        /// A feud fight ("ff") is FeudMatchEnd's; a PVP match's ("pvp") is scored as its match result
        /// is, the reply ["pvp", win, [], the result]; other battle types are not modelled.
        /// </summary>
        private ServerReply EndMatch(ServerRequest r)
        {
            if (r.Param("battle_type") == "ff")
                return FeudMatchEnd(r);
            if (r.Param("battle_type") == "pvp")
            {
                JsonObject result = ScorePvpMatch(r.Player, Json.Bool(r.BodyJson, "win"));
                return Reply(result == null ? Msg(MessageType.END_MATCH, NO_MATCH_STARTED)
                    : Msg(MessageType.END_MATCH, 0, "pvp", (bool)result["win"], new JsonArray(), result));
            }
            if (r.Param("battle_type") != "pve")
                return Reply(Msg(MessageType.END_MATCH, NOT_SERVED));
            int difficulty = (int)Json.Long(r.BodyJson, "difficulty");
            JsonObject quest = QuestRow(r.Param("quest_id"), difficulty);
            if (quest == null || !IsQuestOpen(r.Player.PveProgress, quest, difficulty))
                return Reply(Msg(MessageType.END_MATCH, INVALID_INPUT));

            JsonArray changed = TakeDamage(r);
            bool win = Json.Bool(r.BodyJson, "win");
            int xp = 0;
            string drop = "";
            var messages = new List<JsonArray>();
            JsonObject progress = r.Player.PveProgress;
            if (win)
            {
                string questId = Json.Str(quest, "ID");
                RecordStars(progress, difficulty, questId, (int)Math.Min(3, Math.Max(1, Json.Long(r.BodyJson, "stars"))));
                foreach (string next in NextQuests(quest, difficulty))
                    RecordStars(progress, difficulty, next, 0);
                string league = Json.Str(quest, "UnlockLeagueID");
                if (!string.IsNullOrEmpty(league))
                    OpenLeague(progress, difficulty.ToString(), league);
                progress["WonQuestInLastPVEBattle"] = questId;
                xp = (int)Json.Long(quest, "XPReward");
                r.Player.XP += xp;
                if (xp > 0)
                    messages.Add(Msg(MessageType.GET_XP, 0, r.Player.XP));
                string guaranteed = Json.Str(quest, "GuaranteedDrop");
                if (!string.IsNullOrEmpty(guaranteed))
                    drop = GiveDrawn(r.Player, guaranteed, 1);
            }
            progress["LastActiveQuest"] = Json.Str(quest, "ID");
            // The XP's new total comes before the end: the post-match counts the XP up to it and
            // shows the rank it reaches.
            messages.Add(Msg(MessageType.END_MATCH, 0, "pve", win, changed, new JsonArray(xp, drop), new JsonObject(), 0));
            return Reply(messages.ToArray());
        }

        /// <summary>The match's "wrestler_ids" of the player lose their "wrestler_damages"; the wrestlers changed.</summary>
        private JsonArray TakeDamage(ServerRequest r)
        {
            var changed = new JsonArray();
            List<string> ids = Json.Strings(r.BodyJson, "wrestler_ids");
            List<string> damages = Json.Strings(r.BodyJson, "wrestler_damages");
            for (int i = 0; i < ids.Count && i < damages.Count; i++)
            {
                JsonObject wrestler = r.Player.Wrestlers.FirstOrDefault(w => Json.Str(w, "ID") == ids[i]);
                int damage;
                if (wrestler == null || !int.TryParse(damages[i], out damage))
                    continue;
                SetHP(wrestler, CurrentHP(wrestler) - Math.Max(0, damage));
                changed.Add(wrestler.DeepClone());
            }
            return changed;
        }

        /// <summary>
        /// Body {"wrestler_id"}: a hurt wrestler of the player's is healed with health packs. One
        /// pack heals MiscParams' HealthPackHealAmount; the full heal (heal_max) takes the packs
        /// that fill the wrestler (an injured one pays HealthPackRemoveInjuryCost more), or all the
        /// player holds when they fall short. No such wrestler, or one at full health, is
        /// INVALID_INPUT; no pack is NOT_ENOUGH_RESOURCES. The reply is the packs left, then the
        /// wrestler.
        /// </summary>
        private ServerReply Heal(ServerRequest r, bool full)
        {
            JsonObject wrestler = r.Player.Wrestlers.FirstOrDefault(w => Json.Str(w, "ID") == r.Param("wrestler_id"));
            if (wrestler == null)
                return Reply(Msg(MessageType.HEAL_WRESTLER, INVALID_INPUT));
            int max = MaxHP(wrestler);
            int current = CurrentHP(wrestler);
            if (current >= max)
                return Reply(Msg(MessageType.HEAL_WRESTLER, INVALID_INPUT));
            int have;
            r.Player.Currencies.TryGetValue(HEALTH_PACK, out have);
            if (have < 1)
                return Reply(Msg(MessageType.HEAL_WRESTLER, NOT_ENOUGH_RESOURCES));

            int perPack = (int)Misc("HealthPackHealAmount", 4000);
            int injuryCost = current == 0 ? (int)Misc("HealthPackRemoveInjuryCost", 1) : 0;
            int packs = 1;
            int healed = perPack;
            if (full)
            {
                int missing = max - current + (current == 0 ? 1 : 0);
                packs = Math.Min(have, injuryCost + (missing + perPack - 1) / perPack);
                healed = Math.Max(0, packs - injuryCost) * perPack;
            }
            r.Player.Currencies[HEALTH_PACK] = have - packs;
            SetHP(wrestler, Math.Min(max, current + healed));
            return Reply(Msg(MessageType.GET_CURRENCY, 0, new JsonArray(HEALTH_PACK, have - packs)),
                Msg(MessageType.HEAL_WRESTLER, 0, wrestler.DeepClone()));
        }

        /// <summary>The quest's row on the difficulty, else its row on the first one (as the client's quest table gives it).</summary>
        private JsonObject QuestRow(string questId, int difficulty)
        {
            List<JsonObject> rows = Table("Quest").Where(q => Json.Str(q, "ID") == questId).ToList();
            return rows.FirstOrDefault(q => Json.Long(q, "Difficulty") == difficulty) ?? rows.FirstOrDefault();
        }

        /// <summary>
        /// Open on the difficulty: the progress has it (played or opened), or it is the first quest
        /// of its league there (the league's first-difficulty quests when it has none there) and
        /// the league is open, as the client's progress tells (WPPVEProgressionData.IsQuestUnlocked).
        /// </summary>
        private bool IsQuestOpen(JsonObject progress, JsonObject quest, int difficulty)
        {
            string questId = Json.Str(quest, "ID");
            if (Section(Section(progress, "Quests"), difficulty.ToString()).ContainsKey(questId))
                return true;
            string league = Json.Str(quest, "LeagueID");
            JsonArray open = Section(progress, "Leagues")[difficulty.ToString()] as JsonArray;
            if (open == null || !open.Any(l => l != null && l.GetValue<string>() == league))
                return false;
            List<JsonObject> quests = Table("Quest").Where(q => Json.Str(q, "LeagueID") == league && Json.Long(q, "Difficulty") == difficulty).ToList();
            if (quests.Count == 0)
                quests = Table("Quest").Where(q => Json.Str(q, "LeagueID") == league && Json.Long(q, "Difficulty") == 0).ToList();
            return quests.Count > 0 && Json.Str(quests[0], "ID") == questId;
        }

        /// <summary>
        /// The quests the quest's node leads to on its league's map for the difficulty (the first
        /// difficulty's map when there is none), over the path points between.
        /// </summary>
        private List<string> NextQuests(JsonObject quest, int difficulty)
        {
            var next = new List<string>();
            List<JsonObject> maps = Table("MapNodeTemplate").Where(m => Json.Str(m, "LeagueID") == Json.Str(quest, "LeagueID")).ToList();
            JsonObject map = maps.FirstOrDefault(m => Json.Long(m, "Difficulty") == difficulty) ?? maps.FirstOrDefault(m => Json.Long(m, "Difficulty") == 0);
            JsonObject assign = map == null ? null : map["Assign"] as JsonObject;
            string path = map == null || string.IsNullOrEmpty(FilesFolder) ? null
                : System.IO.Path.Combine(FilesFolder, "StreamingAssets", "Blueprints", Json.Str(map, "MapNodeJson") + ".json");
            if (assign == null || path == null || !System.IO.File.Exists(path))
                return next;
            List<JsonObject> nodes = ((JsonArray)JsonNode.Parse(System.IO.File.ReadAllText(path))).OfType<JsonObject>().ToList();
            Func<string, JsonObject> node = id => nodes.FirstOrDefault(n => Json.Str(n, "nid") == id);
            JsonObject from = nodes.FirstOrDefault(n => Json.Str(assign, Json.Str(n, "nid")) == Json.Str(quest, "ID"));
            foreach (string start in from == null ? new string[0] : new[] { Json.Str(from, "n1"), Json.Str(from, "n2") })
            {
                JsonObject at = node(start);
                for (int steps = 0; at != null && Json.Str(at, "t") == "PATH" && steps < 6; steps++)
                    at = node(string.IsNullOrEmpty(Json.Str(at, "n1")) ? Json.Str(at, "n2") : Json.Str(at, "n1"));
                string questId = at == null ? null : Json.Str(assign, Json.Str(at, "nid"));
                if (!string.IsNullOrEmpty(questId) && !next.Contains(questId))
                    next.Add(questId);
            }
            return next;
        }

        private static void OpenLeague(JsonObject progress, string difficulty, string league)
        {
            JsonObject leagues = Obj(progress, "Leagues");
            JsonArray open = leagues[difficulty] as JsonArray;
            if (open == null)
                leagues[difficulty] = open = new JsonArray();
            if (!open.Any(l => l != null && l.GetValue<string>() == league))
                open.Add(league);
        }

        /// <summary>Keeps the better of the quest's stars and these (0 opens it unplayed).</summary>
        private static void RecordStars(JsonObject progress, int difficulty, string questId, int stars)
        {
            JsonObject quests = Obj(Obj(progress, "Quests"), difficulty.ToString());
            quests[questId] = Math.Max(stars, (int)Json.Long(quests, questId));
        }

        /// <summary>
        /// The progress a save carries, with what the server recorded that it lacks (a save posted
        /// before the client took a match's end in): the better stars of each quest, every open
        /// league.
        /// </summary>
        internal static JsonObject KeepPveProgress(JsonObject kept, JsonObject saved)
        {
            foreach (KeyValuePair<string, JsonNode> perDifficulty in Section(kept, "Quests"))
                foreach (KeyValuePair<string, JsonNode> quest in Section(Section(kept, "Quests"), perDifficulty.Key))
                    RecordStars(saved, int.Parse(perDifficulty.Key), quest.Key, (int)Json.Long(Section(Section(kept, "Quests"), perDifficulty.Key), quest.Key));
            foreach (KeyValuePair<string, JsonNode> perDifficulty in Section(kept, "Leagues"))
                foreach (string league in ((perDifficulty.Value as JsonArray) ?? new JsonArray()).Select(l => l.GetValue<string>()).ToList())
                    OpenLeague(saved, perDifficulty.Key, league);
            return saved;
        }

        /// <summary>The object under the key to read, a detached empty one when it has none (Obj makes and keeps one).</summary>
        private static JsonObject Section(JsonObject o, string key)
        {
            return o[key] as JsonObject ?? new JsonObject();
        }

        /// <summary>
        /// The wrestler's full health at its level, as the client works it out (WrestlerItem.HP):
        /// from its row's MinHP (b0) to MaxHP (b1) over its levels, by its growth factor (b14).
        /// </summary>
        private int MaxHP(JsonObject wrestler)
        {
            JsonObject row = Row("Wrestler", Json.Str(wrestler, "ID"));
            if (row == null)
                return 0;
            int maxLevel = (int)Number(row, "a7");
            JsonObject table = Row("XPTable", Json.Str(row, "a6"));
            List<long> steps = (Json.Str(table, "XP") ?? "").Split(',').Select(x => { long v; return long.TryParse(x, out v) ? v : long.MaxValue; }).ToList();
            long xp = Json.Long(wrestler, "xp");
            int level = 1;
            for (int i = 1; i < steps.Count && xp >= steps[i]; i++)
                level = i + 1;
            level = Math.Max(1, Math.Min(level, maxLevel));
            double min = Number(row, "b0"), max = Number(row, "b1"), growth = Number(row, "b14");
            double share = maxLevel <= 1 ? 0 : Math.Pow((double)(level - 1) / (maxLevel - 1), growth > 0 ? growth : 1);
            return (int)Math.Round(min + (max - min) * share);
        }

        /// <summary>
        /// The wrestler's health now (WrestlerItem.GetCurrentHP): full when none was set, else the
        /// health set ("hp" at "hp_time") and what it recovered since at its row's rate (e4, a
        /// minute); one set to 0 is injured for its rarity's InjuryTimeInMin and recovers after.
        /// </summary>
        private int CurrentHP(JsonObject wrestler)
        {
            int max = MaxHP(wrestler);
            if (wrestler["hp"] == null)
                return max;
            JsonObject row = Row("Wrestler", Json.Str(wrestler, "ID"));
            long hp = Json.Long(wrestler, "hp");
            long from = Json.Long(wrestler, "hp_time");
            if (hp <= 0)
                from += (long)Misc("InjuryTimeInMin_" + (long)Number(row, "a0") + "Star", 10000) * 60;
            if (Now() < from)
                return 0;
            double rate = row == null ? 0 : Number(row, "e4");
            double perMinute = Misc("HPRecoveryScalingWithHP", 0) != 0 ? max * rate / 100.0 : rate;
            return (int)Math.Min(max, Math.Floor(hp + (Now() - from) * Math.Max(0, perMinute) / 60.0));
        }

        private static void SetHP(JsonObject wrestler, int hp)
        {
            wrestler["hp"] = Math.Max(0, hp);
            wrestler["hp_time"] = Now();
        }
    }
}
