/*
 * Tests Downloader against a local StaticServer serving copies of the updates folder, with
 * Settings.Default.ContentsBaseURL pointed at it and XDG_DATA_HOME at a fresh temp folder, so the
 * cache lands in a known fendaLio folder. Start runs Load the way the application does, collects
 * log lines, messages and version notices, and copies the avator and cid tables into the shapes
 * the engine takes. The tests cover a first download and its cache, keeping or replacing the cache
 * by list version, a push before downloading, and starting offline or with a broken cache file.
 * Dispose stops the server and restores settings and the environment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AssistantSeika.Properties;
using ScApplicationBus;
using Xunit;
using static AssistantSeika.Tests.TestHelpers;

namespace AssistantSeika.Tests
{
    public class DownloaderTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own served and data folders, since xUnit creates a new instance per
        /// test.
        /// </summary>
        private readonly string Served = TempDir();
        private readonly string Cache;
        private readonly StaticServer Server;
        private readonly List<string> Logs = new List<string>();
        private readonly List<string> Messages = new List<string>();
        private readonly List<string> Versions = new List<string>();

        public DownloaderTests()
        {
            // LocalApplicationData of Mono follows XDG_DATA_HOME
            string data = TempDir();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            Cache = Path.Combine(data, "fendaLio");
            foreach (string file in Directory.GetFiles("updates"))
            {
                File.Copy(file, Path.Combine(Served, Path.GetFileName(file)));
            }
            Server = new StaticServer(Served);
            Settings.Default.ContentsBaseURL = Server.Url;
        }

        public void Dispose()
        {
            Server.Dispose();
            Settings.Default.Reload();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
        }

        // as Window_Initialized does it
        private (Dictionary<string, ScProdAvator2Driver[]> avator2driver, Dictionary<int, int> cidmap) Start()
        {
            // Cleared on each call so assertions after a later Start see only that run.
            Logs.Clear();
            Messages.Clear();
            Versions.Clear();
            Dictionary<string, ScProdAvator2Driver[]> avator2driver = new Dictionary<string, ScProdAvator2Driver[]>();
            Dictionary<int, int> cidmap = new Dictionary<int, int>();
            // The Downloader is disposed before returning, so both tables are copied out inside
            // the using block.
            using (Downloader downloader = new Downloader("20240101-0000"))
            {
                downloader.OnLog += e => Logs.Add(e.message);
                downloader.OnAddMessage += Messages.Add;
                downloader.OnVersion += Versions.Add;
                downloader.Load();
                foreach (string cid in downloader.MyAvatorLookups.CidTable.Keys)
                {
                    avator2driver.Add(cid, downloader.MyAvatorLookups.CidTable[cid].Select(v => new ScProdAvator2Driver(v.Preset, v.Title, v.AvatorName, v.Index, v.DisplayIndex)).ToArray());
                }
                foreach (int cid in downloader.MyAsCidLookups.CidMap.Keys)
                {
                    cidmap.Add(cid, downloader.MyAsCidLookups.CidMap[cid]);
                }
            }
            return (avator2driver, cidmap);
        }

        /// <summary>
        /// Rewrites the served list in place, swapping its 20241201-0000 version for version and
        /// the name from for to, and sets the avatorlist entry of asinfo.json to the same version;
        /// because edits accumulate, a later call must pass as from what the earlier one wrote.
        /// </summary>
        private void ServeAvatorList(string version, string from, string to)
        {
            string file = Path.Combine(Served, "ascontent-avatorlist-20241201.json");
            File.WriteAllText(file, File.ReadAllText(file).Replace("20241201-0000", version).Replace(from, to));
            string info = Path.Combine(Served, "asinfo.json");
            File.WriteAllText(info, File.ReadAllText(info).Replace("{\"Version01\":\"20241201-0000\",\"Id\":\"avatorlist", $"{{\"Version01\":\"{version}\",\"Id\":\"avatorlist"));
        }

        [Fact]
        public void FirstStartDownloadsCachesAndHandsTheListsToTheEngine()
        {
            var (avator2driver, cidmap) = Start();

            Assert.Equal(new[] { "asinfo.dat", "avatorsdef.dat", "cidmap.dat", "message.dat" }, Directory.GetFiles(Cache).Select(Path.GetFileName).OrderBy(v => v));
            Assert.Equal(2, Messages.Count);
            Assert.Contains(Logs, v => v.StartsWith("2024/12/01 - "));
            Assert.Contains("Avator Update : Built-in -> 20241201-0000", Logs);
            Assert.Equal(new[] { "20241201-0000" }, Versions);

            // The downloaded tables drive an engine fixture, so names and aliases are checked as
            // the bridge lists them; cid 40000 appears as an alias.
            using (EngineFixture f = new EngineFixture(avator2driver, cidmap))
            {
                List<AvatorViewEntry> list = f.Bridge.GetAvatorList();
                Assert.Contains(list, v => v.cid == 50100 && v.AvatorName == "スタブ花子（ノーマル）");
                Assert.Contains(list, v => v.cid == 20100 && v.AvatorName == "スタブ太郎（元気）");
                Assert.Contains(list, v => v.cid == 40000 && v.IsAlias);
            }
        }

        [Fact]
        public void LaterStartsTakeOnlyANewerList()
        {
            Start();

            // the same version: the cache stays
            ServeAvatorList("20241201-0000", "スタブ花子（ノーマル）", "変えた名前");
            Assert.Equal("スタブ花子（ノーマル）", Start().avator2driver["50100"][0].AvatorName);
            // The dated log line from the first start is absent, and Messages holds this run's two
            // entries, since Start clears it.
            Assert.DoesNotContain(Logs, v => v.StartsWith("2024/12/01 - "));
            Assert.Equal(2, Messages.Count);

            // A newer version carrying a further rename is taken, and the log records the step
            // from one version to the other.
            ServeAvatorList("20241202-0000", "変えた名前", "新しい名前");
            Assert.Equal("新しい名前", Start().avator2driver["50100"][0].AvatorName);
            Assert.Contains("Avator Update : 20241201-0000 -> 20241202-0000", Logs);
            Assert.Equal(new[] { "20241202-0000" }, Versions);

            // a newer index whose content files fail: the cached ones stay, in use and on disk
            string info = Path.Combine(Served, "asinfo.json");
            // Turns every 2024120 prefix into 2024121, so 20241202-0000 becomes 20241212-0000 and
            // the index claims newer content, then deletes the content files it points to.
            File.WriteAllText(info, File.ReadAllText(info).Replace("2024120", "2024121"));
            foreach (string file in Directory.GetFiles(Served, "ascontent-*"))
            {
                File.Delete(file);
            }
            var (avator2driver, cidmap) = Start();
            Assert.Equal("新しい名前", avator2driver["50100"][0].AvatorName);
            Assert.Equal(50000, cidmap[40000]);
            Assert.Equal(2, Messages.Count);
            Assert.Equal("新しい名前", Start().avator2driver["50100"][0].AvatorName);
        }

        [Fact]
        public void APushLeavesNoAccountOnTheDownloadsThatFollow()
        {
            // A Downloader is used directly so the push comes before Load; each of the four
            // requests the server recorded must have a null Authorization value.
            using (Downloader downloader = new Downloader("20240101-0000"))
            {
                downloader.OnLog += e => Logs.Add(e.message);
                downloader.OnAddMessage += Messages.Add;
                downloader.OnVersion += Versions.Add;
                downloader.PushAvatorInfo();
                downloader.Load();
            }
            Assert.Equal(4, Server.Authorizations.Count);
            Assert.All(Server.Authorizations, Assert.Null);
        }

        [Fact]
        public void OfflineStartUsesTheCacheAndACorruptFileIsDeleted()
        {
            Start();
            // With the server stopped, Start fails its index download and falls back to the cache:
            // both avator entries and the cid map survive.
            Server.Dispose();

            var (avator2driver, cidmap) = Start();
            Assert.Contains(Logs, v => v.StartsWith("** Download info error"));
            Assert.Equal(2, avator2driver.Count);
            Assert.Equal(50000, cidmap[40000]);

            // With the server still stopped, a corrupt avatorsdef.dat makes Start throw
            // NullReferenceException, and the Initial Data error line is logged before that.
            File.WriteAllText(Path.Combine(Cache, "avatorsdef.dat"), "{broken");
            Assert.Throws<NullReferenceException>(() => Start());
            Assert.Contains(Logs, v => v.StartsWith("Initial Data error"));
            // SaveASContents writes the file again from what was loaded: nothing
            Assert.Equal("null", File.ReadAllText(Path.Combine(Cache, "avatorsdef.dat")));
        }
    }
}
