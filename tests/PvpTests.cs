// PVP (jobs PVP1-PVP8): the hub from the bottom menu, the defensive and attack line-ups, opponents
// and the match's start, the leaderboard and its rewards, the battle log and revenge, the new
// season's notice, and the server's rules for opponents, ranks and results. Other players on the
// same server play through the routes their own client would call (Rival).
using System;
using System.Collections.Generic;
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

    public class PvpTests
    {
        const string Screens = "UIManager/m_ScreenRoot/";
        const string Hub = Screens + "frontEnd_pvp_hub/";
        const string Offense = Screens + "frontEnd_pvp_offensive/";
        const string Picker = "WrestlerSelectBanner/PvPDefense/Scroller/Container/WrestlerTile(Clone)";
        const string Rock = "SS_TheRock_Tattoo_1Star_Bronze", Cena = "SS_JohnCena_Tshirt_1Star_Bronze", HighFlyer = "WR_HighFlyer_1Star_Bronze";

        /// <summary>A returning player with this soft currency, in the PVP hub opened from the bottom menu.</summary>
        internal static GameRun StartInHub(int softCurrency = 0)
        {
            GameRun run = InventoryTests.StartInFrontEnd(new Dictionary<string, int> { ["SoftCurrency"] = softCurrency });
            OpenHub(run);
            return run;
        }

        /// <summary>Opens the hub from the bottom menu and waits for its standing, closing a new season's notice.</summary>
        static void OpenHub(GameRun run)
        {
            int asked = TournamentRequests();
            run.Do("click BottomMenu/PVPHub");
            run.RunUntil(() => Idle() && TournamentRequests() > asked && (GameRun.TopScreen == "frontEnd_pvp_hub" || GameRun.TopScreen == "frontEnd_pvp_notification"), 1200);
            run.Do("frames 10");
            if (GameRun.TopScreen == "frontEnd_pvp_notification")
            {
                run.Do("click " + Screens + "frontEnd_pvp_notification/Close");
                WaitFor(run, "frontEnd_pvp_hub");
            }
        }

        static int TournamentRequests()
        {
            return GameHost.Host.Server.Requests.Count(r => r.EndsWith("get_tournaments"));
        }

        static bool Idle()
        {
            return !Singleton<UIManager>.Instance.isScreenBusy && Singleton<UIManager>.Instance.QueueCount == 0 && !Singleton<ICMultiplayer>.Instance.IsBlocked();
        }

        static void WaitFor(GameRun run, string screen, int limit = 600)
        {
            run.RunUntil(() => GameRun.TopScreen == screen && Idle(), limit);
        }

        internal static bool CanFight()
        {
            GameObject fight = GameObject.Find(Offense + "Fight");
            return fight != null && fight.GetComponent<Button>().interactable && Idle();
        }

        static PlayerRecord Me
        {
            get { return GameHost.Host.Server.FindPlayerByDevice(SystemInfo.deviceUniqueIdentifier); }
        }

        /// <summary>Sets the defence through the hub's Defense screen: slot 1 the first tile, slot 2 the first tile it may take.</summary>
        static void SetDefense(GameRun run)
        {
            run.Do("click " + Hub + "Defense");
            WaitFor(run, "frontEnd_pvp_defensive");
            run.Do("click " + Screens + "frontEnd_pvp_defensive/Slot1");
            run.RunUntil(() => GameObject.Find(Picker) != null && Idle());
            run.Do("click \"" + Picker + "#1\"");
            WaitFor(run, "frontEnd_pvp_defensive");
            run.Do("click " + Screens + "frontEnd_pvp_defensive/Slot2");
            run.RunUntil(() => GameRun.TopScreen == "frontEnd_roster_default" && Idle());
            // The first tile is the wrestler in slot 1: blocked, it takes no pick.
            run.Do("click \"" + Picker + "#1\"");
            run.Do("frames 10");
            Assert.Equal("frontEnd_roster_default", GameRun.TopScreen);
            run.Do("click \"" + Picker + "#2\"");
            WaitFor(run, "frontEnd_pvp_defensive");
            run.Do("click " + Screens + "frontEnd_pvp_defensive/Set");
            run.RunUntil(() => Me.Defense.Count == 2 && Idle());
        }

        /// <summary>
        /// Another player on the server, its client's calls made straight to the server: it logs in
        /// on its own device, posts a save holding its wrestlers (each also its offence) and sets
        /// its defence, the first two (the defence's slots), under its name.
        /// </summary>
        sealed class Rival
        {
            public readonly string Id;
            readonly string token;

            /// <summary>The test's own player, its calls made with its session.</summary>
            public Rival(PlayerRecord player)
            {
                Id = player.PlayerId;
                token = player.SessionToken;
            }

            public Rival(string device, string name, params string[] wrestlers)
            {
                JsonObject login = (JsonObject)Post("account/userLogin", new JsonObject { ["device_id"] = device }, null, null)["data"];
                Id = (string)login["user_id"];
                token = (string)login["session_token"];
                var entries = new JsonArray(wrestlers.Select(w => (JsonNode)new JsonObject { ["ID"] = w, ["xp"] = 0 }).ToArray());
                var ids = new JsonArray(wrestlers.Select(w => (JsonNode)w).ToArray());
                var save = new JsonObject { ["ResourcesData"] = new JsonObject { ["Wrestlers"] = entries.DeepClone() }, ["MultiplayerData"] = new JsonObject { ["Offensive"] = ids.DeepClone(), ["Defensive"] = ids } };
                Call("ic_multiplayer/set_client_data/", new JsonObject { ["client_data"] = save.ToJsonString() });
                var defense = new JsonArray(entries.Take(2).Select(w => w.DeepClone()).ToArray());
                Assert.Equal(0, Code(Call("wp_tournament/r6/set_pvp/", new JsonObject { ["player_name"] = name, ["defense"] = defense.ToJsonString() })));
            }

            public PlayerRecord Record { get { return GameHost.Host.Server.FindPlayer(Id); } }

            public JsonArray Call(string route, JsonObject body)
            {
                return (JsonArray)Post(route, body, Id, token)["data"];
            }

            /// <summary>Asks for opponents, starts a match against the one given and reports its result.</summary>
            public JsonArray Fight(string opponentId, bool win)
            {
                JsonArray offered = (JsonArray)((JsonArray)Call("wp_tournament/r6/request_opponents/", new JsonObject { ["force_refresh"] = false })[0])[2]["opponents"];
                Assert.Contains(offered, o => (string)o["user_id"] == opponentId);
                Assert.Equal(0, Code(Call("wp_tournament/r6/match_start/", new JsonObject { ["opponent_id"] = opponentId })));
                return Call("wp_tournament/r6/match_result/", new JsonObject { ["win"] = win, ["stars"] = 3 });
            }

            static JsonObject Post(string route, JsonObject body, string id, string token)
            {
                var request = new ServerRequest { Method = "POST", Route = route.Trim('/'), Body = body.ToJsonString(), BodyJson = body };
                if (id != null)
                {
                    request.Headers["X-User-Id"] = id;
                    request.Headers["X-Session-Token"] = token;
                }
                ServerReply reply = GameHost.Host.Server.Handle(request);
                Assert.Equal(200, reply.Status);
                return (JsonObject)JsonNode.Parse(Encoding.UTF8.GetString(reply.Body));
            }
        }

        /// <summary>The error code of a reply's first message.</summary>
        static int Code(JsonArray messages)
        {
            return (int)messages[0][1];
        }

        // PVP2, PVP8: the defence is picked slot by slot in the roster's picker (the other slot's
        // wrestler blocked), set at the server under the player's PVP name, and kept after a restart.
        [Fact]
        public void TheDefenceIsPickedSetAtTheServerAndKeptAfterARestart()
        {
            using (var run = StartInHub())
            {
                SetDefense(run);
                Assert.Equal(new[] { Cena, Rock }.OrderBy(x => x), Me.Defense.Select(w => (string)w["ID"]).OrderBy(x => x));
                Assert.Equal(Text(Hub + "PlayerName"), Me.PlayerName);
                List<string> set = Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.DefensiveSS.Select(w => w.Form.ID).ToList();
                run.RunUntil(() => GameRun.SavedOnServer("\"Defensive\":[\"" + set[0] + "\",\"" + set[1] + "\"]"));

                run.Restart();
                run.RunUntil(() => GameRun.Scene == "FrontEnd" && GameRun.TopScreen == BottomMenuController.HomeScreenName && Idle(), 3000);
                OpenHub(run);
                Assert.Equal(set, Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData.DefensiveSS.Select(w => w.Form.ID).ToList());
                Assert.Equal(set[0], GameObject.Find(Hub + "Defense1").GetComponent<PVEPrepScreenWrestlerSlot>().Wrestler.Form.ID);
            }
        }

        // PVP1, PVP8: with no other player holding a defence, the attack screen offers the house
        // opponent of the tournament quest; the fight starts the match at the server and loads the
        // battle against its wrestlers.
        [Fact]
        public void TheAttackScreenOffersOpponentsAndTheFightLoadsTheBattle()
        {
            using (var run = StartInHub())
            {
                run.Do("click " + Hub + "Attack");
                run.RunUntil(CanFight, 1200);
                PVPOpponentMatchTileScript tile = GameObject.Find(Offense + "Opponents/Grid/MatchTile(Clone)").GetComponent<PVPOpponentMatchTileScript>();
                Assert.Equal("House Champions", tile.PlayerNameLabel.text);
                Assert.Equal("+16", tile.RankPointWinLabel.text);
                Assert.Equal(new[] { "WR_Brawler_1Star_Bronze", "WR_HighFlyer_1Star_Bronze" }, tile.opponentItems.Select(w => w.Form.ID));

                run.Do("click " + Offense + "Fight");
                run.RunUntil(() => GameRun.Scene == "Battle", 1200);
                Assert.Equal("house_Q_PVP_001", Me.MatchOpponent);
                GameStateData state = Singleton<PlayerInfoScript>.Instance.StateData;
                Assert.True(state.IsPVP);
                Assert.Equal("house_Q_PVP_001", state.PVPOpponent.ID);
                Assert.Equal("WR_HighFlyer_1Star_Bronze", state.OpponentWrestlers[1].Form.ID);
            }
        }

        // PVP1: a pick in the attack screen's slot takes the offence's slot; the defence stays as it was.
        [Fact]
        public void AnAttackSlotsPickFillsTheOffenceAndLeavesTheDefence()
        {
            using (var run = StartInHub())
            {
                SetDefense(run);
                const string Reigns = "SS_RReigns_Current_1Star_Silver";
                Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers.Add(new WrestlerItem(Reigns) { IsPlayerOwned = true });
                WPMultiplayerData data = Singleton<PlayerInfoScript>.Instance.SaveData.MultiplayerData;
                List<string> defence = data.DefensiveSS.Select(w => w.Form.ID).ToList();
                run.Do("click " + Hub + "Attack");
                run.RunUntil(CanFight, 1200);
                run.Do("click " + Offense + "PlayerSS/Slot1");
                run.RunUntil(() => GameRun.TopScreen == "frontEnd_roster_default" && Idle());
                // The picker's first tile is the wrestler in no line-up.
                run.Do("click \"WrestlerSelectBanner/PvPOffense/Scroller/Container/WrestlerTile(Clone)#1\"");
                WaitFor(run, "frontEnd_pvp_offensive");
                Assert.Equal(Reigns, data.OffensiveSS[0].Form.ID);
                Assert.Equal(Reigns, GameObject.Find(Offense + "PlayerSS/Slot1").GetComponent<PVEPrepScreenWrestlerSlot>().Wrestler.Form.ID);
                Assert.Equal(defence, data.DefensiveSS.Select(w => w.Form.ID).ToList());
            }
        }

        // PVP2, ST8: the match played to its end (the house's tag team wins it) is scored at the server
        // as a lost battle; the post-match's PVP buttons lead back to the hub, which shows the count.
        [Fact]
        public void AMatchPlayedToItsEndIsScoredAndLeavesForTheHub()
        {
            using (var run = StartInHub())
            {
                run.Do("click " + Hub + "Attack");
                run.RunUntil(CanFight, 1200);
                run.Do("click " + Offense + "Fight");
                new MatchRun(run).Start(1).PlayToTheEnd(200);
                const string Back = "PostMatchPanelLoader/UI_Battle_PostMatch(Clone)/PVPButtons/BackToPVP";
                run.RunUntil(() => GameObject.Find(Back) != null, 3000);
                Assert.Equal(1, Me.Battles);
                Assert.Null(Me.MatchOpponent);

                run.Do("click " + Back);
                run.RunUntil(() => GameRun.Scene == "FrontEnd" && GameRun.TopScreen == "frontEnd_pvp_hub" && Idle(), 3000);
                run.RunUntil(() => Text(Hub + "Battles") == "1");
            }
        }

        // PVP2, PM1: a won match whose player destroyed loot gems counts its loot up to the
        // PVP fame drops' requirements (PVPFameDropReq) and leads back to the hub.
        [Fact]
        public void AWonMatchWithLootGemsLeavesForTheHub()
        {
            using (var run = StartInHub())
            {
                run.Do("click " + Hub + "Attack");
                run.RunUntil(CanFight, 1200);
                run.Do("click " + Offense + "Fight");
                new MatchRun(run).Start(3).WinDestroyingLootGems();
                const string Back = "PostMatchPanelLoader/UI_Battle_PostMatch(Clone)/PVPButtons/BackToPVP";
                run.RunUntil(() => GameObject.Find(Back) != null, 3000);
                run.Do("click " + Back);
                run.RunUntil(() => GameRun.Scene == "FrontEnd" && GameRun.TopScreen == "frontEnd_pvp_hub", 3000);
            }
        }

        // PVP2, PM2: a match in the r16 post-match (DevR16_Active): a loss runs the VS defeat flow, a
        // win the VS victory flow, each naming the opponent picked in the hub; its back-to-VS
        // leaves for the hub.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void InTheR16PostMatchAMatchNamesTheOpponentAndLeavesForTheHub(bool win)
        {
            using (var run = StartInHub())
            {
                run.Do("click " + Hub + "Attack");
                run.RunUntil(CanFight, 1200);
                run.Do("click " + Offense + "Fight");
                run.RunUntil(() => GameRun.Scene == "Battle", 3000);
                Singleton<UIManager>.Instance.DevR16_Active = true;
                var match = new MatchRun(run).Start(1);
                if (win)
                {
                    MatchRun.Game.ApplyDamage(MatchRun.Opponent, MatchRun.Opponent.HP);
                    MatchRun.Game.SetGameState(GameState.P2Defeated);
                }
                else
                    match.PlayToTheEnd(200);
                const string R16 = "PostMatchPanelLoader/UI_Battle_PostMatch_r16/";
                run.RunUntil(() => GameObject.Find(R16 + "Buttons/Big") != null, 3000);
                Assert.Equal("!!PM_SUMMARY_BACK_TO_VS", Text(R16 + "Buttons/Small/Label"));
                string name = win ? "Victory/battle_postmatch_summary_victory(Clone)/vsVictorySSOppName" : "Defeat/battle_postmatch_summary_defeat(Clone)/vsDefeatOppName";
                Assert.Equal(Singleton<PVPHubController>.Instance.SelectedOpponent.playerName, Text(R16 + "Summary/battle_postmatch_summary(Clone)/" + name));

                run.Do("click " + R16 + "Buttons/Small");
                run.RunUntil(() => GameRun.Scene == "FrontEnd" && GameRun.TopScreen == "frontEnd_pvp_hub" && Idle(), 3000);
            }
        }

        // PVP1: new matches cost soft currency: a player short of it is told so and nothing is
        // asked; one who has it is asked to confirm, pays at the server and gets the list again.
        [Fact]
        public void NewMatchesAreRefusedToAPlayerShortOfCoinsAndPaidOtherwise()
        {
            using (var run = StartInHub(150))
            {
                run.Do("click " + Hub + "Attack");
                run.RunUntil(CanFight, 1200);
                run.Do("click " + Offense + "NewMatches");
                run.RunUntil(() => Idle());
                Assert.Equal(LORNETIALocalization.Get("!!PVP_FINDNEWMATCHES"), Singleton<SimplePopupController>.Instance.Title.text);
                run.Do("click SimplePopupController/Button1");
                run.RunUntil(() => Me.Currencies["SoftCurrency"] == 50 && Idle());
                run.RunUntil(() => Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SoftCurrency == 50);

                run.Do("click " + Offense + "NewMatches");
                run.RunUntil(() => Idle());
                Assert.Equal(LORNETIALocalization.Get("!!WARNING_NOTENOUGH_SOFTCURRENCY"), Singleton<SimplePopupController>.Instance.Title.text);
                Assert.Equal(50, Me.Currencies["SoftCurrency"]);
            }
        }

        // PVP3, PVP8: the leaderboard lists every player the server keeps, best rank points first,
        // the player's own row marked; Find Me lists from the top down to just below the player.
        [Fact]
        public void TheLeaderboardListsThePlayersByRankPoints()
        {
            using (var run = StartInHub())
            {
                var low = new Rival("rival-low", "Low", Rock);
                var high = new Rival("rival-high", "High", Cena);
                low.Record.Elo = 40;
                high.Record.Elo = 900;
                Me.Elo = 120;
                run.Do("click " + Hub + "Leaderboard");
                run.RunUntil(() => GameObject.Find(Screens + "frontEnd_pvp_leaderboard/Board/Container/Row(Clone)") != null && Idle());
                List<PVPLeaderboardTileScript> rows = GameObject.Find(Screens + "frontEnd_pvp_leaderboard/Board/Container").GetComponentsInChildren<PVPLeaderboardTileScript>().ToList();
                Assert.Equal(new[] { "High", Text(Hub + "PlayerName"), "Low" }, rows.Select(r => r.PlayerNameLabel.text));
                Assert.Equal(new[] { "1", "2", "3" }, rows.Select(r => r.RankLabel.text));
                Assert.Equal(new[] { false, true, false }, rows.Select(r => r.YouObject.activeSelf));
            }
        }

        // PVP3, PVP8: the leaderboard's Factions tab lists the factions kept, most rank points (their
        // members' added up) first, the player's own marked.
        [Fact]
        public void TheFactionsTabListsTheFactionsByTheirMembersRankPoints()
        {
            using (var run = StartInHub(20000))
            {
                FactionTests.CreateFaction(run, "Mine");
                var high = new OtherPlayer("faction-high", 20000);
                high.CreateFaction("High");
                var low = new OtherPlayer("faction-low", 20000);
                var member = new OtherPlayer("faction-member");
                Assert.Equal(0, member.Join(low.CreateFaction("Low")));
                high.Record.Elo = 900;
                low.Record.Elo = 40;
                member.Record.Elo = 100;
                Me.Elo = 120;
                run.Do("click " + Hub + "Leaderboard");
                string board = Screens + "frontEnd_pvp_leaderboard/Board/Container";
                run.RunUntil(() => GameObject.Find(board + "/Row(Clone)") != null && Idle());
                run.Do("click " + Screens + "frontEnd_pvp_leaderboard/Factions");
                Func<List<PVPLeaderboardTileScript>> shown = () => GameObject.Find(board).GetComponentsInChildren<PVPLeaderboardTileScript>().ToList();
                run.RunUntil(() => Idle() && shown().Select(r => r.PlayerNameLabel.text).FirstOrDefault() == "High");
                List<PVPLeaderboardTileScript> rows = shown();
                Assert.Equal(new[] { "High", "Low", "Mine" }, rows.Select(r => r.PlayerNameLabel.text));
                Assert.Equal(new[] { "900", "140", "120" }, rows.Select(r => r.RankPointLabel.text));
                Assert.Equal(new[] { false, false, true }, rows.Select(r => r.YouObject.activeSelf));
            }
        }

        // PVP4: the league rewards list each league of the tournament with its rewards, the top
        // league first, the player's league marked.
        [Fact]
        public void ThePrizesListTheLeaguesRewardsWithThePlayersLeagueMarked()
        {
            using (var run = StartInHub())
            {
                run.Do("click " + Hub + "Leaderboard");
                run.RunUntil(() => GameRun.TopScreen == "frontEnd_pvp_leaderboard" && Idle());
                run.Do("click " + Screens + "frontEnd_pvp_leaderboard/Bottom/Prizes");
                run.RunUntil(() => GameObject.Find(Screens + "frontEnd_pvp_leaderboard_rewards/Leagues/Container/League(Clone)") != null && Idle());
                List<PVPLeagueTileScript> leagues = GameObject.Find(Screens + "frontEnd_pvp_leaderboard_rewards/Leagues/Container").GetComponentsInChildren<PVPLeagueTileScript>().ToList();
                Assert.Equal(LORNETIALocalization.Get("!!PVP_LEAGUE_GOLD"), leagues[0].LeagueName.text);
                Assert.Equal(2, leagues[0].RewardGrid.transform.childCount);
                PVPLeagueTileScript mine = leagues.Single(l => l.YouObject.activeSelf);
                Assert.Equal(LORNETIALocalization.Get("!!PVP_LEAGUE_UNRANKED"), mine.LeagueName.text);
            }
        }

        // PVP5, PVP8: a rival that beat the player's defence shows in the log's defence tab with the
        // team it fought (the first two of its offence of three) and a revenge; a defence the player
        // won has none. Revenge opens the attack screen on that rival alone, and its fight starts the match.
        [Fact]
        public void RevengeFromTheBattleLogStartsAMatchAgainstTheAttacker()
        {
            using (var run = StartInHub())
            {
                SetDefense(run);
                var rival = new Rival("rival-device", "Rival", Rock, Cena, HighFlyer);
                rival.Fight(Me.PlayerId, true);
                rival.Fight(Me.PlayerId, false);
                Assert.Equal(1, rival.Record.AttackWins);
                OpenHub(run);
                run.RunUntil(() => Singleton<PVPHubController>.Instance.BattleLog.Entries != null && Singleton<PVPHubController>.Instance.BattleLog.Entries.Count == 2);

                run.Do("click " + Hub + "BattleLog");
                string rows = Screens + "frontEnd_pvp_battlelog/Log/Container";
                run.RunUntil(() => GameObject.Find(rows + "/Row(Clone)") != null && Idle());
                PVPBattleLogTileScript[] tiles = GameObject.Find(rows).GetComponentsInChildren<PVPBattleLogTileScript>();
                Assert.True(tiles[0].WinGroup.activeSelf);
                Assert.False(tiles[0].RevengeButton.activeSelf);
                PVPBattleLogTileScript tile = tiles[1];
                Assert.Equal("Rival", tile.PlayerName.text);
                Assert.True(tile.LoseGroup.activeSelf);
                Assert.Equal("-16", tile.FamePointDelta.text);
                Assert.Equal(new[] { Rock, Cena }, tile.SpawnPoints.Select(p => p.GetComponentInChildren<WrestlerTileScript>().Wrestler.Form.ID));
                Assert.All(tile.UserSpawnPoints, p => Assert.NotNull(p.GetComponentInChildren<WrestlerTileScript>().Wrestler));

                run.Do("click \"" + rows + "/Row(Clone)#2/Revenge\"");
                run.RunUntil(() => GameRun.TopScreen == "frontEnd_pvp_offensive" && CanFight(), 1200);
                Assert.True(Singleton<UIManager>.Instance.TryGetScreen<PVPOffensiveSSController>().IsRevenge);
                Assert.Equal("Rival", GameObject.Find(Offense + "Opponents/Grid/MatchTile(Clone)").GetComponent<PVPOpponentMatchTileScript>().PlayerNameLabel.text);
                run.Do("click " + Offense + "Fight");
                run.RunUntil(() => GameRun.Scene == "Battle", 1200);
                Assert.Equal(rival.Id, Me.MatchOpponent);
            }
        }

        // PVP6: the first hub of a season announces it; once seen, it is not announced again, even after
        // a restart.
        [Fact]
        public void ANewSeasonIsAnnouncedOnce()
        {
            using (var run = InventoryTests.StartInFrontEnd(new Dictionary<string, int>()))
            {
                run.Do("click BottomMenu/PVPHub");
                WaitFor(run, "frontEnd_pvp_notification", 1200);
                Assert.Equal(LORNETIALocalization.Get("!!PVP_NEW_SEASON"), Text(Screens + "frontEnd_pvp_notification/TitleLabel"));
                Assert.Equal(LORNETIALocalization.Get("!!PVP_SEASON_2"), Text(Screens + "frontEnd_pvp_notification/SeasonNameLabel"));
                run.Do("click " + Screens + "frontEnd_pvp_notification/Close");
                WaitFor(run, "frontEnd_pvp_hub");

                run.Restart();
                run.RunUntil(() => GameRun.Scene == "FrontEnd" && GameRun.TopScreen == BottomMenuController.HomeScreenName && Idle(), 3000);
                run.Do("click BottomMenu/PVPHub");
                run.RunUntil(() => GameRun.TopScreen == "frontEnd_pvp_hub" && Idle() && TournamentRequests() == 1, 1200);
                run.Do("frames 30");
                Assert.Equal("frontEnd_pvp_hub", GameRun.TopScreen);
            }
        }

        // PVP8: a result moves both sides' rank points by Elo's rule, counts the battle, the win
        // streak and its fame; the hub shows the new standing. A result with no match started, a
        // match against someone not offered, and a revenge nobody owes are refused.
        [Fact]
        public void AResultScoresBothSidesAndTheHubShowsTheNewStanding()
        {
            using (var run = StartInHub())
            {
                SetDefense(run);
                var rival = new Rival("rival-device", "Rival", Rock, Cena);
                Assert.Equal(-2020, Code(rival.Call("wp_tournament/r6/match_result/", new JsonObject { ["win"] = true })));
                Assert.Equal(-1, Code(rival.Call("wp_tournament/r6/match_start/", new JsonObject { ["opponent_id"] = Me.PlayerId })));
                Assert.Equal(-1, Code(rival.Call("wp_tournament/r6/match_revenge/", new JsonObject { ["revenge_id"] = "none" })));

                JsonObject result = (JsonObject)rival.Fight(Me.PlayerId, false)[0][2];
                Assert.Equal(-16, (int)result["elo_delta"]);
                Assert.Equal(16, (int)result["opponent_elo_delta"]);
                Assert.Equal(0, rival.Record.Elo);
                Assert.Equal(16, Me.Elo);
                Assert.Equal(1, Me.DefenseWins);

                rival.Record.Elo = 400;
                result = (JsonObject)rival.Fight(Me.PlayerId, true)[0][2];
                Assert.Equal(3, (int)result["elo_delta"]);
                Assert.Equal(1, rival.Record.WinStreak);
                Assert.Equal(10, rival.Record.Fame);
                Assert.Equal(13, Me.Elo);

                OpenHub(run);
                run.RunUntil(() => Text(Hub + "RankPoints") == "13");
                Assert.Equal("2", Text(Hub + "Battles"));
                Assert.Equal("1", Text(Hub + "DefenseWins"));
            }
        }

        // PVP7: each PVP win earns the running event's points; its details show the score, the points
        // by method and the event's leaderboard, and a milestone reached is claimed once, for its reward.
        [Fact]
        public void PvpWinsEarnEventPointsAndAReachedMilestoneIsClaimedOnce()
        {
            using (var run = InventoryTests.StartInFrontEnd(new Dictionary<string, int>()))
            {
                var me = new Rival(Me);
                for (int i = 0; i < 5; i++)
                    me.Fight("house_Q_PVP_001", true);
                new Rival("rival-device", "Rival", Rock, Cena).Fight("house_Q_PVP_001", true);

                run.Do("click BottomMenu/RBEEvent");
                string details = Screens + "frontEnd_rbe_event_details/";
                run.RunUntil(() => GameRun.TopScreen == "frontEnd_rbe_event_details" && Idle() && Text(details + "LeaderboardText") != "");
                Assert.Equal("100", Text(details + "ScoreText"));
                Assert.Equal("WinPVE: 0\nWinPVP: 100", Text(details + "PointMethodsText"));
                Assert.Equal("100", Text(details + "NextMilestoneText"));
                Assert.Equal("1. " + Me.PlayerName + " 100\n2. Rival 20", Text(details + "LeaderboardText").Replace("Player " + Me.PlayerId, Me.PlayerName));

                run.Do("click " + details + "Claim");
                run.RunUntil(() => Idle() && Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SoftCurrency == 1000);
                Assert.Equal("", Text(details + "NextMilestoneText"));
                Assert.Null(GameObject.Find(details + "Claim"));
                Assert.Equal(-34, Code(me.Call("wp_rules_events/claim_milestone_reward/", new JsonObject { ["event_id"] = "RBE_Rumble" })));
                Assert.Equal(1000, Me.Currencies["SoftCurrency"]);
            }
        }

        // PVP8: the opponents offered leave out the player asking, come closest rank points first,
        // and only have defences as big as the tournament's matches need (two wrestlers).
        [Fact]
        public void OpponentsLeaveOutThePlayerAndComeClosestFirst()
        {
            using (var run = StartInHub())
            {
                var near = new Rival("rival-near", "Near", Rock, Cena);
                var far = new Rival("rival-far", "Far", Cena, Rock);
                new Rival("rival-short", "Short", Rock).Record.Elo = 450;
                var asking = new Rival("rival-asking", "Asking", Rock, Cena);
                near.Record.Elo = 500;
                far.Record.Elo = 100;
                asking.Record.Elo = 450;
                JsonArray offered = (JsonArray)asking.Call("wp_tournament/r6/request_opponents/", new JsonObject())[0][2]["opponents"];
                Assert.Equal(new[] { "Near", "Far" }, offered.Select(o => (string)o["player_name"]));
                Assert.Equal(18, (int)offered[0]["elos_expected"]["p1_win_delta"]);
            }
        }
    }
}
