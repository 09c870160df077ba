/*
 * Checks what APIBridge reports after EngineFixture's scan. That covers the avatar list built from
 * the ticked engines, the alias entries taken from the cid map, the driver messages for ticked
 * products that could not be reached, and the parameter ranges returned per cid. It also checks
 * how CidMap treats ids listed under key zero. Each test builds its own fixture, so every test
 * starts from the same ticked set.
 */
using System.Collections.Generic;
using System.Linq;
using ScApplicationBus;
using ScDriver;
using Xunit;

namespace AssistantSeika.Tests
{
    public class ScanTests
    {
        [Fact]
        public void ScanListsEveryStyleOfTheTickedEnginesAndLogsTheRest()
        {
            using (EngineFixture f = new EngineFixture())
            {
                List<AvatorViewEntry> list = f.Bridge.GetAvatorList();
                // Aliases are left out so the key set holds only scanned styles; ToDictionary
                // would throw if two of these shared a cid.
                Dictionary<int, AvatorViewEntry> avators = list.Where(v => !v.IsAlias).ToDictionary(v => v.cid);

                // Cids in the 2xxxx range come from the engine at SharevoxUri and 5xxxx from the
                // one at VoicevoxUri; 50100 is the entry placed by FixList.
                Assert.Equal(new[] { 20000, 20001, 20002, 50000, 50001, 50100 }, avators.Keys.OrderBy(v => v));
                Assert.Equal("スタブ太郎（元気）", avators[50001].AvatorName);
                Assert.Equal("VOICEVOX", avators[50001].ProdName);
                Assert.Equal(f.VoicevoxUri, avators[50001].Platform);
                Assert.Equal("SHAREVOX", avators[20002].ProdName);
                Assert.Equal(f.SharevoxUri, avators[20002].Platform);
                // the fix list entry moved スタブ花子 from 50002 to 50100, on VOICEVOX only
                Assert.Equal("スタブ花子（ノーマル）", avators[50100].AvatorName);

                // The fixture's CidMap sends 40000 to 50000 and 40001 to 20000, so each old cid
                // appears as an alias carrying its target's name and product.
                AvatorViewEntry alias = list.Single(v => v.IsAlias && v.cid == 40000);
                Assert.Equal("スタブ太郎（ノーマル）", alias.AvatorName);
                Assert.Contains(list, v => v.IsAlias && v.cid == 40001 && v.ProdName == "SHAREVOX");

                List<string> drvlog = f.Bridge.DrvMessages();
                Assert.Single(f.Messages, v => v.StartsWith("VOICEROID2(64bit) : not found"));
                Assert.Single(f.Messages, v => v.StartsWith("LMROID : not found"));
                // Two entries, one per ticked product that could not be reached (DownUri has no
                // listener). The second call comes back empty, so DrvMessages hands its messages
                // over only once.
                Assert.Equal(2, drvlog.Count);
                Assert.Empty(f.Bridge.DrvMessages());

                // each scan replaces the list
                f.Scan(EnumScDriver.API_VOICEVOX);
                // Rescanning with only API_VOICEVOX ticked removes the 2xxxx styles and the alias
                // that points into 20000.
                Assert.DoesNotContain(f.Bridge.GetAvatorList(), v => v.cid / 10000 == 2 || v.cid == 40001);
            }
        }

        [Fact]
        public void ParameterRangesForFoundCidAndAliasOnly()
        {
            using (EngineFixture f = new EngineFixture())
            {
                // The top keys are the two groups; each maps a parameter name to its min, max and
                // step, as the decimal lookups below show.
                var p = f.Bridge.GetDefaultParams2(50001);
                Assert.Equal(new[] { "effect", "emotion" }, p.Keys.OrderBy(v => v));
                Assert.Equal(new[] { "intonation", "pitch", "postphoneme", "prephoneme", "speed", "volume" }, p["effect"].Keys.OrderBy(v => v));
                Assert.Equal(0.5m, p["effect"]["speed"]["min"]);
                Assert.Equal(2.0m, p["effect"]["speed"]["max"]);
                Assert.Equal(0.01m, p["effect"]["speed"]["step"]);
                Assert.Empty(p["emotion"]);

                // Alias 40000 resolves to 50000 and gets its six effect entries; 50002 no longer
                // names a style, and 99999 was never found, so both return an empty table.
                Assert.Equal(6, f.Bridge.GetDefaultParams2(40000)["effect"].Count);
                Assert.Empty(f.Bridge.GetDefaultParams2(50002));
                Assert.Empty(f.Bridge.GetDefaultParams2(99999));
            }
        }

        [Fact]
        public void CidMapKeepsTheIdsListedUnderKeyZero()
        {
            // Key 0 lists ids that stay as they are (7 stays 7), while any other key lists old ids
            // that become that key (40000 becomes 50000).
            CidMap map = new CidMap(new Dictionary<int, List<int>>() { { 0, new List<int>() { 7 } }, { 50000, new List<int>() { 40000 } } });
            Assert.Equal(7, map.ConvertCid(7));
            Assert.Equal(50000, map.ConvertCid(40000));
        }
    }
}
