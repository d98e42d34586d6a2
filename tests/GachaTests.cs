// The gacha (jobs GAC1-GAC3, GAC5): the loot menu's gacha tiles, opening packs through the
// server, the card-pack sequence (taps, the packs' animations, the strip of possible rewards) and
// the result screen, and the server's rules for paying and drawing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class GachaTests
    {
        const string Tile = "UIManager/m_ScreenRoot/frontEnd_gacha_main/Scroll/TileGrid/GachaTile(Clone)";

        /// <summary>A returning player past the tutorial's gacha steps, on the loot menu.</summary>
        static GameRun StartOnTheLootMenu(int hardCurrency, int rumbleTokens)
        {
            GameRun run = InventoryTests.StartInFrontEnd(new Dictionary<string, int> { { "HardCurrency", hardCurrency }, { "RumbleGachaToken", rumbleTokens } },
                "Fire1", "Backstage3");
            run.Do("click BottomMenu/Gacha");
            run.RunUntil(() => GameRun.TopScreen == "frontEnd_gacha_main" && !Singleton<UIManager>.Instance.isScreenBusy);
            return run;
        }

        static GameServer.PlayerRecord Player
        {
            get { return GameHost.Host.Server.FindPlayerByDevice(SystemInfo.deviceUniqueIdentifier); }
        }

        /// <summary>A seed whose first draw from the rumble pool (weights 5, 45, 50) is its pool of badges.</summary>
        static int BadgeSeed()
        {
            return Enumerable.Range(0, 100).First(seed => new System.Random(seed).Next(100) >= 50);
        }

        // GAC1, GAC2, GAC3, GAC5: the loot menu lists the running gachas; a pack bought with the
        // alternate currency is paid on the server, plays its opening (box, pack, skip) and ends on
        // the result screen with what was drawn, which the player now holds.
        [Fact]
        public void APackBoughtWithCurrencyPlaysItsOpeningToTheResult()
        {
            using (var run = StartOnTheLootMenu(100, 0))
            {
                List<GachaTileScript> tiles = GameObject.Find("UIManager/m_ScreenRoot/frontEnd_gacha_main/Scroll/TileGrid").GetComponentsInChildren<GachaTileScript>().ToList();
                Assert.Equal(new[] { "EventGacha_Rumble", "DailyGacha" }, tiles.Select(t => t.GetGachaID()));

                GameHost.Host.Server.GachaRandom = new System.Random(BadgeSeed());
                run.Do("click " + Tile);
                Engine.RunFrames(30);
                Assert.Equal("60", GameObject.Find(Tile + "/Cost1").GetComponent<Text>().text);
                run.Do("click " + Tile + "/PullOption1");
                run.RunUntil(() => GameObject.Find("GachaSequence/OpenMultiple/ButtonSkip") != null);
                Assert.NotNull(GameObject.Find("GachaSequence/OpenMultiple/CardBoxSpawnPoint").GetComponentInChildren<CardBoxController>());
                Assert.NotNull(Singleton<OpenSingleGachaController>.Instance.CurrentCardPackageController);

                run.Do("click GachaSequence/OpenMultiple/ButtonSkip");
                run.RunUntil(() => GameRun.TopScreen == GachaSequenceController.ResultScreenName && !Singleton<UIManager>.Instance.isScreenBusy);
                string badge = Player.Items.Single(i => i.Value == 1).Key;
                Assert.StartsWith("badge_", badge);
                Assert.Equal(40, Player.Currencies["HardCurrency"]);
                Assert.Equal(40, Singleton<PlayerInfoScript>.Instance.SaveData.ResourcesData.GetCurrencyAmount("HardCurrency"));
                Assert.Equal("1/1", GameObject.Find("UIManager/m_ScreenRoot/frontEnd_gacha_result/GachaCount").GetComponent<Text>().text);

                run.Do("click UIManager/m_ScreenRoot/frontEnd_gacha_result/LootButton");
                run.RunUntil(() => GameRun.TopScreen == "frontEnd_gacha_main" && !Singleton<UIManager>.Instance.isScreenBusy);
            }
        }

        // GAC2: an opened pack idles until a tap on the tap area cracks it; its animation's events
        // reveal it (the strip of the gacha's possible rewards gives way to the rarity's message),
        // and the Next button leads to the result.
        [Fact]
        public void ATapCracksThePackAndItsRevealLeadsToTheResult()
        {
            using (var run = StartOnTheLootMenu(100, 0))
            {
                GameHost.Host.Server.GachaRandom = new System.Random(BadgeSeed());
                run.Do("click " + Tile);
                Engine.RunFrames(30);
                run.Do("click " + Tile + "/PullOption1");
                run.RunUntil(() => Pack != null && Pack.TotalStarAmount == 1 && TopScrollBarController.Instance.isLoadDone);
                GachaEventStatus rumble = Singleton<GachaSequenceController>.Instance.GetCurrentGachaEvent();
                Assert.Equal(rumble.Event.WeightTable.AllPossibleRewards.Count, TopScrollBarController.Instance.listCard.Count);
                CardPackController pack = Pack;
                Engine.RunFrames(60);
                Assert.False(pack.IsDoneRevealSuperStar);

                run.Do("click GachaSequence/ClickArea");
                run.RunUntil(() => pack.IsDoneRevealSuperStar, 40);
                Assert.Equal(1, pack.CurrentReavealStarAmount);
                run.RunUntil(() => GameObject.Find("GachaSequence/OpenMultiple/ButtonNext") != null, 300);
                Assert.Equal("!!GACHA_RESULT_DEFAULT", GameObject.Find("GachaSequence/TopScrollBar/AwesomeText/Message").GetComponent<Text>().text);
                run.Do("click GachaSequence/OpenMultiple/ButtonNext");
                run.RunUntil(() => GameRun.TopScreen == GachaSequenceController.ResultScreenName && !Singleton<UIManager>.Instance.isScreenBusy);
                // The badge drawn shows on the result screen in its tile.
                PosterTileScript tile = GameObject.Find("UIManager/m_ScreenRoot/frontEnd_gacha_result/TileGrid").GetComponentInChildren<PosterTileScript>();
                Assert.Equal(Player.Items.Single(i => i.Value == 1).Key, tile.mReward.ItemRewarded.GetItemID());
            }
        }

        // GAC2: five packs: those drawn as items come out of the box one after another, each
        // revealing itself when nobody taps it (two seconds after its strip is ready), the counter
        // going down; the currencies drawn wait for the result.
        [Fact]
        public void PacksNobodyTapsRevealThemselvesInTurn()
        {
            using (var run = StartOnTheLootMenu(300, 0))
            {
                GameHost.Host.Server.GachaRandom = new System.Random(3);
                run.Do("click " + Tile);
                Engine.RunFrames(30);
                run.Do("click " + Tile + "/PullOption2");
                run.RunUntil(() => Pack != null && Pack.TotalStarAmount == 1 && TopScrollBarController.Instance.isLoadDone);
                List<RewardEntry> drawn = Singleton<GachaManager>.Instance.RewardEntries;
                int packs = drawn.Count(e => e.ItemRewarded.ItemType != InventoryItemType.Currency);
                Assert.InRange(packs, 2, 4);
                Text remaining = GameObject.Find("GachaSequence/OpenMultiple/RemainingCardAmountLabel").GetComponent<Text>();
                Assert.Equal("x" + packs, remaining.text);

                var opened = new List<CardPackController>();
                for (int frame = 0; frame < 1800 && GameObject.Find("GachaSequence/OpenMultiple/ButtonNext") == null; frame++)
                {
                    if (Pack != null && !opened.Contains(Pack))
                        opened.Add(Pack);
                    if (opened.Count == 1)
                        Assert.True(frame >= 100 || !Pack.IsDoneRevealSuperStar);
                    Engine.Frame();
                }
                Assert.Equal(packs, opened.Count);
                Assert.Equal("x1", remaining.text);
                run.Do("click GachaSequence/OpenMultiple/ButtonNext");
                run.RunUntil(() => GameRun.TopScreen == GachaSequenceController.ResultScreenName && !Singleton<UIManager>.Instance.isScreenBusy);
                Assert.Equal("5/5", GameObject.Find("UIManager/m_ScreenRoot/frontEnd_gacha_result/GachaCount").GetComponent<Text>().text);
            }
        }

        // GAC3: a superstar drawn from the daily gacha (its token's pull) flies its rarity's stars
        // from the star box onto its card, where they sparkle once the card is shown.
        [Fact]
        public void ASuperstarsStarsLandOnItsCard()
        {
            using (var run = InventoryTests.StartInFrontEnd(new Dictionary<string, int> { { "DailyGachaToken", 1 } }, "Fire1", "Backstage3"))
            {
                run.Do("click BottomMenu/Gacha");
                run.RunUntil(() => GameRun.TopScreen == "frontEnd_gacha_main" && !Singleton<UIManager>.Instance.isScreenBusy);
                // A seed whose first draw from the daily pool (weights 70, 25, 5, 5) is its superstar.
                GameHost.Host.Server.GachaRandom = new System.Random(Enumerable.Range(0, 100).First(seed => new System.Random(seed).Next(105) >= 100));
                run.Do("click " + Tile + "#2");
                Engine.RunFrames(30);
                run.Do("click " + Tile + "#2/TokenButton");
                run.RunUntil(() => Pack != null && Pack.isRevealSuperStar && TopScrollBarController.Instance.isLoadDone, 600);
                CardPackController pack = Pack;
                run.Do("click GachaSequence/ClickArea");
                run.RunUntil(() => pack.GetComponentsInChildren<CardPackage_StarItem>().Any(star => star.StarRevealEffect != null && star.StarRevealEffect.activeSelf), 600);
                Assert.Single(pack.GetComponentsInChildren<CardPackage_StarItem>());
            }
        }

        static CardPackController Pack
        {
            get { return Singleton<OpenSingleGachaController>.Instance.CurrentCardPackageController; }
        }

        // GAC1: without enough currency the tile refuses the pack with the game's message, and
        // nothing is asked of the server.
        [Fact]
        public void APackThePlayerCantPayForIsRefused()
        {
            using (var run = StartOnTheLootMenu(59, 0))
            {
                run.Do("click " + Tile);
                Engine.RunFrames(30);
                int asked = GameHost.Host.Server.Requests.Count(r => r.EndsWith("open_gacha"));
                run.Do("click " + Tile + "/PullOption1");
                run.RunUntil(() => Singleton<SimplePopupController>.Instance.Title.text == "!!GACHA_NOT_ENOUGH_CURRENCY");
                Assert.Equal(asked, GameHost.Host.Server.Requests.Count(r => r.EndsWith("open_gacha")));
                Assert.Equal(59, Player.Currencies["HardCurrency"]);
            }
        }

        // GAC5: tokens pay Cost a pack; the draw comes from the gacha's own pool; a refused
        // opening (unknown gacha, a count no pull option sells, too little to pay) changes nothing.
        [Fact]
        public void TheServerChargesTheOpeningsPriceAndDrawsFromTheGachasPool()
        {
            using (var run = StartOnTheLootMenu(100, 3))
            {
                GachaManager gacha = Singleton<GachaManager>.Instance;
                GachaEventStatus rumble = GachaEventDataManager.Instance.GetCurrentEvents().Single(e => e.Event.ID == "EventGacha_Rumble");
                var replies = new List<bool>();
                GameHost.Host.Server.GachaRandom = new System.Random(BadgeSeed());
                gacha.OpenGacha(rumble, true, 1, 0, (ok, dict) => replies.Add(gacha.HasRewards()));
                run.RunUntil(() => replies.Count == 1);
                Assert.True(replies[0]);
                Assert.Equal(0, Player.Currencies["RumbleGachaToken"]);
                string[] pool = rumble.Event.WeightTable.AllPossibleRewards.Select(r => r.ItemRewarded.GetItemID()).ToArray();
                Assert.Contains(gacha.RewardEntries.Single().ItemRewarded.GetItemID(), pool);

                GachaEventStatus premium = new GachaEventStatus { Event = GachaEventDataManager.Instance.GetData("PremiumGacha") };
                foreach (var refused in new[] { Tuple.Create(rumble, true, 1), Tuple.Create(rumble, false, 2), Tuple.Create(premium, false, 1) })
                {
                    int before = replies.Count;
                    gacha.OpenGacha(refused.Item1, refused.Item2, refused.Item3, 0, (ok, dict) => replies.Add(gacha.HasRewards()));
                    run.RunUntil(() => replies.Count == before + 1);
                }
                Assert.Equal(new[] { false, false, false }, replies.Skip(1));
                Assert.Equal(0, Player.Currencies["RumbleGachaToken"]);
                Assert.Equal(100, Player.Currencies["HardCurrency"]);
            }
        }
    }
}
