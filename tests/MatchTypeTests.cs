// Match types (jobs BAT5, BAT7): the tag team match's tag button, forced tags and the partner's save;
// the special matches (submission, ladder, cage, hardcore, gauntlet) their quests start.
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MatchTypeTests
    {
        const string Hud = "UI_Battle_HUD/";

        /// <summary>From the PVP hub to a match against the house's tag team (the tournament quest's).</summary>
        static MatchRun StartTagMatch(GameRun run)
        {
            run.Do("click UIManager/m_ScreenRoot/frontEnd_pvp_hub/Attack");
            run.RunUntil(PvpTests.CanFight, 1200);
            run.Do("click UIManager/m_ScreenRoot/frontEnd_pvp_offensive/Fight");
            return new MatchRun(run).Start(1);
        }

        // BAT5: in a tag match the tag button does nothing while the switch counts down; once it
        // is down, the partner tags in and is the active wrestler, and the count starts again.
        [Fact]
        public void TheTagButtonSwitchesTheActiveWrestler()
        {
            using (var run = PvpTests.StartInHub())
            {
                MatchRun match = StartTagMatch(run);
                WPGame game = MatchRun.Game;
                Assert.Equal(SpecialMatchType.TagTeam, Singleton<PlayerInfoScript>.Instance.StateData.CurrentActiveQuest.MatchType);
                PlayerState first = game.UserPlayers[0], partner = game.UserPlayers[1];
                Assert.Same(first, MatchRun.Player);
                run.Do("click " + Hud + "PlayerTag");
                Engine.RunFrames(30);
                Assert.Same(first, MatchRun.Player);

                // The count goes down a turn; the player's health is kept up so the match lasts.
                for (int i = 0; i < 10 && game.playerSwitchCounter > 0; i++)
                {
                    MatchRun.Player.HP = MatchRun.Player.MaxHP;
                    int[] swap = MatchRun.FindSwap(true);
                    match.Drag(swap[0], swap[1], swap[2], swap[3]);
                    match.WaitForTurn();
                }
                Assert.Equal(0, game.playerSwitchCounter);
                run.Do("click " + Hud + "PlayerTag");
                match.WaitForTurn();
                Assert.Same(partner, MatchRun.Player);
                Assert.Equal(1, game.currentPlayerIndex);
                Assert.True(game.playerSwitchCounter > 0);
            }
        }
    }
}
