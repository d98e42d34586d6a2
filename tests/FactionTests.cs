// Factions (jobs FAC1-FAC7, FAC14): the alliance menu, creating and editing a faction with its
// logo, its home and details, the search and joining, and the rules the server's stand-in keeps,
// through the front end a returning player reaches. A second player talks to the same stand-in
// through its routes (OtherPlayer).
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    using static GameRun;

    /// <summary>Another player of the same server's stand-in, on a device of its own, calling its routes.</summary>
    public sealed class OtherPlayer
    {
        public readonly string Id;
        readonly string token;

        public OtherPlayer(string device, int softCurrency = 0)
        {
            JsonObject data = (JsonObject)Call("account/userLogin", new JsonObject { ["device_id"] = device })["data"];
            Id = (string)data["user_id"];
            token = (string)data["session_token"];
            Record.Currencies["SoftCurrency"] = softCurrency;
        }

        public PlayerRecord Record { get { return GameHost.Host.Server.FindPlayer(Id); } }

        public JsonObject Call(string route, JsonObject body)
        {
            if (token != null)
            {
                body["user_id"] = Id;
                body["session_token"] = token;
            }
            string text = body.ToJsonString();
            ServerReply reply = GameHost.Host.Server.Handle(new ServerRequest { Method = "POST", Route = route.Trim('/'), Body = text, BodyJson = Json.TryParseObject(text) });
            return (JsonObject)JsonNode.Parse(Encoding.UTF8.GetString(reply.Body));
        }

        /// <summary>The error code of the reply's message of this type (0: done).</summary>
        public int Error(JsonObject reply, ICMPMessageType type)
        {
            return ((JsonArray)reply["data"]).OfType<JsonArray>().Where(m => (int)m[0] == (int)type).Select(m => (int)m[1]).First();
        }

        public FactionRecord CreateFaction(string name, string status = "open")
        {
            Call("ic_syndicate/create_syndicate/", new JsonObject { ["name"] = name, ["display_name"] = name, ["symbol"] = "FactionLogo_Star", ["recruitment_status"] = status });
            return GameHost.Host.Server.Factions.First(f => f.Name == name);
        }

        public int Join(FactionRecord faction)
        {
            return Error(Call("ic_syndicate/join_syndicate/", new JsonObject { ["syndicate_id"] = faction.Id }), ICMPMessageType.JOIN_ALLIANCE);
        }
    }

    public class FactionTests
    {
        public const string Screens = "UIManager/m_ScreenRoot/";

        /// <summary>A returning player on the home screen with this much soft currency, here and on the server.</summary>
        public static GameRun StartInFrontEnd(int softCurrency = 20000)
        {
            var run = new GameRun();
            run.StartAsReturningPlayer();
            run.WaitForHome();
            Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SoftCurrency = softCurrency;
            GameHost.Host.Server.FindPlayer(PlayerId).Currencies["SoftCurrency"] = softCurrency;
            return run;
        }

        public static string PlayerId { get { return Singleton<SessionManager>.Instance.PlayerID; } }

        public static AllianceData Faction { get { return Singleton<AllianceManager>.Instance.PlayerAlliance; } }

        public static void Idle(GameRun run, string screen = null)
        {
            run.RunUntil(() => !Singleton<UIManager>.Instance.isScreenBusy && Singleton<UIManager>.Instance.QueueCount == 0 && !Singleton<ICMultiplayer>.Instance.IsBlocked()
                && (screen == null || GameRun.TopScreen == screen));
        }

        /// <summary>Clicks, then runs until the screen named is on top and the stack is idle.</summary>
        public static void Open(GameRun run, string click, string screen)
        {
            Assert.Equal("", run.Do("click \"" + click + "\""));
            Idle(run, screen);
        }

        /// <summary>Creates a faction through the client's own request, as the create form sends it.</summary>
        public static void CreateFaction(GameRun run, string name, string status = "open")
        {
            Multiplayer.Multiplayer.CreateAlliance(Singleton<SessionManager>.Instance.theSession, name, name, "", "Our news", "FactionLogo_Crown", "language", status, "00000000").Execute();
            run.RunUntil(() => Faction.Name == name && GameHost.Host.Server.Factions.Any(f => f.Name == name));
            Idle(run);
        }

        /// <summary>The alliance menu, then the faction home.</summary>
        public static void OpenFactionHome(GameRun run)
        {
            Open(run, "BottomMenu/Alliance", AllianceMainController.prefabName);
            Open(run, Screens + "frontEnd_allianceMain/TopMenu/InAlliance/Home", AllianceMainController.FactionHomeScreenName);
        }

        /// <summary>The alliance search from the alliance menu, then the details of the first faction listed.</summary>
        static void OpenFromSearch(GameRun run, bool details = true)
        {
            Open(run, "BottomMenu/Alliance", AllianceMainController.prefabName);
            Open(run, Screens + "frontEnd_allianceMain/TopMenu/NoAlliance/Search", AllianceSearchController.prefabName);
            if (details)
            {
                Open(run, Screens + "frontEnd_allianceSearch/Results/AllianceTile(Clone)", FactionDetailsController.prefabName);
            }
        }

        /// <summary>The alliance menu, then its create form.</summary>
        static void OpenCreateForm(GameRun run)
        {
            Open(run, "BottomMenu/Alliance", AllianceMainController.prefabName);
            Open(run, Screens + "frontEnd_allianceMain/TopMenu/NoAlliance/Create", FactionEditController.PREFAB_NAME);
        }

        const string Form = Screens + "frontEnd_allianceCreate/";

        /// <summary>Types the name into the create form and presses Create.</summary>
        static void TryCreate(GameRun run, string name)
        {
            run.Do("type " + Form + "Name \"" + name + "\"");
            run.Do("click " + Form + "Create");
        }

        static bool Interactable(string path)
        {
            return GameObject.Find(path).GetComponent<Selectable>().interactable;
        }

        static string Field(string path)
        {
            return GameObject.Find(path).GetComponent<InputField>().text;
        }

        static void ClickChild(string parent, int index)
        {
            GameObject.Find(parent).transform.GetChild(index).GetComponent<Button>().onClick.Invoke();
        }

        /// <summary>From the form's logo to the picker, picks the logo at this index and takes it back to the form.</summary>
        static void PickLogo(GameRun run, int index)
        {
            Open(run, Form + "Logo", AllianceChooseLogoController.prefabName);
            ClickChild(Screens + "frontEnd_allianceChooseLogo/Logos", index);
            run.Do("frames 2");
            Open(run, Screens + "frontEnd_allianceChooseLogo/Choose", FactionEditController.PREFAB_NAME);
        }

        static void AssertPopup(GameRun run, string title)
        {
            run.RunUntil(() => Singleton<SimplePopupController>.Instance.Title.text == title && GameObject.Find("SimplePopupController/Button1") != null);
            run.Do("click SimplePopupController/Button1");
            run.RunUntil(() => Singleton<SimplePopupController>.Instance.GetPopupPriority() == SimplePopupController.PopupPriority.NONE);
        }

        // FAC2, FAC3, FAC4, FAC7: without a faction the alliance menu offers search and create; the
        // release's form (the faction rework's) lights its name rules as the name is typed and keeps
        // Create off for a blank name, takes a status and a logo from the picker, and the faction
        // made (for its cost) shows in the alliance menu with its roster.
        [Fact]
        public void APlayerCreatesAFactionWithANameAndALogoFromTheAllianceMenu()
        {
            using (var run = StartInFrontEnd())
            {
                Open(run, "BottomMenu/Alliance", AllianceMainController.prefabName);
                Assert.Equal("!!ALLIANCES", Text(Screens + "frontEnd_allianceMain/TopMenu/noAllianceHeaderText"));
                Assert.Equal("!!ALLIANCE_JOINTHISFACTION", Text("TitleBar/TitleBar"));
                Open(run, Screens + "frontEnd_allianceMain/TopMenu/NoAlliance/Create", FactionEditController.PREFAB_NAME);
                Assert.Equal("!!ALLIANCE_CREATEFACTION", Text(Form + "screenTitle"));

                TryCreate(run, "   ");
                Assert.False(Interactable(Form + "Create"));
                Assert.StartsWith("<color=gray>!!FACTION_NAME_VALIDATE_LENGTH", Text(Form + "factionNameValidation"));
                run.Do("type " + Form + "Name Iron Fist");
                Assert.True(Interactable(Form + "Create"));
                run.Do("click " + Form + "NextStatus");
                Assert.Equal("!!FACTION_RECRUITMENT_CLOSED", Text(Form + "recruitmentStatusTitle"));
                PickLogo(run, 2);

                run.Do("click " + Form + "Create");
                run.RunUntil(() => Faction.Name == "Iron Fist");
                Idle(run, AllianceMainController.prefabName);
                FactionRecord made = GameHost.Host.Server.Factions.Single();
                Assert.Equal(new[] { "Iron Fist", "FactionLogo_Skull", "closed", PlayerId }, new[] { made.Name, made.Symbol, made.RecruitmentStatus, made.Owner });
                Assert.Equal(20000 - MiscParams.AllianceCreateCost, Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SoftCurrency);
                Assert.Equal(20000 - MiscParams.AllianceCreateCost, GameHost.Host.Server.FindPlayer(PlayerId).Currencies["SoftCurrency"]);
                Assert.Equal("Iron Fist", Text(Screens + "frontEnd_allianceMain/TopMenu/allianceNameText"));
                Assert.Equal("!!ALLIANCE_YOURFACTION", Text("TitleBar/TitleBar"));
                Assert.Equal("!!FACTION_ROLE_LEADER", Text(Screens + "frontEnd_allianceMain/TopMenu/InAlliance/Roster/Scroller/Container/frontEnd_tile_alliance_member(Clone)/rankText"));
            }
        }

        // FAC2, FAC3, FAC14: a profane name keeps Create off; a name in use (another's faction) and
        // too little currency are refused, each with its message, and nothing is made or spent.
        [Fact]
        public void TheCreateFormRefusesAProfaneNameANameInUseAndTooLittleCurrency()
        {
            using (var run = StartInFrontEnd())
            {
                new OtherPlayer("second-device", 20000).CreateFaction("Wolves");
                OpenCreateForm(run);

                TryCreate(run, "damn wolves");
                Assert.False(Interactable(Form + "Create"));
                Assert.Contains("<color=gray>!!FACTION_NAME_VALIDATE_PROFANITY", Text(Form + "factionNameValidation"));

                TryCreate(run, "wolves");
                AssertPopup(run, "!!CREATE_ALLIANCE_ALREADY_EXISTS_TITLE");
                Assert.False(Faction.hasRealAllianceName());
                // The create's answer, refused or not, goes back to the alliance menu.
                Idle(run, AllianceMainController.prefabName);
                Open(run, Screens + "frontEnd_allianceMain/TopMenu/NoAlliance/Create", FactionEditController.PREFAB_NAME);

                Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SoftCurrency = MiscParams.AllianceCreateCost - 1;
                TryCreate(run, "Hounds");
                AssertPopup(run, "!!CREATE_ALLIANCE_NO_MONEY_TITLE");
                Assert.Single(GameHost.Host.Server.Factions);
                Assert.Equal(20000, GameHost.Host.Server.FindPlayer(PlayerId).Currencies["SoftCurrency"]);
            }
        }

        // FAC3, FAC5: a leader's Details -> Edit opens the form on their faction, its name locked and
        // its texts, logo and status filled in; a changed recruiting message, logo and status,
        // confirmed, are kept at the server, shown on the details and still there after a restart.
        [Fact]
        public void ALeaderEditsTheirFactionFromItsDetails()
        {
            using (var run = StartInFrontEnd())
            {
                CreateFaction(run, "Iron Fist");
                string details = Screens + "frontEnd_allianceDetail/";
                OpenFactionHome(run);
                Open(run, Screens + "frontEnd_faction_home/FactionTileRoot/FactionTile(Clone)/Button", FactionDetailsController.prefabName);
                Open(run, details + "Edit", FactionEditController.PREFAB_NAME);
                Assert.Equal("!!FACTION_EDIT_TITLE", Text(Form + "screenTitle"));
                Assert.Equal("EDIT FACTION", Text("TitleBar/TitleBar"));
                Assert.Equal(new[] { "Iron Fist", "Our news", "" }, new[] { Field(Form + "Name"), Field(Form + "MessageOfTheDay"), Field(Form + "RecruitingMessage") });
                Assert.Equal("!!FACTION_RECRUITMENT_OPEN", Text(Form + "recruitmentStatusTitle"));
                Assert.False(Shown(Form + "Create"));
                run.Do("type " + Form + "Name \"  \"");
                Assert.Equal("Iron Fist", Field(Form + "Name"));

                Open(run, Form + "Logo", AllianceChooseLogoController.prefabName);
                Assert.Equal("FactionLogo_Crown", Text(Screens + "frontEnd_allianceChooseLogo/chosenLogoText"));
                Singleton<UIManager>.Instance.QueuePop();
                Idle(run, FactionEditController.PREFAB_NAME);
                PickLogo(run, 2);
                run.Do("type " + Form + "RecruitingMessage Fighters wanted");
                run.Do("click " + Form + "NextStatus");
                Open(run, Form + "Confirm", FactionDetailsController.prefabName);
                FactionRecord kept = GameHost.Host.Server.Factions.Single();
                Assert.Equal(new[] { "Fighters wanted", "FactionLogo_Skull", "closed", "Our news" }, new[] { kept.Description, kept.Symbol, kept.RecruitmentStatus, kept.Headline });
                Assert.Equal("Fighters wanted", Text(details + "recruitingMessage"));
                Assert.Equal("!!FACTION_RECRUITMENT_CLOSED", Text(details + "factionType"));

                run.Restart();
                run.RunUntil(() => GameRun.Scene == "FrontEnd" && GameRun.TopScreen == BottomMenuController.HomeScreenName, 3000);
                Idle(run);
                OpenFactionHome(run);
                Open(run, Screens + "frontEnd_faction_home/FactionTileRoot/FactionTile(Clone)/Button", FactionDetailsController.prefabName);
                Assert.Equal("Fighters wanted", Text(details + "recruitingMessage"));
                Assert.Equal("FactionLogo_Skull", Faction.Symbol);
            }
        }

        // FAC1, FAC5: the faction home shows the faction and its message of the day; its tile opens
        // the details with the members, a member's row opens their profile, and leaving there ends
        // the faction of one.
        [Fact]
        public void TheFactionHomeLeadsToTheDetailsAMembersProfileAndLeaving()
        {
            using (var run = StartInFrontEnd())
            {
                CreateFaction(run, "Iron Fist");
                OpenFactionHome(run);
                Assert.Equal("Iron Fist", Text(Screens + "frontEnd_faction_home/FactionTileRoot/FactionTile(Clone)/nameText"));
                Assert.Equal("Our news", Text(Screens + "frontEnd_faction_home/messageOfTheDay"));

                Open(run, Screens + "frontEnd_faction_home/FactionTileRoot/FactionTile(Clone)/Button", FactionDetailsController.prefabName);
                string member = Screens + "frontEnd_allianceDetail/Members/Scroller/Container/frontEnd_tile_faction_member(Clone)";
                Assert.Equal("!!FACTION_ROLE_LEADER", Text(member + "/role"));
                Open(run, member, FactionPlayerProfileController.PREFAB_NAME);
                Assert.Equal("Iron Fist", Text(Screens + "frontEnd_faction_player_profile/factionNameText"));
                Singleton<UIManager>.Instance.QueuePop();
                run.RunUntil(() => GameRun.TopScreen == FactionDetailsController.prefabName);
                Idle(run);

                run.Do("click " + Screens + "frontEnd_allianceDetail/Buttons/Leave");
                run.RunUntil(() => GameObject.Find("SimplePopupController/Button1") != null);
                run.Do("click SimplePopupController/Button1");
                run.RunUntil(() => !Faction.hasRealAllianceName());
                Assert.Empty(GameHost.Host.Server.Factions);
            }
        }

        // FAC6, FAC14: a second player's factions are listed and found by name; joining one makes
        // the player a member there, and its members are told on the faction's channel.
        [Fact]
        public void ASecondPlayersFactionIsFoundBySearchAndJoined()
        {
            using (var run = StartInFrontEnd())
            {
                var other = new OtherPlayer("second-device", 20000);
                FactionRecord wolves = other.CreateFaction("Wolves");
                new OtherPlayer("third-device", 20000).CreateFaction("Hermits", "request_only");

                Open(run, "BottomMenu/Alliance", AllianceMainController.prefabName);
                Open(run, Screens + "frontEnd_allianceMain/TopMenu/NoAlliance/Search", AllianceSearchController.prefabName);
                string results = Screens + "frontEnd_allianceSearch/Results";
                run.RunUntil(() => GameObject.Find(results).transform.childCount == 2);
                run.Do("type " + Screens + "frontEnd_allianceSearch/SearchBox wolves");
                run.Do("click " + Screens + "frontEnd_allianceSearch/Search");
                run.RunUntil(() => GameObject.Find(results).transform.childCount == 1 && Text(results + "/AllianceTile(Clone)/nameText") == "Wolves");

                Open(run, results + "/AllianceTile(Clone)", FactionDetailsController.prefabName);
                run.Do("click " + Screens + "frontEnd_allianceDetail/Join");
                AssertPopup(run, "!!ALLIANCE_JOIN_TITLE");
                run.RunUntil(() => Faction.ID == wolves.Id);
                Assert.Contains(GameHost.Host.Server.Factions.Single(f => f.Id == wolves.Id).Members, m => m.Key == PlayerId && m.Value == "Recruit");
                JsonObject told = other.Call("chat/history", new JsonObject { ["channel"] = wolves.Id, ["since"] = 0 });
                Assert.Contains(((JsonArray)told["messages"]).Select(m => (string)m["message"]), m => m.StartsWith("[" + (int)ICMPMessageType.ADD_ALLIANCE_MEMBER + ",0,\"" + wolves.Id + "\",\"" + PlayerId));
            }
        }

        // FAC14: a full faction refuses a join with the game's message; one that takes requests
        // refuses a join but takes an application, which its members see.
        [Fact]
        public void AFullFactionAndOneThatTakesRequestsRefuseAJoin()
        {
            using (var run = StartInFrontEnd())
            {
                var other = new OtherPlayer("second-device", 20000);
                FactionRecord full = other.CreateFaction("Full House");
                GameHost.Host.Server.FactionMemberLimit = 1;
                OpenFromSearch(run);
                run.Do("click " + Screens + "frontEnd_allianceDetail/Join");
                AssertPopup(run, "!!ALLIANCE_JOIN_FULL_TITLE");
                Assert.False(Faction.hasRealAllianceName());
                Assert.Single(GameHost.Host.Server.Factions.Single().Members);

                GameHost.Host.Server.FactionMemberLimit = 30;
                other.Call("ic_syndicate/set_syndicate_recruitment_status/", new JsonObject { ["syndicate_id"] = full.Id, ["recruitment_status"] = "request_only" });
                var newcomer = new OtherPlayer("third-device");
                Assert.Equal(-24, newcomer.Join(full));
                JsonObject applied = newcomer.Call("ic_syndicate/apply_to_syndicate/", new JsonObject { ["syndicate_id"] = full.Id, ["message"] = "Let me in" });
                Assert.Equal(0, newcomer.Error(applied, ICMPMessageType.APPLY_TO_ALLIANCE_SENT));
                Assert.Equal(new[] { newcomer.Id }, GameHost.Host.Server.Factions.Single().Applicants);
            }
        }

        // FAC7, FAC14: the leader promotes a recruit from the alliance menu's roster and then puts
        // them out; a recruit's rank change is refused (one must rank above the member and the rank
        // given), as are its change of the faction's status and a kick of the leader; the leader
        // cannot leave without naming a successor.
        [Fact]
        public void RankChangesFollowTheRanksAndTheLeaderNeedsASuccessorToLeave()
        {
            using (var run = StartInFrontEnd())
            {
                CreateFaction(run, "Iron Fist");
                var recruit = new OtherPlayer("second-device");
                Assert.Equal(0, recruit.Join(GameHost.Host.Server.Factions.Single()));
                string id = Faction.ID;

                JsonObject refused = recruit.Call("ic_syndicate/promote_syndicate_member/", new JsonObject { ["syndicate_id"] = id, ["member_id"] = recruit.Id, ["rank"] = 2 });
                Assert.Equal(-22, recruit.Error(refused, ICMPMessageType.SET_MEMBER_RANK));
                refused = recruit.Call("ic_syndicate/set_syndicate_recruitment_status/", new JsonObject { ["syndicate_id"] = id, ["recruitment_status"] = "closed" });
                Assert.Equal(-20, recruit.Error(refused, ICMPMessageType.UPDATE_ALLIANCE_DATA));
                refused = recruit.Call("ic_syndicate/kick_member/", new JsonObject { ["syndicate_id"] = id, ["member_id"] = PlayerId });
                Assert.Equal(-38, recruit.Error(refused, ICMPMessageType.KICK_ALLIANCE_MEMBER));

                // The joining's system message in the faction chat has the client ask for the faction anew.
                run.RunUntil(() => Singleton<AllianceManager>.Instance.GetAllianceUserData(recruit.Id) != null && Singleton<AllianceManager>.Instance.GetAllianceUserData(recruit.Id).Rank == 1);
                Open(run, "BottomMenu/Alliance", AllianceMainController.prefabName);
                string rows = Screens + "frontEnd_allianceMain/TopMenu/InAlliance/Roster/Scroller/Container";
                run.RunUntil(() => GameObject.Find(rows).transform.Cast<Transform>().Count(t => t.name == "frontEnd_tile_alliance_member(Clone)") == 2);
                Transform row = GameObject.Find(rows).transform.Cast<Transform>().Last(t => t.name == "frontEnd_tile_alliance_member(Clone)");
                row.Find("Admin").GetComponent<Button>().onClick.Invoke();
                row.Find("AdminPanel/Promote").GetComponent<Button>().onClick.Invoke();
                run.RunUntil(() => Singleton<AllianceManager>.Instance.GetAllianceUserData(recruit.Id).Rank == 2);
                Assert.Equal("Enforcer", GameHost.Host.Server.Factions.Single().RoleOf(recruit.Id));

                Multiplayer.Multiplayer.LeaveAlliance(Singleton<SessionManager>.Instance.theSession, id).Execute();
                run.RunUntil(() => Singleton<ICMultiplayer>.Instance.GetMessageResponse(ICMPMessageType.LEAVE_ALLIANCE).errorCode == -39);
                Assert.Equal(PlayerId, GameHost.Host.Server.Factions.Single().Owner);

                row = GameObject.Find(rows).transform.Cast<Transform>().Last(t => t.name == "frontEnd_tile_alliance_member(Clone)");
                row.Find("Admin").GetComponent<Button>().onClick.Invoke();
                row.Find("AdminPanel/Kick").GetComponent<Button>().onClick.Invoke();
                run.RunUntil(() => !Faction.MemberIds.Contains(recruit.Id));
                Assert.Null(GameHost.Host.Server.Factions.Single().RoleOf(recruit.Id));
                Assert.Null(Singleton<AllianceManager>.Instance.GetAllianceUserData(recruit.Id));
            }
        }

        // FAC5, FAC14: a leader's mass message from the faction details (an empty one is asked for
        // again) reaches each member's mailbox; a recruit's is refused.
        [Fact]
        public void ALeadersMassMessageReachesEachMembersMailbox()
        {
            using (var run = StartInFrontEnd())
            {
                CreateFaction(run, "Iron Fist");
                var member = new OtherPlayer("second-device");
                Assert.Equal(0, member.Join(GameHost.Host.Server.Factions.Single()));
                OpenFactionHome(run);
                Open(run, Screens + "frontEnd_faction_home/FactionTileRoot/FactionTile(Clone)/Button", FactionDetailsController.prefabName);

                run.Do("click " + Screens + "frontEnd_allianceDetail/MassMessage");
                run.RunUntil(() => Shown("SimplePopupController/InputField"));
                run.Do("click SimplePopupController/Button1");
                SimplePopupController popup = Singleton<SimplePopupController>.Instance;
                run.RunUntil(() => popup.GetPopupPriority() == SimplePopupController.PopupPriority.Untouchable);
                run.RunUntil(() => popup.GetPopupPriority() == SimplePopupController.PopupPriority.Normal && !popup.ShowTween.AnyTweenPlaying());
                run.Do("type SimplePopupController/SecondaryInputField \"Feud tonight\"");
                run.Do("type SimplePopupController/InputField \"In the ring at eight\"");
                run.Do("click SimplePopupController/Button1");
                run.RunUntil(() => GameHost.Host.Server.Requests.Any(q => q.EndsWith("ic_syndicate/send_mail")));
                Idle(run);

                foreach (PlayerRecord p in new[] { member.Record, GameHost.Host.Server.FindPlayer(PlayerId) })
                {
                    JsonObject mail = (JsonObject)((JsonArray)p.Mail["boxes"]["Inbox"]).Single();
                    Assert.Equal("Feud tonight", (string)mail["subject"]);
                    Assert.Equal("In the ring at eight", (string)mail["message"]);
                }
                JsonObject refused = member.Call("ic_syndicate/send_mail/", new JsonObject { ["subject"] = "Hi", ["message"] = "From a recruit" });
                Assert.Equal(-20, member.Error(refused, ICMPMessageType.SYNDICATE_SEND_MESSAGE));
            }
        }

        // FAC5: the read-only details of another faction show its members and none of the buttons.
        [Fact]
        public void TheReadOnlyDetailsShowAFactionsMembersWithoutItsButtons()
        {
            using (var run = StartInFrontEnd())
            {
                FactionRecord wolves = new OtherPlayer("second-device", 20000).CreateFaction("Wolves");
                OpenFromSearch(run, false);
                var info = new UIScreen.ScreenInfo();
                info.Add(FactionDetailsController.infoKey_Faction, Singleton<AllianceManager>.Instance.OpenAlliances.Single());
                Singleton<UIManager>.Instance.QueuePush(FactionDetailsViewOnlyController.prefabName, info);
                run.RunUntil(() => GameRun.TopScreen == FactionDetailsViewOnlyController.prefabName);
                Idle(run);
                string details = Screens + FactionDetailsViewOnlyController.prefabName + "/";
                Assert.Equal("Wolves", Text(details + "factionTile_Root/FactionTile(Clone)/nameText"));
                Assert.Equal("!!FACTION_ROLE_LEADER", Text(details + "Members/Scroller/Container/frontEnd_tile_faction_member(Clone)/role"));
                Assert.Null(GameObject.Find(details + "joinParent"));
                Assert.False(GameObject.Find(details + "recruitingMessageButton").GetComponent<Button>().interactable);
            }
        }
    }
}
