// The moves in a match (BAT10): lines of a move's colour charge it; a charged move is opened from
// the player's tray and used from the moves popup, and its script acts on the match.
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MovesTests
    {
        internal const string Popup = "UIManager/m_ScreenRoot/battle_ability_popup/";

        /// <summary>Plays lines until the player's move in this slot is charged, the player's health kept up so the match lasts.</summary>
        internal static AbilityState ChargeMove(MatchRun match, int slot = 0)
        {
            AbilityState move = MatchRun.Player.AbilitySet[slot];
            for (int i = 0; i < 20 && !move.CanBeUsed(); i++)
            {
                MatchRun.Player.HP = MatchRun.Player.MaxHP;
                int[] swap = MatchRun.FindSwap(true);
                match.Drag(swap[0], swap[1], swap[2], swap[3]);
                match.WaitForTurn();
            }
            Assert.True(move.CanBeUsed());
            return move;
        }

        // BAT10: the charged move opens in the moves popup from the tray, and its use runs its
        // script (Clothesline's DealDamage: its value at the move's level, here the lower bound)
        // against the opponent; the charge is spent and the turn goes on.
        [Fact]
        public void AChargedMoveIsUsedFromThePopupAndItsScriptHitsTheOpponent()
        {
            using (var run = new GameRun())
            {
                var match = new MatchRun(run).Start(3);
                AbilityState move = ChargeMove(match);
                Assert.Equal("DealDamage", move.Item.Form.TriggerScript);
                int damage = (int)move.ScriptValues(ScriptTriggerType.Ability)["val1"];
                Assert.Equal(move.Item.Form.TriggerMinVals[0], damage);
                int before = MatchRun.Opponent.HP;

                run.Do("click UI_Battle_HUD/PlayerAbilityTray");
                run.RunUntil(() => GameRun.TopScreen == AbilityPopupController.prefabName);
                run.Do("click " + Popup + "UseButton");
                run.RunUntil(() => MatchRun.State == GameState.P1Ability);
                match.WaitForTurn();

                Assert.Equal(System.Math.Max(0, before - damage), MatchRun.Opponent.HP);
                Assert.Equal(0f, move.CostFilled);
                Assert.Equal(GameState.P1Turn, MatchRun.State);
            }
        }

        // BAT10: a move that is not charged shows as not ready in the popup, with no use button.
        [Fact]
        public void AMoveNotChargedIsNotOfferedForUse()
        {
            using (var run = new GameRun())
            {
                new MatchRun(run).Start(3);
                Assert.False(MatchRun.Player.AbilitySet[0].CanBeUsed());

                run.Do("click UI_Battle_HUD/PlayerAbilityTray");
                run.RunUntil(() => GameRun.TopScreen == AbilityPopupController.prefabName);

                Assert.NotNull(GameObject.Find(Popup + "NotReadyGroup"));
                Assert.Null(GameObject.Find(Popup + "UseButton"));
                Assert.Equal(GameState.P1Turn, MatchRun.State);
            }
        }
    }
}
