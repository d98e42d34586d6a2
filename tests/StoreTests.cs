// The store (STO1-STO7) and ads (SVC4): the store screen and its tabs, exchanges paid in the game's
// currency, real-money purchases through the billing stand-in (unpaid unless a test approves),
// offers, currencies and their regeneration, and the rewarded video's grant.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    using static GameRun;

    public class StoreTests
    {
        const string Store = "UIManager/m_ScreenRoot/frontEnd_store";
        const string Home = "UIManager/m_ScreenRoot/frontEnd_main_menu_root";

        /// <summary>A returning player on the home screen, holding these currencies at the server.</summary>
        static GameRun StartInFrontEnd(int hardCurrency = 0)
        {
            var run = new GameRun();
            run.StartAsReturningPlayer();
            run.WaitForHome();
            Player.Currencies["HardCurrency"] = hardCurrency;
            Player.Currencies["SoftCurrency"] = 0;
            Singleton<CurrencyManager>.Instance.RefreshCurrency();
            run.RunUntil(() => Resources.HardCurrency == hardCurrency && Resources.SoftCurrency == 0 && !Singleton<ICMultiplayer>.Instance.IsBlocked());
            return run;
        }

        static GameServer.PlayerRecord Player { get { return GameHost.Host.Server.Players.Single(); } }

        static WPResourceData Resources { get { return Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData; } }

        static SimplePopupController Popup { get { return Singleton<SimplePopupController>.Instance; } }

        static void OpenStoreTab(GameRun run, string tab)
        {
            run.Do("click BottomMenu/Store");
            run.RunUntil(() => GameRun.TopScreen == "frontEnd_store" && !Singleton<UIManager>.Instance.isScreenBusy);
            run.Do("click " + Store + "/Tabs/" + tab);
            Engine.RunFrames(2);
        }

        // STO1: the bottom menu's Store button opens the store on its offers; the top bar opens it
        // on the tab asked for, and while it is open only changes the tab. The cash tab lists the
        // real-money packs that no offer sells, the gold tab the exchanges.
        [Fact]
        public void TheStoreOpensFromTheBottomMenuAndTheTopBarOnItsTabs()
        {
            using (var run = StartInFrontEnd())
            {
                run.Do("click BottomMenu/Store");
                run.RunUntil(() => GameRun.TopScreen == "frontEnd_store" && !Singleton<UIManager>.Instance.isScreenBusy);
                Assert.Equal("Starter Pack", Text(Store + "/Tiles/offer_starter_pack/Title"));
                Assert.True(Shown(Store + "/Tiles/CompleteOfferTile"));
                Assert.False(GameObject.Find(Store + "/Tiles/CompleteOfferTile").GetComponent<Button>().interactable);

                run.Do("click TopMenu/BuyCash");
                Engine.RunFrames(2);
                Assert.NotNull(Singleton<UIManager>.Instance.TryGetScreen<StoreMain>());
                Assert.True(Shown(Store + "/Tiles/HC_Pack_1") && Shown(Store + "/Tiles/HC_Pack_3"));
                Assert.False(Shown(Store + "/Tiles/Offer_StarterPack") || Shown(Store + "/Tiles/offer_starter_pack"));
                Assert.Equal("$0.99", Text(Store + "/Tiles/HC_Pack_1/Cost"));

                Singleton<TopMenuController>.Instance.OnClickHome();
                run.RunUntil(() => GameRun.TopScreen == BottomMenuController.HomeScreenName && !Singleton<UIManager>.Instance.isScreenBusy);
                run.Do("click TopMenu/BuyCoins");
                run.RunUntil(() => GameRun.TopScreen == "frontEnd_store" && !Singleton<UIManager>.Instance.isScreenBusy);
                Assert.Equal("50", Text(Store + "/Tiles/Conversion_HC_to_SC_1/Cost"));
                Assert.Equal("5,000", Text(Store + "/Tiles/Conversion_HC_to_SC_1/Reward"));
                Assert.True(Shown(Store + "/Tabs/Gold/Selected") && !Shown(Store + "/Tabs/Offers/Selected"));
            }
        }

        // STO2, STO5, STO7: an exchange the player can pay asks through the confirmation modal, and
        // the server takes its cost and gives what it converts to; one the player cannot pay
        // offers the cash pack that covers the shortfall, whose unpaid purchase changes nothing.
        [Fact]
        public void AnExchangeThePlayerCanPayIsMadeAndOneItCannotOffersCash()
        {
            using (var run = StartInFrontEnd(60))
            {
                OpenStoreTab(run, "Gold");
                run.Do("click " + Store + "/Tiles/Conversion_HC_to_SC_1/Buy");
                Assert.Equal("5,000", Text("StoreConfirmModals/Panel/Gold/Reward"));
                run.Do("click StoreConfirmModals/Panel/Gold/Buy");
                run.RunUntil(() => Resources.SoftCurrency == 5000);
                Assert.Equal(10, Resources.HardCurrency);
                Assert.Equal(10, Player.Currencies["HardCurrency"]);
                Assert.Equal(5000, Player.Currencies["SoftCurrency"]);
                run.RunUntil(() => Text("TopMenu/HardCurrency") == "10");

                run.Do("click " + Store + "/Tiles/Conversion_HC_to_SC_1/Buy");
                Engine.RunFrames(5);
                Assert.Equal(LORNETIALocalization.Get("!!CURRENCY_CASH_ACCESS_STORE"), Popup.Title.text);
                Assert.Contains("Handful of Cash", Popup.Body.text);
                Assert.False(Shown("StoreConfirmModals/Panel/Gold"));

                run.Do("click SimplePopupController/Button1");
                run.RunUntil(() => Popup.Title.text == "Purchase Failed");
                Assert.Equal(10, Player.Currencies["HardCurrency"]);
                Assert.Equal(5000, Player.Currencies["SoftCurrency"]);
            }
        }

        // STO7: the server refuses an exchange it does not sell and one the player cannot pay, with
        // the client's error codes; a refusal changes nothing on either side.
        [Fact]
        public void TheServerRefusesAnUnknownOrUnpaidExchangeAndChangesNothing()
        {
            using (var run = StartInFrontEnd(10))
            {
                foreach (var attempt in new[] { Tuple.Create("HC_Pack_1", -2100), Tuple.Create("Conversion_HC_to_SC_1", -2090) })
                {
                    bool? success = null;
                    Singleton<CurrencyManager>.Instance.ConvertCurrency(attempt.Item1, (ok, dict) => success = ok);
                    run.RunUntil(() => success.HasValue);
                    Assert.False(success.Value);
                    Assert.Equal(attempt.Item2, Singleton<ICMultiplayer>.Instance.GetMessageResponse(ICMPMessageType.CONVERT_CURRENCY).errorCode);
                }
                Assert.Equal(10, Player.Currencies["HardCurrency"]);
                Assert.Equal(0, Player.Currencies["SoftCurrency"]);
                Assert.Equal(10, Resources.HardCurrency);
            }
        }

        // STO5: a regenerating currency gains one a period below its maximum, up to it, and the
        // client takes the server's amounts and timers.
        [Fact]
        public void ARegeneratingCurrencyGainsOneAPeriodUpToItsMaximum()
        {
            using (var run = StartInFrontEnd())
            {
                long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                Player.Currencies["FactionToken"] = 2;
                Player.RegenStarted["FactionToken"] = (int)(now - 150 * 60);
                Singleton<CurrencyManager>.Instance.RefreshAllCurrencyRegenerationTimer();
                run.RunUntil(() => Resources.RegenerationCurrencyTimers.ContainsKey("FactionToken"));
                Assert.Equal((uint)(now - 30 * 60), Resources.RegenerationCurrencyTimers["FactionToken"]);
                Singleton<CurrencyManager>.Instance.RefreshCurrencyRegenerationTimer(new System.Collections.Generic.List<string> { "FactionToken" });
                run.RunUntil(() => Resources.GetCurrencyAmount("FactionToken") == 4);

                Player.RegenStarted["FactionToken"] = (int)(now - 10 * 3600);
                Singleton<CurrencyManager>.Instance.RefreshCurrency();
                run.RunUntil(() => Resources.GetCurrencyAmount("FactionToken") == 5);
                Assert.Equal(0, Player.RegenStarted["FactionToken"]);
            }
        }

        // STO4: the billing stand-in declines a cash pack: the player is told and nothing is
        // granted or asked of the server. A purchase a test approves is verified by the server,
        // which grants the pack's cash once.
        [Fact]
        public void ADeclinedCashPurchaseGrantsNothingAndAnApprovedOneIsAwardedOnce()
        {
            using (var run = StartInFrontEnd())
            {
                OpenStoreTab(run, "Cash");
                run.Do("click " + Store + "/Tiles/HC_Pack_2/Buy");
                Assert.Equal("$4.99", Text("StoreConfirmModals/Panel/Cash/Buy/Label"));
                run.Do("click StoreConfirmModals/Panel/Cash/Buy");
                run.RunUntil(() => Popup.Title.text == "Purchase Failed");
                Engine.RunFrames(30);
                Assert.Equal(0, Resources.HardCurrency);
                Assert.DoesNotContain(GameHost.Host.Server.Requests, r => r.Contains("verify_and_award_purchase"));
                run.Do("click SimplePopupController/Button1");

                try
                {
                    UnityPurchasingTestHook.ApprovePurchases = true;
                    run.Do("click " + Store + "/Tiles/HC_Pack_2/Buy");
                    run.Do("click StoreConfirmModals/Panel/Cash/Buy");
                    run.RunUntil(() => Resources.HardCurrency == 550);
                    Engine.RunFrames(60);
                }
                finally
                {
                    UnityPurchasingTestHook.ApprovePurchases = false;
                }
                Assert.Equal(550, Resources.HardCurrency);
                Assert.Equal(550, Player.Currencies["HardCurrency"]);
                Assert.Single(Player.Transactions);
                Assert.Equal(1, GameHost.Host.Server.Requests.Count(r => r.Contains("verify_and_award_purchase")));
                Assert.Equal(0, WPIAPManager.Instance.IncompletePurchaseCount);
                Assert.False(WPIAPManager.Instance.PurchaseInProgress);
            }
        }

        // STO3: the home screen's offer link shows the offer in its purchase modal; bought (as a
        // test approves), the offer gives its pack and bonuses, and sold out it leaves the store.
        [Fact]
        public void TheHomeOfferLinkShowsItsOfferAndABoughtOfferIsSoldOut()
        {
            using (var run = StartInFrontEnd())
            {
                run.RunUntil(() => Singleton<UIManager>.Instance.TryGetScreen<MainMenuController>().isPopulated);
                Engine.RunFrames(2);
                run.Do("click " + Home + "/button");
                run.RunUntil(() => Shown("StoreConfirmModals/Panel/Offers"));
                Assert.Equal("Starter Pack", Text("StoreConfirmModals/Panel/Offers/Title"));
                Assert.Equal("300", Text("StoreConfirmModals/Panel/Offers/Item1Count"));
                Assert.Equal("5,000", Text("StoreConfirmModals/Panel/Offers/Item2Count"));
                run.RunUntil(() => Text("StoreConfirmModals/Panel/Offers/Buy/Label") == "$2.99");

                try
                {
                    UnityPurchasingTestHook.ApprovePurchases = true;
                    run.Do("click StoreConfirmModals/Panel/Offers/Buy");
                    run.RunUntil(() => Resources.HardCurrency == 300);
                }
                finally
                {
                    UnityPurchasingTestHook.ApprovePurchases = false;
                }
                run.RunUntil(() => Resources.SoftCurrency == 5000 && Resources.HealthPack == 3);
                Assert.Equal(1, Player.OffersBought["offer_starter_pack"]);
                Assert.False(OffersDataManager.Instance.GetData("offer_starter_pack", true).IsFullyActive());

                OpenStoreTab(run, "Offers");
                Assert.False(Shown(Store + "/Tiles/offer_starter_pack"));
                Singleton<StoreMain>.Instance.OpenOfferModal("offer_starter_pack");
                Assert.Equal("Store Unavailable", Popup.Title.text);
            }
        }

        // SVC4: with no ad network here the home's free video link stays disabled, and asking for a
        // video ends in the no-video message with nothing granted; a video the ad network reports
        // watched (a test's call) grants its reward on the player's channel.
        [Fact]
        public void NoAdIsAvailableAndOnlyAReportedVideoGrantsItsReward()
        {
            using (var run = StartInFrontEnd())
            {
                run.RunUntil(() => Singleton<UIManager>.Instance.TryGetScreen<MainMenuController>().isPopulated);
                Engine.RunFrames(2);
                Button video = GameObject.Find(Home).GetComponent<MainMenuController>().HomeLinkButton2.button;
                Assert.False(video.interactable);

                bool earned = false;
                WPAdsManager ads = LORNETIASingleton<WPAdsManager>.Instance;
                ads.OnRewardsEarned += () => earned = true;
                ads.ShowIncentivizedVideo(WPAdsPlacementType.Home);
                run.RunUntil(() => Popup.Title.text == LORNETIALocalization.Get("!!STORE_ADS_VIDEO_ERROR_TITLE"), 600);
                Assert.False(earned);
                Assert.Equal(0, Resources.HardCurrency);
                run.Do("click SimplePopupController/Button1");

                run.RunUntil(() => Singleton<ICMultiplayer>.Instance.subscribedPlayerChannel);
                GameHost.Host.Server.GrantVideoReward(Player.PlayerId, "HardCurrency", 5);
                run.RunUntil(() => earned && Resources.HardCurrency == 5, 600);
                Assert.Equal(LORNETIALocalization.Get("!!STORE_ADS_VIDEO_VIEW_TITLE"), Popup.Title.text);
                // Its popup closed, the reward flies to the Mailbox button and goes.
                run.Do("click SimplePopupController/Button1");
                run.RunUntil(() => GameObject.Find("BottomMenu/MapExperienceRoot/MapExperience(Clone)") != null, 600);
                run.RunUntil(() => GameObject.Find("BottomMenu/MapExperienceRoot/MapExperience(Clone)") == null, 600);
            }
        }
    }
}
