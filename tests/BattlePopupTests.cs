// The battle's popups (jobs BAT14, BAT16): the pause menu (resume, quit) and a wrestler's info
// popup from the HUD's portraits and the prep screen's slots, in the story's first quest.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    using static GameRun;

    public class BattlePopupTests
    {
        const string Pause = "UI_Battle_HUD/BattlePause/PauseMenu";
        const string Prep = "UIManager/m_ScreenRoot/frontEnd_event/";
        const string Popup = "battle_superstar_info_popup(Clone)/";

        /// <summary>
        /// A returning player past the first-time tutorial (its blocks done, the last by the start)
        /// with the story's first league open and these boosts held for an hour, from the home
        /// screen to the story's first quest's prep screen.
        /// </summary>
        static GameRun StartAtTheFirstQuestsPrep(params string[] boosts)
        {
            return StartAtPrep("Q1", boosts);
        }

        static GameRun StartAtPrep(string node, params string[] boosts)
        {
            string[] tutorial = { "Fight1", "Backstage1", "Backstage1_2", "Fight2", "Backstage2", "Fight3", "Fight4", "Backstage3", "Backstage3_r6" };
            GameRun run = InventoryTests.StartInFrontEnd(new Dictionary<string, int> { { "SoftCurrency", 500 } }, tutorial);
            Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.AddUnlockedLeague(0, "League_NXT");
            // The second quest is open too, as a win on the first leaves it.
            Singleton<PlayerInfoScript>.Instance.SaveData.PVEProgressionData.AddQuestToCompList(0, "Q_NXT_003");
            foreach (string id in boosts)
            {
                BoostItem boost = new BoostItem(BoostDataManager.Instance.GetData(id));
                boost.start = TFUtils.ServerTimeUtc.AddHours(-1);
                boost.end = TFUtils.ServerTimeUtc.AddHours(1);
                Singleton<PlayerInfoScript>.Instance.SaveData.PlayerData.ActiveBoosts.Add(boost);
            }
            Singleton<PlayerInfoScript>.Instance.SaveWP();
            run.RunUntil(() => GameRun.SavedOnServer("\"League_FTUE\",\"League_NXT\""));
            if (boosts.Length > 0)
            {
                run.Restart();
                run.WaitForHome();
            }
            PveTests.OpenMap(run);
            PveTests.PickQuest(run, node);
            return run;
        }

        // BAT14: the HUD's pause button opens the pause menu; resume closes it and the match goes
        // on; quit asks first, then gives the match up (the player defeated by a quit), and the
        // post-match leads back to the front end.
        [Fact]
        public void PauseResumesOrQuitsTheMatchBackToTheFrontEnd()
        {
            using (var run = StartAtTheFirstQuestsPrep())
            {
                PveTests.WaitFor(run, "frontEnd_event");
                run.Do("click " + Prep + "Fight");
                var match = new MatchRun(run).Start(3);
                run.Do("click UI_Battle_HUD/Pause");
                run.RunUntil(() => Shown(Pause + "/Resume"));
                run.Do("click " + Pause + "/Resume");
                run.RunUntil(() => !Shown(Pause));
                // A device with no volumes saved keeps the music at full, as the pause menu shows it.
                Assert.Equal(1f, PlayerPrefs.GetFloat("Music_Volume", -1f));
                int hp = MatchRun.Opponent.HP;
                int[] swap = MatchRun.FindSwap(true);
                match.Drag(swap[0], swap[1], swap[2], swap[3]);
                match.WaitForTurn();
                Assert.True(MatchRun.Opponent.HP < hp);

                run.Do("click UI_Battle_HUD/Pause");
                run.RunUntil(() => Shown(Pause + "/Quit"));
                run.Do("click " + Pause + "/Quit");
                run.RunUntil(() => Shown("SimplePopupController/Button2"));
                Assert.Equal("!!GIVE_UP_TITLE", Text("SimplePopupController/Title"));
                run.Do("click SimplePopupController/Button2");
                run.RunUntil(() => MatchRun.State == GameState.P2Victory, 1200);
                Assert.Equal(WPGame.OutcomeTrigger.quit, MatchRun.Game.outcomeTrigger);
                Assert.Equal(0, MatchRun.Player.HP);

                const string Advance = "PostMatchPanelLoader/UI_Battle_PostMatch(Clone)/Advance";
                run.RunUntil(() => Shown(Advance), 1200);
                run.Do("click " + Advance);
                run.RunUntil(() => GameRun.Scene == "FrontEnd", 1200);
            }
        }

        // BAT16: the prep screen's slot and a portrait's tap in the battle open the wrestler's info:
        // name, title, health and a tile for each boost it has (the save's damage boost for the
        // player's wrestler's group; none for the opponent).
        [Fact]
        public void ThePrepSlotAndThePortraitShowTheWrestlersInfo()
        {
            using (var run = StartAtTheFirstQuestsPrep("boost_damage_10"))
            {
                PveTests.WaitFor(run, "frontEnd_event");
                WrestlerItem wrestler = GameObject.Find(Prep + "Player/Slot1").GetComponent<PVEPrepScreenWrestlerSlot>().Wrestler;
                run.Do("click " + Prep + "Player/Slot1/Info");
                string info = Prep + "Player/Slot1/Info/Popup/" + Popup;
                Assert.Equal(wrestler.Form.Name, Text(info + "SuperstarNameLabel"));
                Assert.Equal("+10% damage", Text(info + "Boosts/BoostTile(Clone)/BoostText"));
                run.Do("click " + info + "Close");
                run.RunUntil(() => !Shown(info));

                run.Do("click " + Prep + "Fight");
                new MatchRun(run).Start(3);
                run.Do("click UI_Battle_HUD/HeroPortraits0");
                info = "UI_Battle_HUD/HeroPortraits0/PopupParent/" + Popup;
                Assert.Equal(MatchRun.Player.Wrestler.Form.Name, Text(info + "SuperstarNameLabel"));
                Assert.Equal(MatchRun.Player.Wrestler.Form.Title, Text(info + "SuperstarNicknameLabel"));
                Assert.Equal(MatchRun.Player.HP + " / " + MatchRun.Player.MaxHP, Text(info + "HealthValue"));
                Assert.Equal("+10% damage", Text(info + "Boosts/BoostTile(Clone)/BoostText"));

                run.Do("click UI_Battle_HUD/HeroPortraits1");
                info = "UI_Battle_HUD/HeroPortraits1/PopupParent/" + Popup;
                Assert.Equal(MatchRun.Opponent.Wrestler.Form.Name, Text(info + "SuperstarNameLabel"));
                Assert.True(Shown(info + "NoBoosts"));
            }
        }

        // BAT14: in a quest with a special gem rule the pause button shows the rules icon and the
        // pause menu shows the quest's rules under their divider.
        [Fact]
        public void ThePauseMenuShowsASpecialRulesQuestsRules()
        {
            using (var run = StartAtPrep("Q2"))
            {
                PveTests.WaitFor(run, "frontEnd_popup_stipulation_rules");
                run.Do("click UIManager/m_ScreenRoot/frontEnd_popup_stipulation_rules/Close");
                PveTests.WaitFor(run, "frontEnd_event");
                run.Do("click " + Prep + "Fight");
                new MatchRun(run).Start(3);
                Assert.True(Shown("UI_Battle_HUD/iconInfoImage"));
                Assert.False(Shown("UI_Battle_HUD/iconPauseImage"));

                run.Do("click UI_Battle_HUD/Pause");
                run.RunUntil(() => Shown(Pause + "/Resume"));
                Assert.True(Shown(Pause + "/RulesDivider"));
                Assert.Equal("!!STIP_RULE_POPUP_TITLE_SUB_MATCHTYPE", Text(Pause + "/Rules/TextTitle"));
                Assert.Contains("!!STIP_RULE_POPUP_INFO_GEM_MOD_MULTIPLIER", Text(Pause + "/Rules/GemModSpawnInfo"));
            }
        }
    }
}
