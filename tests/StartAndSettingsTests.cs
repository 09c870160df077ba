/*
 * Checks the product catalogue that ProductOptions gives the settings window, the cid bases in
 * APIBridge, how window settings persist through Settings.Default, and how URI edits reach the
 * UriManage instance. ProductOptions maps group names to driver labels and keeps a check-status
 * table. Its string properties carry the ticks and the family URIs into settings and back.
 * UriManage keeps a current URI and a default URI for each VOICEVOX-family driver.
 */
using System.Collections.Generic;
using System.Linq;
using AssistantSeika.Properties;
using ScDriver;
using ScDriver.VvoxBase;
using ScFunctions;
using Xunit;

namespace AssistantSeika.Tests
{
    public class StartAndSettingsTests
    {
        [Fact]
        public void CatalogueGivesTheWindowItsCheckboxesAndUriRows()
        {
            ProductOptions prods = new ProductOptions();
            List<EnumScDriver> all = prods.ProductList.Values.SelectMany(v => v.Keys).ToList();

            // Seven groups with 28 drivers in all, none in two groups and none equal to
            // ENM_TYPE_NONE; the check table has exactly those 28 keys.
            Assert.Equal(7, prods.ProductList.Count);
            Assert.Equal(28, all.Count);
            Assert.Equal(28, all.Distinct().Count());
            Assert.Equal(all.OrderBy(v => v), prods.ProductCheckStatus.Keys.OrderBy(v => v));
            Assert.DoesNotContain(EnumScDriver.ENM_TYPE_NONE, all);

            // every URI row of the VOICEVOX groups has a URI in UriManage
            List<EnumScDriver> family = prods.ProductList["VOICEVOX"].Keys.Concat(prods.ProductList["VOICEVOX2ND"].Keys).ToList();
            // The two VOICEVOX groups hold 14 drivers, which are exactly UriManage's keys, and
            // each has its own default URI.
            Assert.Equal(14, family.Count);
            Assert.Equal(family.OrderBy(v => v), UriManage.GetInstance().GetURIs.Keys.OrderBy(v => v));
            Assert.Equal(14, family.Select(v => UriManage.GetInstance().GetDefaultURIString(v)).Distinct().Count());
        }

        [Fact]
        public void WindowNamesAndRetiredProductsResolveToCatalogueProducts()
        {
            ProductOptions prods = new ProductOptions();
            // Flattens every group into a map from driver to window label; the catalogue test
            // shows that no driver repeats, so ToDictionary finds no duplicate key.
            Dictionary<EnumScDriver, string> labels = prods.ProductList.Values.SelectMany(v => v).ToDictionary(v => v.Key, v => v.Value);

            Assert.Equal("VOICEVOX Nemo", labels[EnumScDriver.ENM_TYPE_VOICEVOXNEMO]);
            Assert.Equal("VOICEPEAK 1.2.1以降", labels[EnumScDriver.ENM_TYPE_VOICEPEAK_WEB]);
            // The GRADE2 and V2 drivers are catalogue entries, unlike the two drivers checked
            // next.
            Assert.True(labels.ContainsKey(EnumScDriver.ENM_TYPE_KS_QSM_MSSAPI_GRADE2));
            Assert.True(labels.ContainsKey(EnumScDriver.ENM_TYPE_COEIROINKV2));
            // the retired ones are no catalogue products, so Window_Loaded migrates them
            Assert.False(labels.ContainsKey(EnumScDriver.ENM_TYPE_KS_QSM_MSSAPI));
            Assert.False(labels.ContainsKey(EnumScDriver.ENM_TYPE_COEIROINK));
            Assert.NotEqual(EnumScDriver.ENM_TYPE_KS_SAPI, EnumScDriver.ENM_TYPE_KS_SAPI_AZ_ONLY);
        }

        [Fact]
        public void CidBasesMatchTheWindowAndDoNotOverlap()
        {
            // Single bases as the window uses them; the VOICEVOX base of 50000 matches the 5xxxx
            // cids seen in the scan tests.
            Assert.Equal(50000, APIBridge.CidBases[EnumScDriver.ENM_TYPE_VOICEVOX]);
            Assert.Equal(100000, APIBridge.CidBases[EnumScDriver.ENM_TYPE_VOICEVOXNEMO]);
            Assert.Equal(90000, APIBridge.CidBases[EnumScDriver.ENM_TYPE_COEIROINKV2]);
            Assert.Equal(80000, APIBridge.CidBases[EnumScDriver.ENM_TYPE_VOICEPEAK_WEB]);
            Assert.Equal(1200, APIBridge.CidBases[EnumScDriver.ENM_TYPE_KS_SAPI_AZ_ONLY]);
            // a 10000 wide range for every VOICEVOX family product, none overlapping
            List<int> bases = APIBridge.CidBases.Where(v => v.Value >= 10000).Select(v => v.Value / 10000).ToList();
            // Dividing by 10000 gives a block number, for example 50000 becomes 5 and 100000
            // becomes 10; a repeat would mean two products share one block.
            Assert.Equal(bases.Count, bases.Distinct().Count());
            // Below 10000, the only bases allowed are 1000 and 1200.
            Assert.Equal(0, APIBridge.CidBases.Values.Count(v => v != 1000 && v != 1200 && v < 10000));
        }

        [Fact]
        public void SettingsRoundTripThroughSaveAndReload()
        {
            // as Window_Closing writes them
            ProductOptions prods = new ProductOptions();
            prods.ProductCheckStatus[EnumScDriver.API_VOICEVOX] = true;
            prods.ProductCheckStatus[EnumScDriver.SAPI_64] = true;
            prods.ToVoxFamilyUris = "";
            prods.VoxFamilyURIs[EnumScDriver.API_SHAREVOX] = "http://127.0.0.1:50099";
            Settings.Default.ProductCheckStatus = prods.ToStringCheckData;
            Settings.Default.VOICEVOXFamilyInfo = prods.ToStringVoxFamilyUris;
            Settings.Default.BasicDelayTime = 250;
            Settings.Default.HttpUseService = true;
            Settings.Default.UseProducts = new Dictionary<string, bool>() { { "VOICEVOX", true } };
            // Save writes the user settings; the two values cleared next come back from storage on
            // Reload.
            Settings.Default.Save();

            Settings.Default.ProductCheckStatus = "";
            Settings.Default.UseProducts = null;
            Settings.Default.Reload();

            // as Window_Loaded reads them
            ProductOptions loaded = new ProductOptions();
            // A fresh ProductOptions is used, so the ticks and the URI can come only from the
            // reloaded strings.
            loaded.ToCheckData = Settings.Default.ProductCheckStatus;
            loaded.ToVoxFamilyUris = Settings.Default.VOICEVOXFamilyInfo;
            Assert.True(loaded.ProductCheckStatus[EnumScDriver.API_VOICEVOX]);
            Assert.True(loaded.ProductCheckStatus[EnumScDriver.SAPI_64]);
            // A product not ticked before saving loads as unticked.
            Assert.False(loaded.ProductCheckStatus[EnumScDriver.V2_64]);
            Assert.Equal("http://127.0.0.1:50099", loaded.VoxFamilyURIs[EnumScDriver.API_SHAREVOX]);
            Assert.Equal(250, Settings.Default.BasicDelayTime);
            Assert.True(Settings.Default.HttpUseService);
            Assert.True(Settings.Default.UseProducts["VOICEVOX"]);

            // Reset puts the settings back to their defaults, BasicDelayTime 5 and UpgradeRequired
            // true, so later tests do not see the values saved here.
            Settings.Default.Reset();
            Assert.Equal(5, Settings.Default.BasicDelayTime);
            Assert.True(Settings.Default.UpgradeRequired);
        }

        [Fact]
        public void UriTabChangeAndResetReachUriManage()
        {
            // GetInstance returns the shared instance, so this test writes the default back before
            // it ends.
            UriManage uris = UriManage.GetInstance();
            string def = uris.GetDefaultURIString(EnumScDriver.API_LMROID);
            Assert.Equal("http://127.0.0.1:50073", def);

            // TextBoxVoiceVoxFamilyRESTURL_TextChanged
            uris.ChangeURIString(EnumScDriver.API_LMROID, "http://127.0.0.1:60000/".Trim('/'));
            Assert.Equal("http://127.0.0.1:60000", uris.GetURIString(EnumScDriver.API_LMROID));
            Assert.Equal("http://127.0.0.1:60000", uris.GetURIs[EnumScDriver.API_LMROID]);
            // Changing the current URI leaves the default as it was.
            Assert.Equal(def, uris.GetDefaultURIString(EnumScDriver.API_LMROID));

            // ButtonVoiceVoxFamilyRESTURLReset_Click sets the default text, which writes it back
            uris.ChangeURIString(EnumScDriver.API_LMROID, uris.GetDefaultURIString(EnumScDriver.API_LMROID).Trim('/'));
            // Writing the default back makes it the current URI again.
            Assert.Equal(def, uris.GetURIString(EnumScDriver.API_LMROID));

            // products without an engine URI are not taken
            uris.ChangeURIString(EnumScDriver.V2_64, "http://127.0.0.1:1");
            // ChangeURIString does not add drivers that have no URI entry, so V2_64 still has
            // none.
            Assert.False(uris.GetURIs.ContainsKey(EnumScDriver.V2_64));
        }
    }
}
