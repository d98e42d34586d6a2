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
    }
}
