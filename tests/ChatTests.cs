// Chat (job FAC9): the faction chat on the faction home (typing, the history on entering and
// after a restart, a joiner's start), the faction's help requests with their updates and
// removals, milestone and trainer-build rows, and the global chat room.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ChatTests
    {
        const string Home = FactionTests.Screens + AllianceMainController.FactionHomeScreenName + "/";

        /// <summary>The faction home's chat rows, oldest first: their texts.</summary>
        static string[] Rows()
        {
            ChatScrollerController chat = Singleton<UIManager>.Instance.TryGetScreen<FactionHomeController>().GetComponentInChildren<ChatScrollerController>();
            return chat.GetData().Cast<FactionMessageTileData>().Select(row => row.message).ToArray();
        }

        /// <summary>An entry published on a channel as the client writes its chat entries.</summary>
        static void Say(OtherPlayer who, string channel, ChatEntryInfo entry)
        {
            entry.UDID = who.Id;
            entry.UserName = "Rival";
            entry.TimeOfSubmission = TFUtils.ServerTimeUtc;
            entry.TimestampSubmissionMS = TFUtils.UTCToEpochTimeMillis(entry.TimeOfSubmission);
            who.Call("chat/publish", new JsonObject { ["channel"] = channel, ["message"] = entry.Serialize() });
        }

        static OtherPlayer JoinPlayersFaction(string device)
        {
            var other = new OtherPlayer(device);
            Assert.Equal(0, other.Join(GameHost.Host.Server.Factions.Single()));
            return other;
        }

        // FAC9, FAC1: a message typed on the faction home is published and shows in its chat,
        // another member's shows as it comes, and both are in the history after a restart; a blank
        // message is not sent.
        [Fact]
        public void AMessageTypedInTheFactionChatShowsAndIsInItsHistoryAfterARestart()
        {
            using (var run = FactionTests.StartInFrontEnd())
            {
                FactionTests.CreateFaction(run, "Iron Fist");
                OtherPlayer other = JoinPlayersFaction("second-device");
                FactionTests.OpenFactionHome(run);

                run.Do("type " + Home + "ChatInput \"   \"");
                run.Do("click " + Home + "Send");
                Assert.Equal("   ", GameObject.Find(Home + "ChatInput").GetComponent<UnityEngine.UI.InputField>().text);

                run.Do("type " + Home + "ChatInput Hello faction");
                run.Do("click " + Home + "Send");
                run.RunUntil(() => Rows().Contains("Hello faction"));
                Assert.Equal("", GameObject.Find(Home + "ChatInput").GetComponent<UnityEngine.UI.InputField>().text);
                Say(other, "Chat" + FactionTests.Faction.ID, new ChatEntryInfo { Message = "Hi there" });
                run.RunUntil(() => Rows().LastOrDefault() == "Hi there");
                Assert.NotNull(GameObject.Find(Home + "Chat/Container/ChatEntry_v2(Clone)"));

                run.Restart();
                run.RunUntil(() => GameRun.Scene == "FrontEnd" && GameRun.TopScreen == BottomMenuController.HomeScreenName, 3000);
                FactionTests.Idle(run);
                FactionTests.OpenFactionHome(run);
                run.RunUntil(() => Rows().Contains("Hi there"));
                string[] rows = Rows();
                Assert.True(Array.IndexOf(rows, "!!FACTION_SYS_MES_CREATED") < Array.IndexOf(rows, "Hello faction") && Array.IndexOf(rows, "Hello faction") < Array.IndexOf(rows, "Hi there"));
            }
        }

        // FAC9: after a restart the chat shows its newest page; dragging it to its top loads the
        // older messages page by page down to the first, and the jump buttons follow the position,
        // also once a jump's glide is over.
        [Fact]
        public void AfterARestartDraggingTheChatToItsTopReachesTheOlderMessages()
        {
            using (var run = FactionTests.StartInFrontEnd())
            {
                FactionTests.CreateFaction(run, "Iron Fist");
                OtherPlayer other = JoinPlayersFaction("second-device");
                for (int i = 1; i <= 20; i++)
                {
                    Say(other, "Chat" + FactionTests.Faction.ID, new ChatEntryInfo { Message = "Line " + i });
                }
                run.Restart();
                run.RunUntil(() => GameRun.Scene == "FrontEnd" && GameRun.TopScreen == BottomMenuController.HomeScreenName, 3000);
                FactionTests.Idle(run);
                FactionTests.OpenFactionHome(run);
                run.RunUntil(() => Rows().Length == 9);
                Assert.Equal("Line 12", Rows()[0]);
                Assert.True(GameRun.Shown(Home + "JumpBack"));

                DragChat(run, false);
                Assert.False(GameRun.Shown(Home + "JumpBack"));
                Assert.True(GameRun.Shown(Home + "JumpUp"));
                DragChat(run, true);
                run.RunUntil(() => Rows().Length == 18);
                Assert.Equal("Line 3", Rows()[0]);
                Assert.True(GameRun.Shown(Home + "JumpBack"));
                DragChat(run, false);
                DragChat(run, true);
                run.RunUntil(() => Rows().First() == "!!FACTION_SYS_MES_CREATED");

                run.Do("click " + Home + "JumpBack");
                run.RunUntil(() => GameRun.Shown(Home + "JumpUp"));
                Assert.False(GameRun.Shown(Home + "JumpBack"));
                Assert.Equal("Line 20", Rows().Last());
            }
        }

        /// <summary>Drags the faction chat from its first row shown onto its last (up to older messages), or back.</summary>
        static void DragChat(GameRun run, bool toOlder)
        {
            Transform[] rows = GameObject.Find(Home + "Chat/Container").transform.Cast<Transform>().ToArray();
            Func<int, string> path = k => "\"" + Home + "Chat/Container/" + rows[k].name + "#" + rows.Take(k + 1).Count(row => row.name == rows[k].name) + "\"";
            string top = path(0), bottom = path(rows.Length - 1);
            Assert.Equal("", run.Do("drag " + (toOlder ? top + " " + bottom : bottom + " " + top)));
            run.Do("frames 120");
        }

        // FAC9: a player who joins sees the faction chat from their joining on, not what was said
        // before it.
        [Fact]
        public void AJoinerSeesTheFactionChatFromTheirJoiningOn()
        {
            using (var run = FactionTests.StartInFrontEnd())
            {
                var other = new OtherPlayer("second-device", 20000);
                FactionRecord wolves = other.CreateFaction("Wolves");
                Say(other, "Chat" + wolves.Id, new ChatEntryInfo { Message = "Before you came" });

                Multiplayer.Multiplayer.JoinAlliance(Singleton<SessionManager>.Instance.theSession, wolves.Id).Execute();
                run.RunUntil(() => FactionTests.Faction.ID == wolves.Id);
                FactionTests.Idle(run);
                Say(other, "Chat" + wolves.Id, new ChatEntryInfo { Message = "Welcome" });
                FactionTests.OpenFactionHome(run);
                run.RunUntil(() => Rows().Length == 2);
                Assert.Equal(new[] { "!!FACTION_SYS_MES_JOINED", "Welcome" }, Rows());
            }
        }

        // FAC9: a member's help request shows in the faction chat with its progress, a member's
        // help moves it on and its removal takes it out; a second request for the same wrestler is
        // refused.
        [Fact]
        public void AMembersHelpRequestShowsWithItsProgressAndGoesWhenRemoved()
        {
            using (var run = FactionTests.StartInFrontEnd())
            {
                FactionTests.CreateFaction(run, "Iron Fist");
                OtherPlayer injured = JoinPlayersFaction("second-device");
                JoinPlayersFaction("third-device");
                long recovery = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600;
                injured.Record.Wrestlers.Add(new JsonObject { ["ID"] = "SS_1", ["hp"] = 0, ["hp_time"] = recovery });
                JsonObject asked = injured.Call("wp_healtask/request_heal/", new JsonObject { ["wrestler_id"] = "SS_1" });
                Assert.Equal(0, injured.Error(asked, ICMPMessageType.HEAL_REQUEST_SENT));
                asked = injured.Call("wp_healtask/request_heal/", new JsonObject { ["wrestler_id"] = "SS_1" });
                Assert.Equal(-32, injured.Error(asked, ICMPMessageType.HEAL_REQUEST_SENT));

                FactionTests.OpenFactionHome(run);
                run.RunUntil(() => HelpTile() != null);
                Assert.Equal("0/2", HelpText(HelpTile(), "Progress"));
                Assert.NotEqual("", HelpText(HelpTile(), "Expires"));
                // The other rows show no help part.
                var others = UnityEngine.Object.FindObjectsOfType<FactionMessageTileController>().Where(tile => tile.gameObject.activeInHierarchy && tile.data != null && !(tile.data.chatInfo is AllianceHelpChat)).ToArray();
                Assert.NotEmpty(others);
                Assert.All(others, tile => Assert.False(tile.transform.Find("Help").gameObject.activeSelf));

                var update = new JsonObject { ["UserId"] = injured.Id, ["wrestlerId"] = "SS_1", ["timeSubmission"] = (long)GameHost.Host.Server.Factions.Single().HelpRequests.Single()["timeSubmission"],
                    ["progressCurrent"] = 1, ["progressMax"] = 2, ["helperPlayerId"] = "p999999" };
                string channel = "Chat" + FactionTests.Faction.ID;
                injured.Call("chat/publish", new JsonObject { ["channel"] = channel, ["message"] = LocalGameServer.Msg(ICMPMessageType.GET_ACCEPT_HEAL, 0, update).ToJsonString() });
                run.RunUntil(() => HelpText(HelpTile(), "Progress") == "1/2");

                injured.Call("chat/publish", new JsonObject { ["channel"] = channel, ["message"] = LocalGameServer.Msg(ICMPMessageType.REMOVE_HEAL_REQUEST, 0, update.DeepClone()).ToJsonString() });
                run.RunUntil(() => HelpTile() == null);
            }
        }

        /// <summary>A text of the help part of a row.</summary>
        static string HelpText(FactionMessageTileController tile, string text)
        {
            return tile.transform.Find("Help/" + text).GetComponent<UnityEngine.UI.Text>().text;
        }

        /// <summary>The faction home's row of a help request shown, or null.</summary>
        static FactionMessageTileController HelpTile()
        {
            return UnityEngine.Object.FindObjectsOfType<FactionMessageTileController>()
                .FirstOrDefault(tile => tile.gameObject.activeInHierarchy && tile.data != null && tile.data.chatInfo is AllianceHelpChat && Rows().Length > 0
                    && Singleton<UIManager>.Instance.TryGetScreen<FactionHomeController>().GetComponentInChildren<ChatScrollerController>().GetData().Contains(tile.data));
        }

        // FAC9: milestone and trainer-build entries get their own rows; a trainer build is left
        // out while trainers are off.
        [Fact]
        public void MilestonesAndTrainerBuildsGetTheirOwnRows()
        {
            using (var run = FactionTests.StartInFrontEnd())
            {
                FactionTests.CreateFaction(run, "Iron Fist");
                OtherPlayer other = JoinPlayersFaction("second-device");
                string channel = "Chat" + FactionTests.Faction.ID;
                FactionTests.OpenFactionHome(run);
                Say(other, channel, new ChatEntryInfo { Type = ChatEntryInfo.EType.TrainerBuilds, Message = "Off build" });
                Say(other, channel, new MileStoneChatEntry { Type = ChatEntryInfo.EType.MileStone_PVE, Message = "Milestone" });
                run.RunUntil(() => Rows().Contains("Milestone"));
                Assert.NotNull(GameObject.Find(Home + "Chat/Container/Chat_faction_milestone(Clone)"));
                Assert.DoesNotContain("Off build", Rows());

                Singleton<UIManager>.Instance.DevTrainer_Active = true;
                Say(other, channel, new ChatEntryInfo { Type = ChatEntryInfo.EType.TrainerBuilds, Message = "Build" });
                run.RunUntil(() => Rows().Contains("Build"));
                Assert.NotNull(GameObject.Find(Home + "Chat/Container/Chat_faction_trainer_build(Clone)"));
            }
        }

        // FAC9: the front end joins the global chat room kept in the preferences (the first one);
        // another player's message there is taken and raises the global chat counter.
        [Fact]
        public void TheGlobalChatRoomIsJoinedAndAnothersMessageRaisesItsCounter()
        {
            using (var run = FactionTests.StartInFrontEnd())
            {
                ChatChannel global = Singleton<ChatChannelManager>.Instance.GetChannel(ChatChannelType.GLOBAL);
                run.RunUntil(() => global.channelName == GlobalChatChannel.CHANNEL_PREFIX + "0");
                Say(new OtherPlayer("second-device"), global.channelName, new ChatEntryInfo { Message = "Anyone here?" });
                run.RunUntil(() => global.chatEntries.Any(e => e.Message == "Anyone here?"));
                Assert.Equal(1, Singleton<StackCountManager>.Instance.Get(StackCountType.stack_GlobalChat));
            }
        }
    }
}
