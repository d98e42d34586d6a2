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
    /// acknowledged, "missions" {"progress": {id: n}, "claimed": [id...], "completed": n} and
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

        private readonly List<JsonObject> broadcasts = new List<JsonObject>();

        #region Test hooks

        /// <summary>Puts a mail in the player's mailbox; rewards are "item:amount". Returns its id.</summary>
        public string SendMail(string playerId, string mailbox, string subject, string message, params string[] rewards)
        {
            lock (gate)
            {
                JsonObject mail = Need(playerId).Mail;
                long id = Json.Long(mail, "next_id") + 1;
                mail["next_id"] = id;
                Box(mail, mailbox).Add(new JsonObject
                {
                    ["id"] = "mail" + id, ["subject"] = subject, ["message"] = message, ["is_read"] = false, ["is_claimed"] = false,
                    ["rewards"] = new JsonArray(rewards.Select(x => (JsonNode)x).ToArray()), ["custom_data"] = new JsonObject(),
                    ["sent"] = Now(),
                });
                SaveData();
                return "mail" + id;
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
            NotServed(MessageType.DUMP_MISSION, "mission/dump_mission/");
            NotServed(MessageType.RUSH_MISSION, "mission/rush_mission/");
            NotServed(MessageType.CLAIM_MISSION_GRAB_BAG, "mission/claim_grab_bag/");

            Route("wp_userdata/get_daily_rewards/", DailyReward);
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
            JsonArray claimed = List(missions, "claimed");
            JsonObject row = MissionRows().FirstOrDefault(m => Json.Str(m, "ID") == id);
            if (row == null || Json.Strings(missions, "claimed").Contains(id))
                return Reply(Msg(MessageType.CLAIM_MISSION, NOT_FOUND));
            if (Json.Long(Obj(missions, "progress"), id) < Json.Long(row, "Target"))
                return Reply(Msg(MessageType.CLAIM_MISSION, NOT_FINISHED));
            claimed.Add(id);
            missions["completed"] = Json.Long(missions, "completed") + 1;
            var messages = new List<JsonArray> { Msg(MessageType.CLAIM_MISSION, 0, Missions(r.Player)) };
            Grant(r.Player, Json.Str(row, "Reward"), messages);
            return Reply(messages.ToArray());
        }

        /// <summary>{"reward_id", "progress", "missions": [...]}: the table's missions not yet claimed.</summary>
        private JsonObject Missions(PlayerRecord p)
        {
            JsonObject state = Obj(p.Mail, "missions");
            JsonObject progress = Obj(state, "progress");
            List<string> claimed = Json.Strings(state, "claimed");
            var list = new JsonArray();
            foreach (JsonObject row in MissionRows().Where(m => !claimed.Contains(Json.Str(m, "ID"))))
            {
                string id = Json.Str(row, "ID");
                list.Add(new JsonObject
                {
                    ["id"] = id, ["title"] = Json.Str(row, "Title"), ["description"] = Json.Str(row, "Description"),
                    ["type"] = Json.Str(row, "Condition"), ["progress"] = Json.Long(progress, id), ["target"] = Json.Long(row, "Target"),
                    ["reward"] = Json.Str(row, "Reward"), ["time_limit"] = 0, ["dump_timer"] = 0, ["speedup_cost"] = 0,
                });
            }
            return new JsonObject { ["reward_id"] = "", ["progress"] = Json.Long(state, "completed"), ["missions"] = list };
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
