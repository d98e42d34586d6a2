// Mail and notifications (jobs MAIL1-MAIL4) through the front end a returning player reaches: the
// mailbox menu and its claims, the server's notifications, the local reminders, the push component.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MailTests
    {
        internal static string PlayerId { get { return GameHost.Host.Server.FindPlayerByDevice(SystemInfo.deviceUniqueIdentifier).PlayerId; } }

        internal static int Gold { get { return Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SoftCurrency; } }

        /// <summary>
        /// A returning player: setup puts things on the server for it (the player's id given), then
        /// the front end is reached and the game notices' requests on entering it are done.
        /// </summary>
        internal static GameRun StartInFrontEnd(Action<string> setup = null)
        {
            var run = new GameRun();
            run.StartAsReturningPlayer();
            if (setup != null) setup(PlayerId);
            run.WaitForHome();
            return run;
        }

        static List<string> MailRows()
        {
            Transform list = GameObject.Find("Mailbox/Mailbox_Root/List").transform;
            return Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i)).Where(t => t.gameObject.activeSelf).Select(t => t.name).ToList();
        }

        static void OpenMailbox(GameRun run, int rows)
        {
            run.Do("click BottomMenu/Mailbox");
            run.RunUntil(() => GameObject.Find("Mailbox/Mailbox_Root") != null && MailRows().Count == rows && !Singleton<ICMultiplayer>.Instance.IsBlocked());
        }

        // MAIL1: the mailbox lists the server's mails newest first; a reward's claim adds it to the
        // player's data and it leaves the list, also after a restart; the message stays.
        [Fact]
        public void TheMailboxListsTheInboxAndAClaimedRewardLeavesIt()
        {
            string message = null, gift = null;
            using (var run = StartInFrontEnd(id =>
            {
                message = GameHost.Host.Server.SendMail(id, "Inbox", "Welcome", "Hello champion");
                gift = GameHost.Host.Server.SendMail(id, "Inbox", "A gift", "Some gold", "SoftCurrency:300");
            }))
            {
                OpenMailbox(run, 2);
                Assert.Equal(new[] { gift, message }, MailRows());
                Assert.Equal("Some gold", GameObject.Find("Mailbox/Mailbox_Root/List/" + gift + "/Message").GetComponent<UnityEngine.UI.Text>().text);

                int gold = Gold;
                run.Do("click Mailbox/Mailbox_Root/List/" + gift + "/Claim");
                run.RunUntil(() => Gold == gold + 300 && MailRows().Count == 1);
                Assert.Equal(new[] { message }, MailRows());

                run.Restart();
                run.WaitForHome();
                Assert.Equal(gold + 300, Gold);
                OpenMailbox(run, 1);
                Assert.Equal(new[] { message }, MailRows());
            }
        }

        // MAIL1: the server gives a reward once: a second claim of it, or a claim of a plain message,
        // is refused and adds nothing.
        [Fact]
        public void ARewardIsTakenOnceAndAMessageHasNone()
        {
            using (var run = StartInFrontEnd(id =>
            {
                GameHost.Host.Server.SendMail(id, "Inbox", "Welcome", "Hello champion");
                GameHost.Host.Server.SendMail(id, "Inbox", "A gift", "Some gold", "SoftCurrency:300");
            }))
            {
                List<MailData> inbox = Singleton<MailManager>.Instance.GetMailBox("Inbox").List;
                MailData gift = inbox[0], message = inbox[1];
                int gold = Gold;
                var results = new List<bool>();
                Singleton<MailManager>.Instance.ClaimMailRewards(gift, (ok, d) => results.Add(ok));
                run.RunUntil(() => results.Count == 1);
                gift.IsClaimed = false;
                Singleton<MailManager>.Instance.ClaimMailRewards(gift, (ok, d) => results.Add(ok));
                run.RunUntil(() => results.Count == 2);
                Singleton<MailManager>.Instance.ClaimMailRewards(message, (ok, d) => results.Add(ok));
                run.RunUntil(() => results.Count == 3);

                Assert.Equal(new[] { true, false, false }, results);
                Assert.Equal(gold + 300, Gold);
                Assert.False(message.IsClaimed);
            }
        }

        // MAIL2: the front end fetches the player's notifications; the ones that need no answer are
        // acknowledged at once, a general reward is never listed, and a manual one leaves the
        // server once the player acknowledges it.
        [Fact]
        public void NotificationsAreFetchedAndAcknowledged()
        {
            using (var run = StartInFrontEnd(id =>
            {
                GameHost.Host.Server.Notify(id, "MilestoneReward");
                GameHost.Host.Server.Notify(id, "LeagueChange", "UserNotificationAutoAck");
                GameHost.Host.Server.Notify(id, "GeneralReward", "UserNotificationAutoAck");
            }))
            {
                List<WPNotification> shown = Singleton<ICMultiplayer>.Instance.notifications;
                Assert.Equal(new[] { typeof(WPNotificationMilestoneReward), typeof(WPNotificationLeagueChange) }, shown.Select(n => n.GetType()));
                run.RunUntil(() => GameHost.Host.Server.PendingNotifications(PlayerId).Count == 1);
                Assert.Equal(shown[0].id, GameHost.Host.Server.PendingNotifications(PlayerId).Single());

                Singleton<ICMultiplayer>.Instance.ExecuteAcknowledgeNotification(shown[0].id);
                run.RunUntil(() => GameHost.Host.Server.PendingNotifications(PlayerId).Count == 0);
                Assert.Single(Singleton<ICMultiplayer>.Instance.notifications);
            }
        }

        // MAIL3: going to the background schedules the reminder of unread mail with a reward; coming
        // back cancels it; with local notifications off nothing is scheduled.
        [Fact]
        public void TheBackgroundSchedulesTheMailReminderUnlessTurnedOff()
        {
            using (var run = StartInFrontEnd(id => GameHost.Host.Server.SendMail(id, "Inbox", "A gift", "Some gold", "SoftCurrency:300")))
            {
                run.Do("pause");
                Assert.Equal(new[] { LORNETIALocalization.Get("!!LOCAL_PUSH_UNREAD_REWARD_AND_MESSAGE") }, EtceteraAndroid.ScheduledNotifications);
                run.Do("resume");
                Assert.Empty(EtceteraAndroid.ScheduledNotifications);

                Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.LocalNotificationsEnabled = false;
                run.Do("pause");
                Assert.Empty(EtceteraAndroid.ScheduledNotifications);
                run.Do("resume");
            }
        }

        // MAIL4: the push component starts with the platform; a push the player opens takes its deep
        // link into the front end (here the missions menu).
        [Fact]
        public void APushDeepLinkOpensItsMenu()
        {
            using (var run = StartInFrontEnd())
            {
                Assert.NotNull(GameObject.Find("Promo"));
                AirshipPushService.OpenPush("app://dat.action.Missions");
                run.RunUntil(() => GameRun.TopScreen == "frontEnd_missions", 600);
            }
        }
    }
}
