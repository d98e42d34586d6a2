// Boosts, link bonuses and badges in a match (jobs BAT11, BAT12): what the player's data holds
// (the save's boosts for a wrestler's group, the badges a wrestler wears) changes the health and
// the stats the match's damage rule reads, in a story match fought from the front end.
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BoostsTests
    {
        /// <summary>
        /// A returning player with the story's first league open who holds these boosts (ends
        /// given from now, in hours), in the save the game loads again at a restart.
        /// </summary>
        static GameRun StartHolding(params Tuple<string, double>[] boosts)
        {
            GameRun run = PveTests.StartWithLeagueOpen(new Dictionary<string, int> { { "SoftCurrency", 500 } });
            WPPlayerData player = Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData;
            foreach (Tuple<string, double> held in boosts)
            {
                BoostItem boost = new BoostItem(BoostDataManager.Instance.GetData(held.Item1));
                boost.start = TFUtils.ServerTimeUtc.AddHours(-1);
                boost.end = TFUtils.ServerTimeUtc.AddHours(held.Item2);
                player.ActiveBoosts.Add(boost);
            }
            Singleton<PlayerInfoScript>.Instance.SaveWP();
            run.RunUntil(() => GameRun.SavedOnServer(boosts[boosts.Length - 1].Item1));
            run.Restart();
            run.WaitForHome();
            return run;
        }

        /// <summary>From the home screen to the story's first quest, fought with the lineup the prep screen fills.</summary>
        internal static MatchRun FightTheFirstQuest(GameRun run, int seed)
        {
            PveTests.OpenMap(run);
            PveTests.PickQuest(run, "Q1");
            PveTests.WaitFor(run, "frontEnd_event");
            run.Do("click UIManager/m_ScreenRoot/frontEnd_event/Fight");
            return new MatchRun(run).Start(seed);
        }

        /// <summary>Plays the first line of the turn; the opponent's health it took.</summary>
        static int PlayALine(GameRun run, MatchRun match, out GemType colour)
        {
            int[] swap = MatchRun.FindSwap(true);
            colour = MatchRun.LineColour(swap);
            int before = MatchRun.Opponent.HP;
            match.Drag(swap[0], swap[1], swap[2], swap[3]);
            run.RunUntil(() => MatchRun.State != GameState.P1Turn && MatchRun.State != GameState.P1PlayingMove && MatchRun.State != GameState.Idle, 600);
            return before - MatchRun.Opponent.HP;
        }

        /// <summary>A gem's damage raised by whole percents, as the boosts' rule rounds it.</summary>
        static int Raised(float stat, int percent)
        {
            return Mathf.CeilToInt(stat * (1 + percent * 0.01f));
        }

        // BAT11: the damage and health boosts the player holds for its wrestler's group, kept in
        // the save, are read when it loads and applied when the match sets up: the wrestler starts
        // with its health raised by 10% and each gem of a line hits 10% harder.
        [Fact]
        public void HeldBoostsRaiseTheWrestlersHealthAndDamageInAStoryMatch()
        {
            using (var run = StartHolding(Tuple.Create("boost_damage_10", 1.0), Tuple.Create("boost_health_10", 1.0)))
            {
                var match = FightTheFirstQuest(run, 2);
                Assert.Equal("SSG_Brawler", MatchRun.Player.Wrestler.Form.GroupID);
                Assert.Equal(Raised(MatchRun.Player.Wrestler.HP, 10), MatchRun.Player.MaxHP);
                Assert.Equal(MatchRun.Player.MaxHP, MatchRun.Player.HP);

                GemType colour;
                int damage = PlayALine(run, match, out colour);
                Assert.Equal(3 * Raised(MatchRun.Player.GetStatForGemType(colour), 10), damage);
            }
        }

        // BAT11: a boost past its end is dropped when the match loads, while one still running
        // counts; a team's link bonus adds its percent to the boosts' in the damage rule (here
        // alone, the damage boost having ended).
        [Fact]
        public void AnEndedBoostIsDroppedAndALinkAddsToTheBoosts()
        {
            using (var run = StartHolding(Tuple.Create("boost_damage_10", -0.5), Tuple.Create("boost_health_10", 1.0)))
            {
                var match = FightTheFirstQuest(run, 2);
                Assert.Equal(Raised(MatchRun.Player.Wrestler.HP, 10), MatchRun.Player.MaxHP);

                // The player's two wrestlers are a tag team: their link gives 10% more damage.
                WrestlerItem[] team = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.Wrestlers.ToArray();
                Singleton<LinkBonusController>.Instance.UpdateLinkBonuses(team, new WrestlerItem[0]);
                Assert.Equal(Link_Bonus_Types.Damage, Singleton<LinkBonusController>.Instance.p1_active_link.link_type);
                GemType colour;
                int damage = PlayALine(run, match, out colour);
                Assert.Equal(3 * Raised(MatchRun.Player.GetStatForGemType(colour), 10), damage);
            }
        }

        // BAT12: a badge the wrestler wears adds its effect to the stat of its colour, which the
        // damage rule reads: the green badge's 5 makes each green gem of a line hit for 35.
        [Fact]
        public void AWornBadgeRaisesTheStatALineOfItsColourHitsWith()
        {
            using (var run = PveTests.StartWithLeagueOpen(new Dictionary<string, int> { { "SoftCurrency", 500 } }))
            {
                WPResourceData resources = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData;
                BadgeItem badge = new BadgeItem(BadgeDataManager.Instance.GetData("badge_green_flat"));
                badge.AssignUniqueId();
                resources.Badges.Add(badge);
                resources.EquipBadge(badge, 1, resources.GetCurrentWrestler());

                var match = FightTheFirstQuest(run, 2);
                GemType colour;
                int damage = PlayALine(run, match, out colour);
                Assert.Equal(GemType.Green, colour);
                Assert.Equal(MatchRun.Player.Wrestler.TEC + 5, (int)MatchRun.Player.GetStatForGemType(GemType.Green));
                Assert.Equal(3 * (MatchRun.Player.Wrestler.TEC + 5), damage);
            }
        }

        // BAT12: a badge's percent effect adds its share of the base stat; one that changes gem
        // weights leaves the stats as they are.
        [Fact]
        public void APercentBadgeAddsItsShareAndAGemWeightBadgeNoStat()
        {
            using (var run = PveTests.StartWithLeagueOpen(new Dictionary<string, int> { { "SoftCurrency", 500 } }))
            {
                WPResourceData resources = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData;
                int slot = 0;
                foreach (string id in new[] { "badge_red_power", "badge_blue_weight" })
                {
                    BadgeItem badge = new BadgeItem(BadgeDataManager.Instance.GetData(id));
                    badge.AssignUniqueId();
                    resources.Badges.Add(badge);
                    resources.EquipBadge(badge, slot++, resources.GetCurrentWrestler());
                }

                FightTheFirstQuest(run, 2);
                PlayerState player = MatchRun.Player;
                // Level 1 of the red badge: 2% of the wrestler's PWR.
                Assert.Equal(player.Wrestler.PWR + player.Wrestler.PWR * 2 * 0.01f, player.GetStatForGemType(GemType.Red));
                Assert.Equal(player.Wrestler.AGI, (int)player.GetStatForGemType(GemType.Blue));
            }
        }
    }
}
