// The front end's UI frame (jobs FE2, FE3, FE4, FE7, FE8, FE9) and the screen stack's rules,
// through the front-end scene a returning player reaches.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    using static GameRun;

    public class FrontEndTests
    {
        internal static GameRun StartInFrontEnd()
        {
            var run = new GameRun();
            run.StartAsReturningPlayer();
            run.WaitForHome();
            return run;
        }

        // FE2, FE3, FE4: the top bar shows the player's currencies; a bottom-menu button pushes its
        // menu's screen and the title bar shows its title; its back button goes home again.
        [Fact]
        public void AMenuButtonOpensItsScreenWithItsTitleAndBackReturnsHome()
        {
            using (var run = StartInFrontEnd())
            {
                WPResourceData resources = Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData;
                Assert.Equal(UnityUtils.FormatTruncateLargeNum(resources.SoftCurrency), Text("TopMenu/SoftCurrency"));

                run.Do("click BottomMenu/Gacha");
                run.RunUntil(() => GameRun.TopScreen == "frontEnd_gacha_main" && !Singleton<UIManager>.Instance.isScreenBusy);
                Assert.Equal("LOOT", Text("TitleBar/TitleBar"));

                run.Do("click TitleBar/BackButton");
                run.RunUntil(() => GameRun.TopScreen == BottomMenuController.HomeScreenName && !Singleton<UIManager>.Instance.isScreenBusy);
                Assert.Null(Singleton<UIManager>.Instance.TryGetScreen<BaseUIScreen>());
            }
        }

        // FE2: the top bar's settings button opens the settings menu.
        [Fact]
        public void TheSettingsButtonOpensTheSettingsMenu()
        {
            using (var run = StartInFrontEnd())
            {
                Singleton<TopMenuController>.Instance.OnClickSettings();
                run.RunUntil(() => GameRun.TopScreen == "frontEnd_more_menu");
            }
        }

        // FE2, FE7: the top bar shows the gold in short form; tapping it shows the exact total in a
        // tooltip.
        [Fact]
        public void TheTopBarShowsTheGoldShortAndItsTooltipTheExactTotal()
        {
            using (var run = StartInFrontEnd())
            {
                Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.SetCurrencyToInventoryLocal("SoftCurrency", 1234567, WPAnalyticsTransaction.IGNORE);
                run.RunUntil(() => Text("TopMenu/SoftCurrency") == UnityUtils.FormatTruncateLargeNum(1234567));
                Assert.NotEqual("1,234,567", Text("TopMenu/SoftCurrency"));

                run.Do("click TopMenu/TotalSCTipTarget");
                Assert.Equal(LORNETIALocalization.Get("!!TOTAL_SC") + " 1,234,567", Text("UIToolTipController/body/text"));
            }
        }

        // FE8: a canvas fader fades its group out over the time given and back to where it was.
        [Fact]
        public void ACanvasFaderFadesOutAndBackIn()
        {
            using (var run = StartInFrontEnd())
            {
                CanvasFader fader = GameObject.Find("TopMenu").AddComponent<CanvasFader>();
                fader.FadeStart(0.5f);
                Engine.Frame();
                Assert.InRange(fader.TargetCanvasGroup.alpha, 0.01f, 0.99f);
                run.RunUntil(() => fader.TargetCanvasGroup.alpha == 0f, 60);
                fader.FadeBackIn(0.5f);
                run.RunUntil(() => fader.TargetCanvasGroup.alpha == 1f, 60);
            }
        }

        // FE9: the shared sprites map each era to its colour class's logo and each gem to its slot.
        [Fact]
        public void TheSharedSpritesMapErasAndGemsToTheirSlots()
        {
            using (var run = StartInFrontEnd())
            {
                SharedSpritesHolder sprites = Singleton<SharedSpritesHolder>.Instance;
                Assert.Equal(EraAndStableDataManager.Instance.GetData("Color_Red").LogoTexture, sprites.GetClassIconNameFromEra(1));
                Assert.Equal(string.Empty, sprites.GetClassIconNameFromEra(6));
                Assert.Equal(1, sprites.GetGemTypeIndex(GemType.Red));
                Assert.Equal(7, sprites.GetGemTypeIndex(GemType.None));
            }
        }

        // The stack: a push asked for while another is running waits in the queue, pushes keep
        // their order, a covered screen that asks to be hidden loses focus and hides, and a pop
        // gives it the top and its focus back.
        [Fact]
        public void QueuedPushesWaitForTheBusyStackAndKeepTheirOrder()
        {
            using (var run = StartInFrontEnd())
            {
                UIManager ui = Singleton<UIManager>.Instance;
                ui.QueuePush("frontEnd_gacha_main");
                var settings = new UIScreen.ScreenInfo();
                settings.Add("MenuType", MenuType.More);
                ui.QueuePush("frontEnd_more_menu", settings);
                Engine.Frame();
                Assert.True(ui.isScreenBusy);
                Assert.Equal(1, ui.QueueCount);

                run.RunUntil(() => ui.QueueCount == 0 && !ui.isScreenBusy);
                Assert.Equal("frontEnd_more_menu", GameRun.TopScreen);
                UIScreen loot = ui.UnderTopScreen();
                Assert.Equal("frontEnd_gacha_main", loot.m_PrefabShortName);
                Assert.False(loot.hideFocusRoot.activeSelf);

                ui.QueuePop();
                run.RunUntil(() => GameRun.TopScreen == "frontEnd_gacha_main" && !ui.isScreenBusy);
                Assert.True(loot.hideFocusRoot.activeSelf);
            }
        }

        // Popups: a lower-priority popup does not replace a higher one, and a button runs its
        // callback and closes the popup.
        [Fact]
        public void APopupKeepsItsPlaceAgainstALowerOneAndItsButtonRunsItsCallback()
        {
            using (var run = StartInFrontEnd())
            {
                SimplePopupController popup = Singleton<SimplePopupController>.Instance;
                int clicks = 0;
                popup.ShowMessage("Server down", "Try later", () => clicks++, SimplePopupController.PopupPriority.ServerError);
                popup.ShowMessage("Hello", "A normal message");
                Engine.RunFrames(5);
                Assert.Equal("Server down", popup.Title.text);

                run.Do("click SimplePopupController/Button1");
                run.RunUntil(() => popup.GetPopupPriority() == SimplePopupController.PopupPriority.NONE || popup.Title.text == "Hello");
                Assert.Equal(1, clicks);
            }
        }

        // FE8: toasts show one at a time for their few seconds, in order; the wait indicator covers
        // the screen and holds input until it hides.
        [Fact]
        public void ToastsShowInTurnAndTheWaitIndicatorHoldsInputWhileShown()
        {
            using (var run = StartInFrontEnd())
            {
                ToastController.ShowSimpleText("First");
                ToastController.ShowSimpleText("Second");
                ToastController toasts = Singleton<ToastController>.Instance;
                run.RunUntil(() => toasts.ToastText.gameObject.activeInHierarchy);
                Assert.Equal("First", toasts.ToastText.text);
                run.RunUntil(() => toasts.ToastText.text == "Second", 300);
                run.RunUntil(() => !toasts.ToastText.gameObject.activeInHierarchy, 300);

                ICWaitIndicator wait = Singleton<ICWaitIndicator>.Instance;
                wait.Show();
                Assert.True(wait.Shown && InputLock.IsLocked(false));
                wait.Hide();
                Assert.False(wait.Shown || InputLock.IsLocked(false));
            }
        }
    }
}
