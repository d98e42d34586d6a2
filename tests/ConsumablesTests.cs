// Consumables (jobs INV5, BAT13): the consumables picked for a story match on its prep screen, and
// their use from the battle HUD, spent at the server's stand-in.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    using static GameRun;

    public class ConsumablesTests
    {
        const string Screens = "UIManager/m_ScreenRoot/";
        const string Prep = Screens + "frontEnd_event/";
        const string Picks = Screens + "frontEnd_consumables/";
        const string Use = Screens + "battle_consumable_use/";
        const string Heal = "Consumable_Heal";

        static List<string> Picked
        {
            get { return Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.SelectedConsumableIDs; }
        }

        static GameServer.PlayerRecord Server()
        {
            return GameHost.Host.Server.FindPlayerByDevice(SystemInfo.deviceUniqueIdentifier);
        }

        /// <summary>From the home screen to the story's first quest's prep screen, and its consumables.</summary>
        static void OpenPicks(GameRun run)
        {
            PveTests.OpenMap(run);
            PveTests.PickQuest(run, "Q1");
            PveTests.WaitFor(run, "frontEnd_event");
            run.Do("click " + Prep + "Consumables");
            PveTests.WaitFor(run, "frontEnd_consumables");
        }

        /// <summary>A returning player with the story's first league open, holding these ice packs.</summary>
        static GameRun StartHolding(int heals, int chairs = 0)
        {
            return PveTests.StartWithLeagueOpen(new Dictionary<string, int> { { "SoftCurrency", 500 }, { Heal, heals }, { "Consumable_Strike", chairs } });
        }

        /// <summary>
        /// Picks the ice packs held on the first quest's prep screen (the list's tile goes into the
        /// chosen slot, the first), fights the quest and takes 400 of the player's health by the
        /// match's damage rule; hp is the health left.
        /// </summary>
        static MatchRun FightHurt(GameRun run, out int hp)
        {
            OpenPicks(run);
            run.Do("click " + Picks + "List/Container/frontEnd_consumable_tile(Clone)");
            run.Do("click " + Picks + "Continue");
            PveTests.WaitFor(run, "frontEnd_event");
            run.Do("click " + Prep + "Fight");
            MatchRun match = new MatchRun(run).Start(3);
            MatchRun.Game.ApplyDamage(MatchRun.Player, 400);
            hp = MatchRun.Player.HP;
            return match;
        }

        /// <summary>The HUD's consumables: the use screen.</summary>
        static void OpenUse(GameRun run)
        {
            run.Do("click UI_Battle_HUD/Consumables");
            PveTests.WaitFor(run, ConsumablesUseController.prefabName);
        }

        // INV5: the prep screen's consumables list what the player holds; a tap puts it in the
        // chosen slot of the loadout, whose details show; back on the prep screen the match takes
        // the loadout: the HUD's slot holds it with the uses the player has.
        [Fact]
        public void AConsumablePickedOnThePrepScreenGoesIntoTheMatch()
        {
            using (var run = StartHolding(2))
            {
                OpenPicks(run);
                Assert.Equal("x2", Text(Picks + "List/Container/frontEnd_consumable_tile(Clone)/AmountText"));
                Assert.True(GameObject.Find(Picks + "Slot0/frontEnd_consumable_tile(Clone)/EmptyGroup").activeSelf);

                run.Do("click " + Picks + "List/Container/frontEnd_consumable_tile(Clone)");
                Assert.Equal(new[] { Heal, "", "" }, Picked);
                Assert.Equal(LORNETIALocalization.Get("!!CONSUMABLE_HEAL").ToUpper(), Text(Picks + "Name"));
                Assert.Equal(LORNETIALocalization.Get("!!CONSUMABLE_HEAL_DESC"), Text(Picks + "Description"));

                run.Do("click " + Picks + "Continue");
                PveTests.WaitFor(run, "frontEnd_event");
                run.Do("click " + Prep + "Fight");
                new MatchRun(run).Start(3);

                WPGame.TeamInfo.ConsumableInfo picked = MatchRun.Game.Teams[0].Consumables.Single();
                Assert.Equal(Heal, picked.consumableId);
                Assert.Equal(2, (int)picked.count);
                Assert.Equal("x2", Text("UI_Battle_HUD/Consumables/Slot0/ConsumableTile(Clone)/AmountText"));
                Assert.True(GameRun.SavedOnServer("\"SelectedConsumableIDs\":[\"" + Heal + "\""));
            }
        }

        // INV5: a consumable put in another slot of the loadout moves there, leaving its old slot
        // empty; a slot chosen holds what is put in it next.
        [Fact]
        public void APickPutInAnotherSlotMovesThere()
        {
            using (var run = StartHolding(1, 3))
            {
                OpenPicks(run);
                // The list is by count held: the chairs first.
                run.Do("click \"" + Picks + "List/Container/frontEnd_consumable_tile(Clone)#2\"");
                Assert.Equal(new[] { Heal, "", "" }, Picked);
                run.Do("click " + Picks + "Slot2/frontEnd_consumable_tile(Clone)");
                run.Do("click \"" + Picks + "List/Container/frontEnd_consumable_tile(Clone)#2\"");
                Assert.Equal(new[] { "", "", Heal }, Picked);
                run.Do("click " + Picks + "Slot0/frontEnd_consumable_tile(Clone)");
                run.Do("click " + Picks + "List/Container/frontEnd_consumable_tile(Clone)");
                Assert.Equal(new[] { "Consumable_Strike", "", Heal }, Picked);
            }
        }

        // BAT13: in the match, the HUD's consumables open the use screen on the picked ice pack;
        // its use spends one at the server and heals the player by the ice pack's move, and the
        // slot shows the use left.
        [Fact]
        public void AConsumableUsedInTheMatchIsSpentAndHeals()
        {
            using (var run = StartHolding(2))
            {
                int hp;
                var match = FightHurt(run, out hp);
                OpenUse(run);
                Assert.Equal(LORNETIALocalization.Get("!!CONSUMABLE_HEAL"), Text(Use + "Name"));
                run.Do("click " + Use + "UseButton");
                run.RunUntil(() => MatchRun.Player.HP == hp + 300, 1200);
                match.WaitForTurn();

                Assert.Equal(1, Server().Currencies[Heal]);
                Assert.Equal(1, Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount(Heal));
                Assert.Equal(1, (int)MatchRun.Game.Teams[0].Consumables[0].count);
                Assert.Equal("x1", Text("UI_Battle_HUD/Consumables/Slot0/ConsumableTile(Clone)/AmountText"));
                Assert.Equal(GameState.P1Turn, MatchRun.State);
            }
        }

        // BAT13: the steel chair's use deals its move's damage (Consumable_Strike's DealDamage) to
        // the opponent, once the use's animation has played.
        [Fact]
        public void ASteelChairUsedInTheMatchHurtsTheOpponent()
        {
            using (var run = StartHolding(0, 1))
            {
                int hp;
                FightHurt(run, out hp);
                int opponentHp = MatchRun.Opponent.HP;
                OpenUse(run);
                Assert.Equal(LORNETIALocalization.Get("!!CONSUMABLE_STRIKE"), Text(Use + "Name"));
                run.Do("click " + Use + "UseButton");
                run.RunUntil(() => MatchRun.Opponent.HP == opponentHp - 150, 1200);
                Assert.Equal(hp, MatchRun.Player.HP);
            }
        }

        // BAT13: a use the server refuses (the player holds none there) changes nothing; with no
        // use left, the can't-use button says so and asks the server nothing.
        [Fact]
        public void AUseTheServerRefusesOrWithNoneLeftChangesNothing()
        {
            using (var run = StartHolding(1))
            {
                int hp;
                var match = FightHurt(run, out hp);
                Server().Currencies[Heal] = 0;
                OpenUse(run);
                run.Do("click " + Use + "UseButton");
                run.RunUntil(() => GameHost.Host.Server.Requests.Any(r => r.Contains("use_consumable")) && !Singleton<ICMultiplayer>.Instance.IsBlocked());
                Engine.RunFrames(600);
                Assert.Equal(hp, MatchRun.Player.HP);
                Assert.Equal(1, (int)MatchRun.Game.Teams[0].Consumables[0].count);

                Assert.Equal(ConsumablesUseController.prefabName, GameRun.TopScreen);
                Server().Currencies[Heal] = 1;
                run.Do("click " + Use + "UseButton");
                run.RunUntil(() => MatchRun.Player.HP == hp + 300, 1200);
                match.WaitForTurn();

                int asked = GameHost.Host.Server.Requests.Count(r => r.Contains("use_consumable"));
                OpenUse(run);
                Assert.Null(GameObject.Find(Use + "UseButton"));
                run.Do("click " + Use + "CantUseButton");
                Engine.RunFrames(10);
                Assert.Equal(LORNETIALocalization.Get("!!CONSUMABLE_EXHAUSTED_TITLE").Replace("<item_name>", LORNETIALocalization.Get("!!CONSUMABLE_HEAL")), Singleton<SimplePopupController>.Instance.Title.text);
                Assert.Equal(asked, GameHost.Host.Server.Requests.Count(r => r.Contains("use_consumable")));
            }
        }
    }
}
