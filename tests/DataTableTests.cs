// Job DATA1: the data tables load from their files in Assets through LoadingManager, and the
// managers' lookup rules give the right rows.
using System.Collections.Generic;
using System.Globalization;
using Xunit;

namespace Game.Tests
{
    public class DataTableTests
    {
        [Fact]
        public void LoadingManagerLoadsTheTablesAndEachDifficultyKeepsItsRow()
        {
            using (var run = new GameRun())
            {
                LoadingManager loading = Singleton<LoadingManager>.Instance;
                run.RunUntil(() => loading.totalLoadProgress > 0 && !loading.isBusy);
                Assert.Equal(loading.totalLoadProgress, loading.currentLoadProgress);

                Assert.Equal("10", GemModSpawnDataManager.Instance.GetDataWithDifficulty("Q_NXT_003", 0).InitialGemModPerc);
                Assert.Equal("15", GemModSpawnDataManager.Instance.GetDataWithDifficulty("Q_NXT_003", 1).InitialGemModPerc);
                Assert.Equal(3, GemModSpawnDataManager.Instance.GetDataWithDifficulty("Q_NXT_003", 2).GemModStrength);
                Assert.Null(GemModSpawnDataManager.Instance.GetDataWithDifficulty("Q_NXT_003", 3));

                loading.UnloadAll();
                Assert.Null(GemModSpawnDataManager.Instance.GetDataWithDifficulty("Q_NXT_003", 0));
            }
        }

        // Job DATA2: an XML table loads through its holder, one row per element of the XmlAsset.
        [Fact]
        public void TheInAppPurchaseXmlTableLoadsItsRows()
        {
            using (new GameRun())
            {
                InAppPurchaseDB.Init();
                Assert.Equal(2, InAppPurchaseDB.allDatas.Length);
                Assert.Equal("iap_gold_large", InAppPurchaseDB.allDatas[1].id);
                Assert.Equal("gold_pack_large", InAppPurchaseDB.allDatas[1].iapPackageName);
                Assert.Equal("2", InAppPurchaseDB.allDatas[1].sortOrder);
            }
        }

        // DATA2: the XML reader reads a dot decimal whatever the device's culture, and a child the
        // row lacks as the default, its cursor left on the row.
        [Fact]
        public void TheXmlReaderReadsDotDecimalsOnAnyCultureAndAMissingChildAsTheDefault()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                var xml = new XmlReader("<XmlAsset><row price=\"1.5\" id=\"gold\"/></XmlAsset>");
                xml.reader = xml.rootNode[0].FirstChild;
                Assert.Equal(1.5f, xml.TryGetFloat("price", 0f));
                Assert.Null(xml.TryRead("bonus", r => r["id"]));
                Assert.Equal("gold", xml["id"]);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AMissingStrengthReadsAsMinusOneAndOtherMissingColumnsAsNull()
        {
            var row = new GemModSpawnData();
            row.Populate(new Dictionary<string, object> { { "QuestID", "Q1" }, { "b1", "5" } });
            Assert.Equal("Q1", row.ID);
            Assert.Equal(-1, row.GemModStrength);
            Assert.Null(row.ColorToMod);

            row.Populate(new Dictionary<string, object> { { "QuestID", "Q1" }, { "d3", 0L } });
            Assert.Equal(0, row.GemModStrength);
        }

        // A wrestler row whose tier names no WrestlerTier aborts that row's load, as the loader says.
        [Fact]
        public void AWrestlerRowWithAnUnknownTierFailsToLoad()
        {
            var row = new WrestlerData();
            Assert.Throws<System.ArgumentException>(() => row.Populate(new Dictionary<string, object> { { "ID", "WR_X" }, { "e9", "Platinum" } }));
        }
    }
}
