// Part of the plain stand-in for the game's server (not the real server): the player's mailboxes,
// notifications, missions and daily reward, kept in PlayerRecord.Mail.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using MessageType = ICMPMessageType;

namespace GameServer
{
    /// <summary>
    /// PlayerRecord.Mail holds: "boxes" {mailbox name: [mail...]} (a mail as MailData reads it:
    /// "id", "subject", "message", "is_read", "is_claimed", "rewards" ["item:amount"...],
    /// "custom_data"), "notifications" [{"id", "notify_id", "ts" (ms), "category"}...] not yet
    /// acknowledged, "missions" {"progress": {id: n}, "listed": [id...] (the player's missions now),
    /// "claimed": [id...], "trashed": [id...], "waits": {id: Unix seconds a trashed mission's
    /// replacement waits until}, "completed": n (claims toward the completion bag)} and
    /// "daily" {"last": Unix seconds, "day": n}. Missions are the rows of the mission table, daily
    /// rewards the days of the daily reward table (StreamingAssets/Blueprints in FilesFolder). A
    /// reward "item:amount" is granted as the client reads it: a "TKN_" item is a token, a
    /// "Poster_" item a poster, PlayerRankXP the rank XP, anything else a currency; each grant
    /// adds the message that tells the client its new total.
    /// </summary>
    public sealed partial class LocalGameServer
    {
        private const int NOT_FOUND = -13;
        private const int NOTHING_TO_CLAIM = -12;
        private const int NOT_FINISHED = -14;
        private const int SPEEDUP_NOT_APPLICABLE = -41;

        /// <summary>How many missions a player has at once (the mission table's first rows at first).</summary>
        private const int MissionSlots = 4;
        /// <summary>The claims the completion bag takes: the missions screen's three checkmarks.</summary>
        private const int MissionsForBag = 3;
        /// <summary>The completion bag: its row of the grab bag table.</summary>
        private const string MissionBag = "MissionBag";
        /// <summary>How long a trashed mission's replacement waits, in seconds, unless rushed.</summary>
        private const long MissionDumpWait = 3600;

        private readonly List<JsonObject> broadcasts = new List<JsonObject>();

        #region Test hooks

        /// <summary>Puts a mail in the player's mailbox; rewards are "item:amount". Returns its id.</summary>
        public string SendMail(string playerId, string mailbox, string subject, string message, params string[] rewards)
        {
            lock (gate)
            {
                string id = AddMail(Need(playerId), mailbox, subject, message, rewards);
                SaveData();
                return id;
            }
        }

        /// <summary>Gives the player a notification of a kind (a WPNotification.NotifyType name).</summary>
        public void Notify(string playerId, string notifyType, string category = "UserNotificationManualAck")
        {
            lock (gate)
            {
                JsonObject mail = Need(playerId).Mail;
                long id = Json.Long(mail, "next_id") + 1;
                mail["next_id"] = id;
                List(mail, "notifications").Add(new JsonObject { ["id"] = "n" + id, ["notify_id"] = notifyType, ["ts"] = NowMs(), ["category"] = category });
                SaveData();
            }
        }

        /// <summary>An announcement to every player (a WPNotification.NotifyType name).</summary>
        public void Broadcast(string notifyType)
        {
            lock (gate)
            {
                broadcasts.Add(new JsonObject { ["id"] = "b" + (broadcasts.Count + 1), ["notify_id"] = notifyType, ["ts"] = NowMs(), ["category"] = "Broadcast" });
            }
        }

        /// <summary>Sets how far the player is in a mission of the mission table.</summary>
        public void SetMissionProgress(string playerId, string missionId, int progress)
        {
            lock (gate)
            {
                Obj(Obj(Need(playerId).Mail, "missions"), "progress")[missionId] = (long)progress;
                SaveData();
            }
        }

        /// <summary>The notifications the player has not acknowledged, by id.</summary>
        public List<string> PendingNotifications(string playerId)
        {
            lock (gate)
            {
                return List(Need(playerId).Mail, "notifications").OfType<JsonObject>().Select(n => Json.Str(n, "id")).ToList();
            }
        }

        #endregion

        private void AddMailRoutes()
        {
            Route("ic_mail/get_mailbox/", r =>
            {
                // Newest first.
                string name = r.Param("mailbox") ?? "Inbox";
                var mails = new JsonArray(Box(r.Player.Mail, name).Reverse().Select(m => m.DeepClone()).ToArray());
                return Reply(Msg(MessageType.GET_MAIL, 0, new JsonObject { ["mailbox"] = name, ["mails"] = mails }));
            });
            Route("ic_mail/read_mail/", r =>
            {
                JsonObject mail = FindMail(r.Player, r.Param("mail_id"));
                if (mail == null)
                    return Reply(Msg(MessageType.GET_MAIL_BODY, NOT_FOUND));
                mail["is_read"] = true;
                return Reply(Msg(MessageType.GET_MAIL_BODY, 0, new JsonObject { ["mail_id"] = Json.Str(mail, "id") }));
            });
            Route("ic_mail/claim_mail_rewards/", ClaimMail);
            Route("ic_syndicate/send_mail/", FactionMail);

            Route("wp_tournament/r6/notify/get/", r =>
            {
                long notifyTs = Json.Long(r.BodyJson, "notify_ts"), broadcastTs = Json.Long(r.BodyJson, "broadcast_ts");
                var user = List(r.Player.Mail, "notifications").OfType<JsonObject>().Where(n => Json.Long(n, "ts") > notifyTs);
                return Reply(Msg(MessageType.GET_NOTIFICATIONS, 0, new JsonObject
                {
                    ["ts"] = NowMs(),
                    ["user_notifies"] = new JsonArray(user.Select(n => n.DeepClone()).ToArray()),
                    ["broadcasts"] = new JsonArray(broadcasts.Where(n => Json.Long(n, "ts") > broadcastTs).Select(n => n.DeepClone()).ToArray()),
                }));
            });
            Route("wp_tournament/r6/notify/ack/", r =>
            {
                List<string> ids = Json.Strings(r.BodyJson, "notify_ids");
                JsonArray notifications = List(r.Player.Mail, "notifications");
                foreach (JsonObject n in notifications.OfType<JsonObject>().Where(n => ids.Contains(Json.Str(n, "id"))).ToList())
                    notifications.Remove(n);
                return Reply(Msg(MessageType.ACKNOWLEDGE_NOTIFICATION, 0));
            });

            Route("mission/get_missions/", r => Reply(Msg(MessageType.GET_MISSIONS, 0, Missions(r.Player))));
            Route("mission/claim_mission/", ClaimMission);
            Route("mission/dump_mission/", DumpMission);
            Route("mission/rush_mission/", RushMission);
            Route("mission/claim_grab_bag/", ClaimMissionBag);

            Route("wp_userdata/get_daily_rewards/", DailyReward);
        }

        /// <summary>Puts a mail in one of the player's mailboxes; returns its id.</summary>
        private static string AddMail(PlayerRecord p, string mailbox, string subject, string message, params string[] rewards)
        {
            long id = Json.Long(p.Mail, "next_id") + 1;
            p.Mail["next_id"] = id;
            Box(p.Mail, mailbox).Add(new JsonObject
            {
                ["id"] = "mail" + id, ["subject"] = subject, ["message"] = message, ["is_read"] = false, ["is_claimed"] = false,
                ["rewards"] = new JsonArray(rewards.Select(x => (JsonNode)x).ToArray()), ["custom_data"] = new JsonObject(),
                ["sent"] = Now(),
            });
            return "mail" + id;
        }

        /// <summary>
        /// Body {"subject", "message"}: the faction's mass message, put in each member's Inbox; sent
        /// by an Officer or a higher role (as the faction details offer it). A player with no
        /// faction is ALLIANCE_NOT_FOUND, a lower role NO_PERMISSION, an empty message INVALID_INPUT.
        /// </summary>
        private ServerReply FactionMail(ServerRequest r)
        {
            FactionRecord f = FactionOf(r.Player);
            if (f == null)
                return Reply(Msg(MessageType.SYNDICATE_SEND_MESSAGE, ALLIANCE_NOT_FOUND));
            if (RankOf(f.RoleOf(r.Player.PlayerId)) < RankOf("Officer"))
                return Reply(Msg(MessageType.SYNDICATE_SEND_MESSAGE, NO_PERMISSION));
            string message = r.Param("message");
            if (string.IsNullOrEmpty(message))
                return Reply(Msg(MessageType.SYNDICATE_SEND_MESSAGE, INVALID_INPUT));
            foreach (KeyValuePair<string, string> member in f.Members)
                AddMail(Need(member.Key), "Inbox", r.Param("subject") ?? "", message);
            return Reply(Msg(MessageType.SYNDICATE_SEND_MESSAGE, 0));
        }

        /// <summary>
        /// Body {"mail_id"}: grants the mail's rewards once. A mail not found is NOT_FOUND; one with
        /// no rewards, or whose rewards were taken, NOTHING_TO_CLAIM.
        /// </summary>
        private ServerReply ClaimMail(ServerRequest r)
        {
            JsonObject mail = FindMail(r.Player, r.Param("mail_id"));
            if (mail == null)
                return Reply(Msg(MessageType.CLAIM_MAIL_REWARDS, NOT_FOUND));
            List<string> rewards = Json.Strings(mail, "rewards");
            if (rewards.Count == 0 || Json.Bool(mail, "is_claimed"))
                return Reply(Msg(MessageType.CLAIM_MAIL_REWARDS, NOTHING_TO_CLAIM));
            mail["is_claimed"] = true;
            mail["is_read"] = true;
            var messages = new List<JsonArray> { Msg(MessageType.CLAIM_MAIL_REWARDS, 0, new JsonObject { ["mail_id"] = Json.Str(mail, "id") }) };
            foreach (string reward in rewards)
                Grant(r.Player, reward, messages);
            return Reply(messages.ToArray());
        }

        /// <summary>
        /// Body {"mission_id"}: grants a finished mission's reward and marks it claimed (it leaves
        /// the list, and counts toward the completion bag). One not in the list is NOT_FOUND, one
        /// short of its target NOT_FINISHED. The reply carries the missions as they are now.
        /// </summary>
        private ServerReply ClaimMission(ServerRequest r)
        {
            string id = r.Param("mission_id") ?? "";
            JsonObject missions = Obj(r.Player.Mail, "missions");
            JsonObject row = MissionRows().FirstOrDefault(m => Json.Str(m, "ID") == id);
            if (row == null || !Listed(missions).Contains(id))
                return Reply(Msg(MessageType.CLAIM_MISSION, NOT_FOUND));
            if (Json.Long(Obj(missions, "progress"), id) < Json.Long(row, "Target"))
                return Reply(Msg(MessageType.CLAIM_MISSION, NOT_FINISHED));
            List(missions, "claimed").Add(id);
            List(missions, "listed").RemoveAt(Listed(missions).IndexOf(id));
            missions["completed"] = Json.Long(missions, "completed") + 1;
            var messages = new List<JsonArray> { Msg(MessageType.CLAIM_MISSION, 0, Missions(r.Player)) };
            Grant(r.Player, Json.Str(row, "Reward"), messages);
            return Reply(messages.ToArray());
        }

        /// <summary>
        /// Body {"mission_id"}: trashes one of the player's missions; it leaves the list for good, and
        /// its place goes to the table's next row of its category the player has not had, which
        /// waits MissionDumpWait before it counts (dump_timer), unless rushed. One not in the list,
        /// or waiting, is NOT_FOUND; a "base" one (never trashed, as its tile tells) INVALID_INPUT.
        /// </summary>
        private ServerReply DumpMission(ServerRequest r)
        {
            string id = r.Param("mission_id") ?? "";
            JsonObject missions = Obj(r.Player.Mail, "missions");
            JsonObject row = MissionRows().FirstOrDefault(m => Json.Str(m, "ID") == id);
            if (row == null || !Listed(missions).Contains(id) || Waiting(missions, id))
                return Reply(Msg(MessageType.DUMP_MISSION, NOT_FOUND));
            if (Json.Str(row, "Category") == "base")
                return Reply(Msg(MessageType.DUMP_MISSION, INVALID_INPUT));
            List(missions, "trashed").Add(id);
            List<string> had = Json.Strings(missions, "claimed").Concat(Json.Strings(missions, "trashed")).Concat(Listed(missions)).ToList();
            string next = MissionRows().Where(m => Json.Str(m, "Category") == Json.Str(row, "Category")).Select(m => Json.Str(m, "ID")).FirstOrDefault(m => !had.Contains(m));
            int slot = Listed(missions).IndexOf(id);
            JsonArray listed = List(missions, "listed");
            listed.RemoveAt(slot);
            if (next != null)
            {
                listed.Insert(slot, next);
                Obj(missions, "waits")[next] = Now() + MissionDumpWait;
            }
            return Reply(Msg(MessageType.DUMP_MISSION, 0, Missions(r.Player)));
        }

        /// <summary>
        /// Body {"mission_id"}: ends a trashed mission's replacement's wait at once, for the game's
        /// MissionRushCost (MiscParams) of hard currency. A mission not waiting is
        /// SPEEDUP_NOT_APPLICABLE; a price the player can't pay NOT_ENOUGH_RESOURCES.
        /// </summary>
        private ServerReply RushMission(ServerRequest r)
        {
            string id = r.Param("mission_id") ?? "";
            JsonObject missions = Obj(r.Player.Mail, "missions");
            if (!Listed(missions).Contains(id) || !Waiting(missions, id))
                return Reply(Msg(MessageType.RUSH_MISSION, SPEEDUP_NOT_APPLICABLE));
            if (!Pay(r.Player, HARD_CURRENCY, (int)MiscParam("MissionRushCost", 50)))
                return Reply(Msg(MessageType.RUSH_MISSION, NOT_ENOUGH_RESOURCES));
            Obj(missions, "waits").Remove(id);
            return Reply(Msg(MessageType.GET_CURRENCY, 0, new JsonArray(HARD_CURRENCY, Held(r.Player, HARD_CURRENCY))),
                Msg(MessageType.RUSH_MISSION, 0, Missions(r.Player)));
        }

        /// <summary>
        /// The completion bag (MissionBag of the grab bag table), once MissionsForBag missions are
        /// claimed: opened as a grab bag (its items kept for the player), and the count starts
        /// again. Fewer claims are NOTHING_TO_CLAIM. The reply lists the items as an opened bag's.
        /// </summary>
        private ServerReply ClaimMissionBag(ServerRequest r)
        {
            JsonObject missions = Obj(r.Player.Mail, "missions");
            if (Json.Long(missions, "completed") < MissionsForBag)
                return Reply(Msg(MessageType.CLAIM_MISSION_GRAB_BAG, NOTHING_TO_CLAIM));
            missions["completed"] = Json.Long(missions, "completed") - MissionsForBag;
            var update = new JsonObject();
            JsonArray items = DrawBag(r.Player, MissionBag, 1, update);
            return Reply(Msg(MessageType.INVENTORY_UPDATE_PARTIAL, 0, update), Msg(MessageType.CLAIM_MISSION_GRAB_BAG, 0, items));
        }

        /// <summary>{"reward_id", "progress", "missions": [...]}: the player's missions now.</summary>
        private JsonObject Missions(PlayerRecord p)
        {
            JsonObject state = Obj(p.Mail, "missions");
            JsonObject progress = Obj(state, "progress");
            var list = new JsonArray();
            foreach (string id in Listed(state))
            {
                JsonObject row = MissionRows().FirstOrDefault(m => Json.Str(m, "ID") == id);
                if (row == null)
                    continue;
                list.Add(new JsonObject
                {
                    ["id"] = id, ["title"] = Json.Str(row, "Title"), ["description"] = Json.Str(row, "Description"),
                    ["type"] = Json.Str(row, "Condition"), ["progress"] = Json.Long(progress, id), ["target"] = Json.Long(row, "Target"),
                    ["reward"] = Json.Str(row, "Reward"), ["time_limit"] = 0, ["dump_timer"] = Waiting(state, id) ? Json.Long(Obj(state, "waits"), id) : 0,
                    ["speedup_cost"] = MiscParam("MissionRushCost", 50),
                });
            }
            return new JsonObject { ["reward_id"] = MissionBag, ["progress"] = Json.Long(state, "completed"), ["missions"] = list };
        }

        /// <summary>The ids of the player's missions now ("listed"); at first the table's first MissionSlots rows not claimed.</summary>
        private List<string> Listed(JsonObject state)
        {
            if (!(state["listed"] is JsonArray))
            {
                List<string> claimed = Json.Strings(state, "claimed");
                state["listed"] = new JsonArray(MissionRows().Select(m => Json.Str(m, "ID")).Where(id => !claimed.Contains(id)).Take(MissionSlots).Select(id => (JsonNode)id).ToArray());
            }
            return Json.Strings(state, "listed");
        }

        /// <summary>Whether the mission is a trashed one's replacement still waiting.</summary>
        private static bool Waiting(JsonObject state, string id)
        {
            return Json.Long(Obj(state, "waits"), id) > Now();
        }

        /// <summary>
        /// The day's reward: once a day has passed since the last, the next day of the daily reward
        /// table (after the last day, the first again) is granted. The reply is [log time, reward...]:
        /// the time the reward was logged, and the rewards given now (none when it was given today).
        /// </summary>
        private ServerReply DailyReward(ServerRequest r)
        {
            JsonObject daily = Obj(r.Player.Mail, "daily");
            long now = Now();
            long last = Json.Long(daily, "last");
            if (now - last < 24 * 3600)
                return Reply(Msg(MessageType.GET_DAILY_REWARDS, 0, new JsonArray(last)));
            List<List<string>> days = DailyRewardDays();
            int day = days.Count == 0 ? 1 : (int)(Json.Long(daily, "day") % days.Count) + 1;
            daily["last"] = now;
            daily["day"] = (long)day;
            List<string> rewards = days.Count == 0 ? new List<string>() : days[day - 1];
            var messages = new List<JsonArray> { Msg(MessageType.GET_DAILY_REWARDS, 0, new JsonArray(new JsonNode[] { now }.Concat(rewards.Select(x => (JsonNode)x)).ToArray())) };
            foreach (string reward in rewards)
                Grant(r.Player, reward, messages);
            return Reply(messages.ToArray());
        }

        /// <summary>Each day's rewards (Reward1..4 of its rows; a "^" row adds to the day before).</summary>
        private List<List<string>> DailyRewardDays()
        {
            var days = new List<List<string>>();
            foreach (JsonObject row in Table("DailyReward"))
            {
                if (days.Count == 0 || Json.Str(row, "ID") != "^")
                    days.Add(new List<string>());
                for (int i = 1; i <= 4; i++)
                {
                    string reward = Json.Str(row, "Reward" + i);
                    if (!string.IsNullOrEmpty(reward))
                        days[days.Count - 1].Add(reward);
                }
            }
            return days;
        }

        /// <summary>Grants "item:amount" (amount 1 when left out) and adds the message with the new total.</summary>
        private static void Grant(PlayerRecord p, string reward, List<JsonArray> messages)
        {
            if (string.IsNullOrEmpty(reward))
                return;
            string[] parts = reward.Split(':');
            string item = parts[0];
            int amount = parts.Length > 1 ? int.Parse(parts[1]) : 1;
            if (item == "PlayerRankXP")
            {
                // The new total, then the XP added: the client checks for a rank-up from the two.
                p.XP += amount;
                messages.Add(Msg(MessageType.GET_XP, 0, p.XP));
                messages.Add(Msg(MessageType.ADD_TO_XP, 0, amount));
                return;
            }
            Dictionary<string, int> counts = item.StartsWith("TKN_", StringComparison.Ordinal) ? p.Tokens
                : item.StartsWith("Poster_", StringComparison.Ordinal) ? p.Posters : p.Currencies;
            int have;
            counts.TryGetValue(item, out have);
            counts[item] = have + amount;
            MessageType type = counts == p.Tokens ? MessageType.ADD_TOKENS : counts == p.Posters ? MessageType.GET_POSTERS : MessageType.ADD_CURRENCY;
            messages.Add(Msg(type, 0, new JsonArray(item, have + amount)));
        }

        private IEnumerable<JsonObject> MissionRows()
        {
            return Table("MissionData");
        }

        private static JsonObject FindMail(PlayerRecord p, string id)
        {
            JsonObject boxes = Obj(p.Mail, "boxes");
            return boxes.Select(b => b.Value as JsonArray).Where(a => a != null)
                .SelectMany(a => a.OfType<JsonObject>()).FirstOrDefault(m => Json.Str(m, "id") == id);
        }

        private static JsonArray Box(JsonObject mail, string name)
        {
            return List(Obj(mail, "boxes"), name);
        }

        private static JsonArray List(JsonObject o, string key)
        {
            return (JsonArray)Child(o, key, new JsonArray());
        }

        private static JsonObject Obj(JsonObject o, string key)
        {
            return (JsonObject)Child(o, key, new JsonObject());
        }

        /// <summary>The object's child at key, the empty node given when it has none of that kind; changes go into it.</summary>
        private static JsonNode Child(JsonObject o, string key, JsonNode empty)
        {
            JsonNode child = o[key];
            if (child == null || child.GetType() != empty.GetType())
            {
                child = empty;
                o[key] = child;
            }
            return child;
        }

        private static long NowMs()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }
    }
}
