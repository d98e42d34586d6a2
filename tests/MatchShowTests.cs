// The match's show (jobs BAT17, BAT18, DBG5): the wrestlers' entrance before a match, the fight
// animations' clip events during it, and a match the computer plays for both sides.
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MatchShowTests
    {
        static Animator EntranceModel(int unit)
        {
            GameObject intro = GameObject.Find("BattleWrestlerIntroLoader/WrestlerIntro(Clone)");
            GameObject model = intro == null ? null : intro.GetComponent<WrestlerIntroController>().IntroWrestlerUnits[unit].WrestlerObj;
            return model == null ? null : model.GetComponent<Animator>();
        }

        static bool PlaysIntro(int unit)
        {
            Animator model = EntranceModel(unit);
            return model != null && model.GetCurrentAnimatorStateInfo(0).IsName("IntroP1");
        }

        // BAT17: the entrance names both wrestlers on the versus panel and plays the user's intro,
        // then (once its state has ended) the opponent's; the panel then goes and the match starts.
        [Fact]
        public void TheEntrancePlaysEachWrestlersIntroInTurnThenTheMatchStarts()
        {
            using (var run = new GameRun())
            {
                run.RunUntil(() => GameRun.Scene == "Battle", 3000);
                run.RunUntil(() => PlaysIntro(0));
                string panel = run.Do("show IntroPanelLoader");
                Assert.Contains("\"" + MatchRun.Player.Wrestler.Form.Name + "\"", panel);
                Assert.Contains("\"" + MatchRun.Opponent.Wrestler.Form.Name + "\"", panel);
                Assert.False(PlaysIntro(1));
                Assert.Equal(GameState.WrestlerEntranceWaiting, MatchRun.State);

                run.RunUntil(() => PlaysIntro(1));
                Assert.True(EntranceModel(0).GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.99f);

                new MatchRun(run).WaitForTurn();
                Assert.Equal(GameState.P1Turn, MatchRun.State);
                Assert.False(Singleton<IntroPanelLoader>.Instance.HasController());
                Assert.Null(GameObject.Find("BattleWrestlerIntroLoader/WrestlerIntro(Clone)"));
            }
        }

        // BAT18: a line's combo plays Attack on the player's wrestler and Hit on the opponent's; the
        // Hit clip's impact event reaches the model's clip event receiver, which deals its share of
        // the damage while the clip still plays; the sequence's end then hands the turn on.
        [Fact]
        public void ACombosImpactEventHurtsTheOpponentWhileItsHitPlays()
        {
            using (var run = new GameRun())
            {
                var match = new MatchRun(run).Start(4);
                Animator player = Singleton<WrestlerFightController>.Instance.Wrestlers[0].animator;
                Animator opponent = Singleton<WrestlerFightController>.Instance.Wrestlers[1].animator;
                int before = MatchRun.Opponent.HP;
                int[] swap = MatchRun.FindSwap(true);
                match.Drag(swap[0], swap[1], swap[2], swap[3]);

                run.RunUntil(() => opponent.GetCurrentAnimatorStateInfo(0).IsName("Hit"));
                Assert.True(player.GetCurrentAnimatorStateInfo(0).IsName("Attack"));
                Assert.Equal(before, MatchRun.Opponent.HP);
                run.RunUntil(() => MatchRun.Opponent.HP < before, 60);
                Assert.True(opponent.GetCurrentAnimatorStateInfo(0).IsName("Hit"));
                Assert.NotNull(opponent.GetComponent<WrestlerClipEventReceiver>());

                match.WaitForTurn();
                Assert.Equal(GameState.P1Turn, MatchRun.State);
                Assert.True(opponent.GetCurrentAnimatorStateInfo(0).IsName("Idle"));
            }
        }

        // DBG5: with the match's AI-vs-AI switches on (both sides the computer's, the settings asset
        // and the log used, as a developer sets them on the match), a match plays itself to its
        // result with no drag (no continue is offered to the computer), and its AI-vs-AI log takes
        // the settings' match ID and the end time.
        [Fact]
        public void AnAIvsAIMatchPlaysItselfToItsResult()
        {
            using (var run = new GameRun())
            {
                run.RunUntil(() => GameRun.Scene == "Battle", 3000);
                MatchRun.Game.SetAIvsAI(true);
                MatchRun.Game.useAIvsAISettings = true;
                MatchRun.Game.enableAIvsAILogging = true;
                var match = new MatchRun(run);

                run.RunUntil(() =>
                {
                    match.PassGuide();
                    return MatchRun.State == GameState.P1Victory || MatchRun.State == GameState.P2Victory;
                }, 30000);

                Assert.False(MatchRun.Game.IsHuman(0));
                Assert.True(MatchRun.Player.HP == 0 || MatchRun.Opponent.HP == 0);
                Assert.Equal("single_1", MatchRun.Game.aivsaiLogInfo.matchId);
                Assert.True(MatchRun.Game.aivsaiLogInfo.gameEndTime_gametime > 0f);
            }
        }
    }
}
