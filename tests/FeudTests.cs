// The faction feud (jobs FAC10-FAC13, FAC15): the feud from the faction home's tray, its team and
// the search for an opponent, an opponent's fight card, its claim and the fight it starts, a
// fight's result scored at the server, the war animations, the leaderboard and the brawl help,
// and the rules the server's stand-in keeps. Other members of the faction play through the
// stand-in's routes (OtherPlayer).
using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class FeudTests
    {
        const string Screens = FactionTests.Screens;
        const string Hub = Screens + "frontEnd_factionFeud/";
        const string Board = Screens + "frontEnd_factionfeud_leaderboard/Board/Container/";
        const string Rock = "SS_TheRock_Tattoo_1Star_Bronze";
        const string HouseWrestler = "WR_HighFlyer_1Star_Bronze";

        /// <summary>A feud route of the stand-in, called by another player.</summary>
        static JsonObject Feud(OtherPlayer p, string route, JsonObject body = null)
        {
            return p.Call("wp_faction_feud/faction_feud/" + route + "/", body ?? new JsonObject());
        }

        /// <summary>Another player of the faction, with a wrestler of its own, on the faction's team.</summary>
        static OtherPlayer TeamMate(FactionRecord faction, string device)
        {
            var p = new OtherPlayer(device);
            p.Record.Wrestlers.Add(new JsonObject { ["ID"] = Rock, ["xp"] = 0 });
            if (faction != null)
            {
                Assert.Equal(0, p.Join(faction));
                Assert.Equal(0, p.Error(Feud(p, "join_team", new JsonObject { ["wrestler_ids"] = new JsonArray(Rock) }), ICMPMessageType.JOIN_TEAM));
            }
            return p;
        }

        /// <summary>The first member of the team the player's team fights, as the player is told.</summary>
        static JsonObject Opponent(OtherPlayer p)
        {
            JsonObject state = (JsonObject)((JsonArray)Feud(p, "get_feud_state")["data"])[0][2];
            return (JsonObject)state["opponent_team"]["members"][0];
        }

        /// <summary>A feud fight's end as the battle sends it (BattleHudController.OnMatchOver): its END_MATCH message.</summary>
        static JsonArray EndFight(OtherPlayer p, bool win, double healthLeft, int fours = 0, int fives = 0, string opponent = HouseWrestler)
        {
            JsonObject reply = EndFightReply(p, win, healthLeft, fours, fives, opponent);
            return ((JsonArray)reply["data"]).OfType<JsonArray>().Single(m => (int)m[0] == (int)ICMPMessageType.END_MATCH);
        }

        static JsonObject EndFightReply(OtherPlayer p, bool win = true, double healthLeft = 0, int fours = 0, int fives = 0, string opponent = HouseWrestler)
        {
            return p.Call("wp_match/r21/match/end_match/", new JsonObject
            {
                ["battle_type"] = "ff", ["win"] = win, ["wrestler_ids"] = new JsonArray(Rock), ["wrestler_damages"] = new JsonArray(100),
                ["opponent_wrestler_ids"] = new JsonArray(opponent), ["opponent_health_left"] = new JsonArray(healthLeft),
                ["four_match_count"] = fours, ["five_match_count"] = fives,
            });
        }

        /// <summary>The faction home, then the feud hub from its tray once the feud is known.</summary>
        static void OpenHub(GameRun run)
        {
            FactionTests.OpenFactionHome(run);
            run.RunUntil(() => GameObject.Find(Screens + "frontEnd_faction_home/FeudTray") != null);
            Assert.Equal("", run.Do("click \"" + Screens + "frontEnd_faction_home/FeudTray\""));
            FactionTests.Idle(run, FactionFeudController.prefabName);
        }

        /// <summary>Taps through the war animation on top, back to the hub.</summary>
        static void TapThroughWarAnims(GameRun run, string title)
        {
            run.RunUntil(() => GameRun.TopScreen == FactionFeudWarAnimsScript.prefabName && GameRun.Text(Screens + "frontEnd_factionFeud_warAnims/val_Title") == title && !InputLock.IsLocked(false), 1200);
            run.Do("click " + Screens + "frontEnd_factionFeud_warAnims/Tap");
            FactionTests.Idle(run, FactionFeudController.prefabName);
        }

        /// <summary>A new faction's team finds the house faction; its first opponent's fight card starts the fight, up to the battle's load.</summary>
        static void StartFight(GameRun run)
        {
            FactionTests.CreateFaction(run, "Iron Fist");
            OpenHub(run);
            FactionTests.Open(run, Hub + "NoTeam/Join", FactionFeudController.prefabName);
            run.RunUntil(() => GameObject.Find(Hub + "Team/FindOpponent") != null);
            run.Do("click " + Hub + "Team/FindOpponent");
            TapThroughWarAnims(run, "!!FF_OPP_FOUND");
            FactionTests.Open(run, Hub + "Brawl/Opponents/MemberTile(Clone)", "frontEnd_factionfeud_fightcard");
            run.Do("click " + Screens + "frontEnd_factionfeud_fightcard/Fight");
            run.RunUntil(() => GameRun.Scene == "Battle", 3000);
        }

        /// <summary>Ends the match started: the loser's health gone, the match over.</summary>
        static void EndMatch(bool win)
        {
            PlayerState loser = win ? MatchRun.Opponent : MatchRun.Player;
            MatchRun.Game.ApplyDamage(loser, loser.HP);
            MatchRun.Game.SetGameState(win ? GameState.P2Defeated : GameState.P1Defeated);
        }

        // FAC15, FAC13, FAC11: the faction home's tray opens the running feud; the player joins the
        // faction's team with their roster and sends it to find an opponent, which pairs it with the
        // house faction of the tables ("opponent found" is played); an opponent's tile opens their
        // fight card, whose Fight claims them at the server and loads the battle against their
        // wrestler. A swap is played by a drag; the win the battle reports scores for the faction
        // (a one-star opponent beaten: 50) and the client takes the feud's state anew.
        [Fact]
        public void APlayerJoinsTheTeamFindsAnOpponentAndItsFightCardStartsTheFight()
        {
            using (var run = FactionTests.StartInFrontEnd())
            {
                FactionTests.CreateFaction(run, "Iron Fist");
                OpenHub(run);
                Assert.Equal("Faction Feud", GameRun.Text(Hub + "val_FeudTitle"));
                Assert.Null(GameObject.Find(Hub + "Team"));

                FactionTests.Open(run, Hub + "NoTeam/Join", FactionFeudController.prefabName);
                run.RunUntil(() => GameObject.Find(Hub + "Team/FindOpponent") != null);
                Assert.Equal(FactionTests.PlayerId, GameRun.Text(Hub + "Allies/MemberTile(Clone)/Val_MemberName"));
                JsonObject team = GameHost.Host.Server.FeudTeamOf(FactionTests.PlayerId);
                Assert.Equal(Singleton<FactionFeudManager>.Instance.GetFeudRoster().Select(w => w.Form.ID), team["members"][0]["wrestlers"].AsArray().Select(w => (string)w["ID"]));

                run.Do("click " + Hub + "Team/FindOpponent");
                TapThroughWarAnims(run, "!!FF_OPP_FOUND");
                Assert.Equal("!!LEAGUE_NXT_NAME", GameRun.Text(Hub + "Brawl/OpponentFaction/val_FactionName"));
                Assert.Equal("!!FF_BRAWL2", GameRun.Text(Hub + "val_FeudTitle"));

                FactionTests.Open(run, Hub + "Brawl/Opponents/MemberTile(Clone)", "frontEnd_factionfeud_fightcard");
                run.Do("click " + Screens + "frontEnd_factionfeud_fightcard/Fight");
                var match = new MatchRun(run).Start(7);
                Assert.Equal(FactionTests.PlayerId, (string)GameHost.Host.Server.FeudOpponentsOf(FactionTests.PlayerId)["members"][0]["claimed_by"]);
                Assert.True(Singleton<PlayerInfoScript>.Instance.StateData.IsFactionFeud);
                Assert.Equal(HouseWrestler, MatchRun.Opponent.Wrestler.Form.ID);
                Assert.Equal(team["members"][0]["wrestlers"][0]["ID"].ToString(), MatchRun.Player.Wrestler.Form.ID);
                int hp = (int)MatchRun.Opponent.HP;
                int[] swap = MatchRun.FindSwap(true);
                match.Drag(swap[0], swap[1], swap[2], swap[3]);
                run.RunUntil(() => (int)MatchRun.Opponent.HP < hp, 1200);

                // The match's end (post-match's part) is driven here: the opponent pinned for good.
                MatchRun.Opponent.HP = 0;
                Singleton<BattleHudController>.Instance.OnMatchOver(true);
                run.RunUntil(() => GameHost.Host.Server.FeudScore(FactionTests.Faction.ID) == 50);
                run.RunUntil(() => Singleton<FactionFeudManager>.Instance.warScoreFaction == 50);
            }
        }

        // PM2, FAC13: a feud fight played to its end in the r16 post-match (DevR16_Active): a win
        // runs the feud's victory flow, whose war score reveal lists what scored (a one-star
        // opponent beaten: 50); a loss the feud's defeat flow, with both factions and the brawl's
        // buttons. Either leaves for the feud.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void InTheR16PostMatchAFeudFightShowsItsWarScore(bool win)
        {
            using (var run = FactionTests.StartInFrontEnd())
            {
                StartFight(run);
                Singleton<UIManager>.Instance.DevR16_Active = true;
                new MatchRun(run).Start(7);
                EndMatch(win);

                const string R16 = "PostMatchPanelLoader/UI_Battle_PostMatch_r16/";
                if (win)
                {
                    const string Metric = R16 + "Items/battle_postmatch_items(Clone)/SingleItem/Metrics/Metric(Clone)/";
                    run.RunUntil(() => GameObject.Find(Metric) != null, 3000);
                    Assert.Equal(new[] { "!!FF_BRAWL_INFO_SCORE_HEADER2:", "50" }, new[] { "scoringMetric", "val_scoringMetricScore" }.Select(t => GameRun.Text(Metric + t)));
                    run.RunUntil(() => GameHost.Host.Server.FeudScore(FactionTests.Faction.ID) == 50);
                }
                run.RunUntil(() => GameObject.Find(R16 + "Buttons/Big") != null, 3000);
                if (!win)
                {
                    Assert.Equal("Iron Fist", GameRun.Text(R16 + "Summary/battle_postmatch_summary(Clone)/Defeat/battle_postmatch_summary_defeat(Clone)/feudAllyNameDefeat"));
                    Assert.Equal("!!PM_SUMMARY_VIEW_BRAWL", GameRun.Text(R16 + "Buttons/Small/Label"));
                }
                // Back to the feud: a win's brawl end plays there; a loss's "try again" opens it.
                run.Do("click " + R16 + "Buttons/Big");
                run.RunUntil(() => GameRun.Scene == "FrontEnd" && GameRun.TopScreen == (win ? FactionFeudWarAnimsScript.prefabName : FactionFeudController.prefabName), 1200);
            }
        }

        // FAC13: a feud fight played to its end in the release's legacy post-match: a win's Continue,
        // or a loss at once, opens the feud's post-match with the result and the war score the
        // server gave (a one-star opponent beaten: 50; a loss that dealt no damage: 0), whose
        // Continue goes back to the feud (a win's brawl end plays there).
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void InTheLegacyPostMatchAFeudFightShowsItsResultAndWarScore(bool win)
        {
            using (var run = FactionTests.StartInFrontEnd())
            {
                StartFight(run);
                new MatchRun(run).Start(7);
                EndMatch(win);
                const string Advance = "PostMatchPanelLoader/UI_Battle_PostMatch(Clone)/Advance";
                const string PostMatch = Screens + FactionFeudPostMatchScript.prefabName + "/";
                if (win)
                {
                    run.RunUntil(() => GameRun.Shown(Advance), 3000);
                    run.Do("click " + Advance);
                }
                run.RunUntil(() => GameRun.TopScreen == FactionFeudPostMatchScript.prefabName, 3000);
                Assert.Equal(new[] { win, !win }, new[] { "Victory", "Defeat" }.Select(r => GameRun.Shown(PostMatch + r)));
                Assert.Equal(win ? "50" : "0", GameRun.Text(PostMatch + "val_WarScore"));
                run.Do("click " + PostMatch + "Continue");
                run.RunUntil(() => GameRun.Scene == "FrontEnd" && GameRun.TopScreen == (win ? FactionFeudWarAnimsScript.prefabName : FactionFeudController.prefabName), 1200);
            }
        }

        // FAC10: the leaderboard's Prizes lists each placing of the feud's leaderboard table with its
        // end-of-feud prizes (an amount shows above one); Close goes back to the leaderboard.
        [Fact]
        public void TheLeaderboardsPrizesListEachPlacingsPrizes()
        {
            using (var run = FactionTests.StartInFrontEnd())
            {
                FactionTests.CreateFaction(run, "Iron Fist");
                OpenHub(run);
                FactionTests.Open(run, Hub + "Leaderboard", FactionFeudLeaderboardController.prefabName);
                const string Popup = Screens + FactionFeudPrizePopupScript.prefabName + "/";
                FactionTests.Open(run, Screens + "frontEnd_factionfeud_leaderboard/Prizes", FactionFeudPrizePopupScript.prefabName);
                Assert.Equal(new[] { "!!FF_FIRST_PLACE: x500 x20000", "!!FF_SECOND_PLACE: x300 x10000", "!!FF_THIRD_PLACE: x100 x5000" },
                    GameObject.Find(Popup + "Places").transform.Cast<Transform>().Select(place => place.GetComponent<Text>().text + ":"
                        + string.Concat(place.Cast<Transform>().Select(tile => " " + tile.GetComponent<FactionFeudLeaderboardPrizeTileScript>().val_prizeAmt.text))));
                FactionTests.Open(run, Popup + "Close", FactionFeudLeaderboardController.prefabName);
            }
        }

        // FAC10, FAC11, FAC12, FAC13: a team mate's search finds the house faction, which the hub
        // shows at once ("opponent found"); the mate beats its only member, which ends the brawl: back on the hub the player is shown the brawl's end; the leaderboard lists the
        // faction first with the fight's score (by the scoring table), and its members' tab the
        // team mate's; the brawl help shows what each kind of play scores; the rules open the modals.
        [Fact]
        public void AFightsScoreEndsTheBrawlAndShowsOnTheLeaderboard()
        {
            using (var run = FactionTests.StartInFrontEnd())
            {
                FactionTests.CreateFaction(run, "Iron Fist");
                OtherPlayer mate = TeamMate(GameHost.Host.Server.Factions.Single(), "second-device");
                OpenHub(run);
                FactionTests.Open(run, Hub + "NoTeam/Join", FactionFeudController.prefabName);
                run.RunUntil(() => GameObject.Find(Hub + "Team/FindOpponent") != null);
                Assert.Equal(0, mate.Error(Feud(mate, "join_faction_feud_matchmaker"), ICMPMessageType.JOIN_FEUD_MATCHMAKER));
                TapThroughWarAnims(run, "!!FF_OPP_FOUND");
                Assert.Equal("!!LEAGUE_NXT_NAME", GameRun.Text(Hub + "Brawl/OpponentFaction/val_FactionName"));
                Assert.Equal(0, mate.Error(Feud(mate, "claim_opponent", new JsonObject { ["opponent_id"] = (string)Opponent(mate)["user_id"] }), ICMPMessageType.FF_CLAIM_OPPONENT));
                JsonArray result = EndFight(mate, true, 0, 2, 1);
                Assert.Equal(70, (int)result[5]);
                Assert.False((bool)GameHost.Host.Server.FeudTeamOf(mate.Id)["is_active"]);

                Singleton<UIManager>.Instance.QueuePop();
                FactionTests.Idle(run, AllianceMainController.FactionHomeScreenName);
                run.Do("click " + Screens + "frontEnd_faction_home/FeudTray");
                TapThroughWarAnims(run, "!!FF_BRAWL_ENDED");
                Assert.NotNull(GameObject.Find(Hub + "NoTeam/Join"));

                FactionTests.Open(run, Hub + "Leaderboard", FactionFeudLeaderboardController.prefabName);
                run.RunUntil(() => GameObject.Find(Board) != null && GameObject.Find(Board).transform.childCount == 2);
                Transform first = GameObject.Find(Board).transform.GetChild(0);
                Assert.Equal(new[] { "Iron Fist", "70", "1" }, new[] { "val_FactionName", "val_WarScore", "val_Rank" }.Select(t => first.Find(t).GetComponent<Text>().text));
                Assert.True(first.Find("MyFactionFlag").gameObject.activeSelf);
                run.Do("click " + Screens + "frontEnd_factionfeud_leaderboard/Members");
                run.RunUntil(() => GameObject.Find(Board + "MemberTile(Clone)") != null);
                Assert.Equal(new[] { mate.Id, "70" }, new[] { "Val_MemberName", "Val_WarScore" }.Select(t => GameRun.Text(Board + "MemberTile(Clone)/" + t)));
                FactionTests.Open(run, Screens + "frontEnd_factionfeud_leaderboard/Rules", "frontEnd_factionfeud_modals");
                Assert.NotNull(GameObject.Find(Screens + "frontEnd_factionfeud_modals/Rules"));

                Singleton<UIManager>.Instance.QueuePop();
                Singleton<UIManager>.Instance.QueuePop();
                FactionTests.Idle(run, FactionFeudController.prefabName);
                FactionTests.Open(run, Hub + "BrawlHelp", FactionFeudController.BrawlHelpPrefabName);
                Assert.Equal(new[] { "+ 10", "+ 50", "+ 100", "+ 150", "+ 5", "+ 10" },
                    Enumerable.Range(1, 6).Select(i => GameRun.Text(Screens + FactionFeudController.BrawlHelpPrefabName + "/ScoreAmt" + i + "Text")));
            }
        }

        // FAC13, FAC15: the faction details' feud button opens the feud too. An opponent a team
        // mate has claimed is refused on the fight card with the server's reason, and nothing starts; once let go, another member's claim is taken. A
        // release without a claim and a claim of no such member are refused.
        [Fact]
        public void AnOpponentClaimedByAnotherIsRefusedUntilLetGo()
        {
            using (var run = FactionTests.StartInFrontEnd())
            {
                FactionTests.CreateFaction(run, "Iron Fist");
                FactionRecord faction = GameHost.Host.Server.Factions.Single();
                OtherPlayer mate = TeamMate(faction, "second-device");
                FactionTests.OpenFactionHome(run);
                run.RunUntil(() => GameObject.Find(Screens + "frontEnd_faction_home/FeudTray") != null);
                FactionTests.Open(run, Screens + "frontEnd_faction_home/FactionTileRoot/FactionTile(Clone)/Button", FactionDetailsController.prefabName);
                FactionTests.Open(run, Screens + "frontEnd_allianceDetail/Feud", FactionFeudController.prefabName);
                FactionTests.Open(run, Hub + "NoTeam/Join", FactionFeudController.prefabName);
                run.RunUntil(() => GameObject.Find(Hub + "Team/FindOpponent") != null);
                run.Do("click " + Hub + "Team/FindOpponent");
                TapThroughWarAnims(run, "!!FF_OPP_FOUND");
                string house = (string)Opponent(mate)["user_id"];
                Assert.Equal(0, mate.Error(Feud(mate, "claim_opponent", new JsonObject { ["opponent_id"] = house }), ICMPMessageType.FF_CLAIM_OPPONENT));

                FactionTests.Open(run, Hub + "Brawl/Opponents/MemberTile(Clone)", "frontEnd_factionfeud_fightcard");
                run.Do("click " + Screens + "frontEnd_factionfeud_fightcard/Fight");
                run.RunUntil(() => Singleton<SimplePopupController>.Instance.Title.text == "Opponent Unavailable" && !Singleton<ICMultiplayer>.Instance.IsBlocked());
                Assert.Equal(string.Format("!!SERVER_RESPONSE", "Match in progress."), Singleton<SimplePopupController>.Instance.Body.text);
                run.Do("frames 60");
                Assert.Equal("FrontEnd", GameRun.Scene);
                Assert.Equal(mate.Id, (string)GameHost.Host.Server.FeudOpponentsOf(mate.Id)["members"][0]["claimed_by"]);

                OtherPlayer third = TeamMate(null, "third-device");
                Assert.Equal(0, third.Join(faction));
                Assert.Equal(-2010, mate.Error(Feud(mate, "claim_opponent", new JsonObject { ["opponent_id"] = "nobody" }), ICMPMessageType.FF_CLAIM_OPPONENT));
                Assert.Equal(0, mate.Error(Feud(mate, "release_opponent"), ICMPMessageType.FF_RELEASE_OPPONENT));
                Assert.Equal(-2010, mate.Error(Feud(mate, "release_opponent"), ICMPMessageType.FF_RELEASE_OPPONENT));
                Assert.Equal(-2020, third.Error(Feud(third, "claim_opponent", new JsonObject { ["opponent_id"] = house }), ICMPMessageType.FF_CLAIM_OPPONENT));
                Assert.Equal(0, mate.Error(Feud(mate, "claim_opponent", new JsonObject { ["opponent_id"] = house }), ICMPMessageType.FF_CLAIM_OPPONENT));
            }
        }

        // FAC15: a fight scores by the feud's scoring table: 10 per 1000 damage dealt, on a win the
        // beaten wrestler's star rating (50 for one star), 5 a four-gem match and 10 a five-gem one;
        // the player's wrestlers take their damage. A loss keeps the claim, a win lets it go. Another
        // faction's team is paired before the house faction; once every member of it is beaten the
        // brawl ends for both, and both factions are told. A feud that has ended takes no team.
        [Fact]
        public void FightsScoreByTheTableAndTheBrawlEndsWhenEveryOpponentIsBeaten()
        {
            using (var run = new GameRun())
            {
                var leader = new OtherPlayer("wolves-device", 20000);
                FactionRecord wolves = leader.CreateFaction("Wolves");
                OtherPlayer defender = TeamMate(wolves, "second-device"), other = TeamMate(wolves, "third-device");
                var attacker = new OtherPlayer("hounds-device", 20000);
                attacker.Record.Wrestlers.Add(new JsonObject { ["ID"] = Rock, ["xp"] = 0 });
                FactionRecord hounds = attacker.CreateFaction("Hounds");
                Assert.Equal(0, attacker.Error(Feud(attacker, "join_team", new JsonObject { ["wrestler_ids"] = new JsonArray(Rock) }), ICMPMessageType.JOIN_TEAM));
                Assert.Equal(0, attacker.Error(Feud(attacker, "join_faction_feud_matchmaker"), ICMPMessageType.JOIN_FEUD_MATCHMAKER));
                Assert.Equal("Wolves", (string)GameHost.Host.Server.FeudOpponentsOf(attacker.Id)["faction_name"]);

                Feud(attacker, "claim_opponent", new JsonObject { ["opponent_id"] = defender.Id });
                JsonArray loss = EndFight(attacker, false, 0.5, 1, 1, Rock);
                Assert.Equal(new JsonArray((int)ICMPMessageType.END_MATCH, 0, "ff", false).ToJsonString(), new JsonArray(loss.Take(4).Select(n => n.DeepClone()).ToArray()).ToJsonString());
                Assert.Equal(1000 - 100, (int)loss[4][0]["hp"]);
                Assert.Equal(15, (int)loss[5]);
                Assert.Equal(new JsonObject { ["damage_score"] = 0, ["ss_defeat_score"] = 0, ["match_4_score"] = 5, ["match_5_score"] = 10 }.ToJsonString(), loss[6].ToJsonString());
                Assert.Equal(attacker.Id, (string)GameHost.Host.Server.FeudTeamOf(defender.Id)["members"][0]["claimed_by"]);

                Assert.Equal(50, (int)EndFight(attacker, true, 0, 0, 0, Rock)[5]);
                Assert.Equal("", (string)GameHost.Host.Server.FeudTeamOf(defender.Id)["members"][0]["claimed_by"]);
                Assert.True((bool)GameHost.Host.Server.FeudTeamOf(attacker.Id)["is_active"]);
                Assert.Equal(-2010, attacker.Error(Feud(attacker, "claim_opponent", new JsonObject { ["opponent_id"] = defender.Id }), ICMPMessageType.FF_CLAIM_OPPONENT));

                Feud(attacker, "claim_opponent", new JsonObject { ["opponent_id"] = other.Id });
                JsonArray win = EndFight(attacker, true, 0, 0, 0, Rock);
                Assert.Equal(new JsonObject { ["damage_score"] = 10, ["ss_defeat_score"] = 50, ["match_4_score"] = 0, ["match_5_score"] = 0 }.ToJsonString(), win[6].ToJsonString());
                Assert.Equal(125, GameHost.Host.Server.FeudScore(hounds.Id));
                Assert.Equal(125, (long)GameHost.Host.Server.FeudTeamOf(attacker.Id)["members"][0]["war_score"]);
                Assert.False((bool)GameHost.Host.Server.FeudTeamOf(attacker.Id)["is_active"]);
                Assert.False((bool)GameHost.Host.Server.FeudTeamOf(defender.Id)["is_active"]);
                foreach (FactionRecord f in new[] { wolves, hounds })
                {
                    JsonObject told = leader.Call("chat/history", new JsonObject { ["channel"] = f.Id, ["since"] = 0 });
                    Assert.Contains(((JsonArray)told["messages"]).Select(m => (string)m["message"]), m => m.StartsWith("[" + (int)ICMPMessageType.FF_END_BRAWL_BROADCAST + ",0,"));
                }
                Assert.Equal(-2020, attacker.Error(EndFightReply(attacker), ICMPMessageType.END_MATCH));

                GameHost.Host.Server.EndFeud();
                Assert.Equal(-2000, leader.Error(Feud(leader, "join_team", new JsonObject { ["wrestler_ids"] = new JsonArray(Rock) }), ICMPMessageType.JOIN_TEAM));
            }
        }

        // FAC15: a team is joined once, with one's own wrestlers and a faction; it can be left until
        // it searches; claims and searches need a team in the right state.
        [Fact]
        public void TeamsAreJoinedAndLeftByTheFeudsRules()
        {
            using (var run = new GameRun())
            {
                OtherPlayer loner = TeamMate(null, "loner-device");
                JsonObject rock = new JsonObject { ["wrestler_ids"] = new JsonArray(Rock) };
                Assert.Equal(-18, loner.Error(Feud(loner, "join_team", rock), ICMPMessageType.JOIN_TEAM));
                loner.Record.Currencies["SoftCurrency"] = 20000;
                FactionRecord wolves = loner.CreateFaction("Wolves");
                Assert.Equal(-34, loner.Error(Feud(loner, "join_team", new JsonObject { ["wrestler_ids"] = new JsonArray("SS_JohnCena_Tshirt_1Star_Bronze") }), ICMPMessageType.JOIN_TEAM));
                Assert.Equal(-2020, loner.Error(Feud(loner, "join_faction_feud_matchmaker"), ICMPMessageType.JOIN_FEUD_MATCHMAKER));
                Assert.Equal(0, loner.Error(Feud(loner, "join_team", (JsonObject)rock.DeepClone()), ICMPMessageType.JOIN_TEAM));
                Assert.Equal(-2030, loner.Error(Feud(loner, "join_team", (JsonObject)rock.DeepClone()), ICMPMessageType.JOIN_TEAM));
                Assert.Equal(-2020, loner.Error(Feud(loner, "claim_opponent", new JsonObject { ["opponent_id"] = "anyone" }), ICMPMessageType.FF_CLAIM_OPPONENT));

                Assert.Equal(0, loner.Error(Feud(loner, "leave_team"), ICMPMessageType.LEAVE_TEAM));
                Assert.Null(GameHost.Host.Server.FeudTeamOf(loner.Id));
                Assert.Equal(-2020, loner.Error(Feud(loner, "leave_team"), ICMPMessageType.LEAVE_TEAM));

                TeamMate(wolves, "second-device");
                Assert.Equal(0, loner.Error(Feud(loner, "join_team", (JsonObject)rock.DeepClone()), ICMPMessageType.JOIN_TEAM));
                Assert.Equal(2, GameHost.Host.Server.FeudTeamOf(loner.Id)["members"].AsArray().Count);
                Assert.Equal(0, loner.Error(Feud(loner, "join_faction_feud_matchmaker"), ICMPMessageType.JOIN_FEUD_MATCHMAKER));
                Assert.Equal(-2030, loner.Error(Feud(loner, "leave_team"), ICMPMessageType.LEAVE_TEAM));
                Assert.Equal(-2030, loner.Error(Feud(loner, "join_faction_feud_matchmaker"), ICMPMessageType.JOIN_FEUD_MATCHMAKER));
            }
        }

        // FAC10, FAC11: once the feud is over the tray opens the leaderboard, which plays the feud's
        // end for a faction on the board: its place, then its trophy and the prizes of its tier of
        // the leaderboard table; a tap closes it.
        [Fact]
        public void TheFeudsEndShowsTheFactionsPlaceTrophyAndPrizes()
        {
            using (var run = FactionTests.StartInFrontEnd())
            {
                FactionTests.CreateFaction(run, "Iron Fist");
                OtherPlayer mate = TeamMate(GameHost.Host.Server.Factions.Single(), "second-device");
                Feud(mate, "join_faction_feud_matchmaker");
                Feud(mate, "claim_opponent", new JsonObject { ["opponent_id"] = (string)Opponent(mate)["user_id"] });
                EndFight(mate, true, 0);
                GameHost.Host.Server.EndFeud();

                FactionTests.OpenFactionHome(run);
                run.RunUntil(() => GameObject.Find(Screens + "frontEnd_faction_home/FeudTray") != null && Singleton<FactionFeudManager>.Instance.curState == FactionFeudManager.State.Available);
                run.Do("click " + Screens + "frontEnd_faction_home/FeudTray");
                const string anims = Screens + "frontEnd_factionFeud_warAnims/";
                run.RunUntil(() => GameRun.TopScreen == FactionFeudWarAnimsScript.prefabName && GameRun.Text(anims + "val_Title") == "!!FF_FEUD_OVER" && !InputLock.IsLocked(false), 1200);
                Assert.Equal(new[] { "Iron Fist", "50" }, new[] { "val_FactionName", "val_WarScore" }.Select(t => GameRun.Text(anims + "FactionTile/" + t)));
                run.RunUntil(() => GameObject.Find(anims + "RewardScrollTile/PrizeGridRoot/frontEnd_prize_button_tile(Clone)") != null && !InputLock.IsLocked(false), 1200);
                Assert.Equal("!!FF_FIRST_PLACE", GameRun.Text(anims + "val_TrophyPlace"));
                Assert.Equal(new[] { "x500", "x20000" }, GameObject.Find(anims + "RewardScrollTile/PrizeGridRoot").transform.Cast<Transform>()
                    .Where(t => t.name == "frontEnd_prize_button_tile(Clone)").Select(t => t.Find("Label").GetComponent<Text>().text));
                run.Do("click " + anims + "Tap");
                FactionTests.Idle(run, FactionFeudLeaderboardController.prefabName);
                Assert.Equal("!!ENDED", GameRun.Text(Screens + "frontEnd_factionfeud_leaderboard/val_Timer"));
            }
        }

        // FAC11: a faction placed past the last tier's lowest rank (fifth, its rivals scoring more) gets
        // that tier's prizes.
        [Fact]
        public void AFactionPlacedPastTheLastTiersRankGetsItsPrizes()
        {
            using (var run = FactionTests.StartInFrontEnd())
            {
                for (int i = 0; i < 4; i++)
                {
                    OtherPlayer rival = TeamMate(new OtherPlayer("rival-" + i, 20000).CreateFaction("Rivals " + i), "rival-mate-" + i);
                    Feud(rival, "join_faction_feud_matchmaker");
                    Feud(rival, "claim_opponent", new JsonObject { ["opponent_id"] = (string)Opponent(rival)["user_id"] });
                    EndFight(rival, true, 0, 2);
                }
                FactionTests.CreateFaction(run, "Iron Fist");
                OtherPlayer mate = TeamMate(GameHost.Host.Server.Factions.Single(f => f.Name == "Iron Fist"), "second-device");
                Feud(mate, "join_faction_feud_matchmaker");
                Feud(mate, "claim_opponent", new JsonObject { ["opponent_id"] = (string)Opponent(mate)["user_id"] });
                EndFight(mate, true, 0);
                GameHost.Host.Server.EndFeud();

                FactionTests.OpenFactionHome(run);
                run.RunUntil(() => GameObject.Find(Screens + "frontEnd_faction_home/FeudTray") != null && Singleton<FactionFeudManager>.Instance.curState == FactionFeudManager.State.Available);
                run.Do("click " + Screens + "frontEnd_faction_home/FeudTray");
                const string anims = Screens + "frontEnd_factionFeud_warAnims/";
                run.RunUntil(() => GameObject.Find(anims + "RewardScrollTile/PrizeGridRoot/frontEnd_prize_button_tile(Clone)") != null && !InputLock.IsLocked(false), 1200);
                Assert.Equal(new[] { "x100", "x5000" }, GameObject.Find(anims + "RewardScrollTile/PrizeGridRoot").transform.Cast<Transform>()
                    .Where(t => t.name == "frontEnd_prize_button_tile(Clone)").Select(t => t.Find("Label").GetComponent<Text>().text));
            }
        }
    }
}
