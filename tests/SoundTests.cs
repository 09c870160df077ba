/*
 * Runs synthesis through APIBridge against the EngineFixture engines and StubSoundDevices, then
 * checks the WAV bytes returned and the playback log the sound devices keep. With capture off,
 * Save returns the engine's WAV. With capture on, Save records what was played on the chosen
 * capture device, shaped by the 16-bit, trim and delayed-stop switches. Play is checked for its
 * default device, for back-to-back timing and for how the reset-after-play switch treats calls
 * that are waiting. The timing asserts rest on VoiceSeconds, the length EngineStub gives Text at
 * speed 1.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NAudio.Wave;
using ScFunctions;
using VoicevoxEngineStub;
using Xunit;

namespace AssistantSeika.Tests
{
    public class SoundTests
    {
        private const string Text = "あいうえお";
        // 0.1 s before, 0.1 s a character, 0.1 s after, at speed 1
        private const double VoiceSeconds = 0.7;

        /// <summary>
        /// Decodes a WAV to float samples through NAudio whatever its encoding, so 16-bit PCM and
        /// IEEE float results are measured the same way; the array is cut to the count the provider
        /// actually read.
        /// </summary>
        private static (WaveFormat format, float[] samples) Read(byte[] wav)
        {
            using (WaveFileReader reader = new WaveFileReader(new MemoryStream(wav)))
            {
                ISampleProvider provider = reader.ToSampleProvider();
                float[] samples = new float[reader.SampleCount];
                int count = provider.Read(samples, 0, samples.Length);
                return (reader.WaveFormat, samples.Take(count).ToArray());
            }
        }

        [Fact]
        public void DevicesAreSearchedAtStartAndListedByIndex()
        {
            using (EngineFixture f = new EngineFixture())
            {
                // Device names are listed in StubSoundDevices order, and index 0 is what the
                // bridge reports as the default.
                Assert.Equal(f.Sound.Names, f.Bridge.GetMMDeviceNames());
                Assert.Equal(f.Sound.Names[0], f.Bridge.GetMMDeviceDefaultName());
                Assert.Equal(f.Sound.Names[1], f.Bridge.GetPlaydeviceList(1000)[1]);
            }
        }

        [Fact]
        public void SaveWithCaptureOffGivesTheEngineWavWithTheEffects()
        {
            using (EngineFixture f = new EngineFixture())
            {
                f.Bridge.SetMMDeviceCapture(false);
                APIBridge.Avator avator = f.Bridge.FindAvator(50001);

                byte[] wav = f.Bridge.Save(avator, Text, null);
                // With capture off and no effects, the bytes equal exactly what EngineStub
                // synthesises for the plain query at speed 1.
                Assert.Equal(EngineStub.Synthesis(EngineStub.MakeQuery(Text), 1), wav);

                // the effect values reach the query: double speed halves the length
                var fast = Read(f.Bridge.Save(avator, Text, new Dictionary<string, decimal>() { { "speed", 2.0m } }));
                // 0.7 s at speed 2 gives 0.35 s, compared to two decimal places as sample count
                // over sample rate.
                Assert.Equal(VoiceSeconds / 2, (double)fast.samples.Length / fast.format.SampleRate, 2);
                // Saving with capture off sends nothing to any playback device.
                Assert.Empty(f.Sound.PlayedList);
            }
        }

        [Fact]
        public void SaveWithCaptureRecordsThePlayedVoice()
        {
            using (EngineFixture f = new EngineFixture())
            {
                APIBridge.Avator avator = f.Bridge.FindAvator(50000);
                // Playback for 50000 and capture both use Names[1], so the capture hears the
                // played voice.
                f.Bridge.SetPlaydevice(50000, f.Sound.Names[1]);
                f.Bridge.SetMMDeviceCapture(true);
                f.Bridge.SetMMDeviceCaptureDev(f.Sound.Names[1]);

                // 16 bit, silence trimmed: only the tones remain
                f.Bridge.MMDUse16bitWav(true);
                f.Bridge.MMDTrimSilentData(true);
                var trimmed = Read(f.Bridge.Save(avator, Text, null));
                Assert.Equal(WaveFormatEncoding.Pcm, trimmed.format.Encoding);
                Assert.Equal(16, trimmed.format.BitsPerSample);
                // Trimming removes the 0.1 s silences at both ends, which leaves about 0.5 s for
                // the five characters.
                Assert.InRange((double)trimmed.samples.Length / trimmed.format.SampleRate, 0.45, 0.55);
                // A peak above 0.2 shows that real signal was recorded and not silence.
                Assert.True(trimmed.samples.Max() > 0.2f);

                // 32 bit float, untrimmed, stop delayed by 300 ms
                f.Bridge.MMDUse16bitWav(false);
                f.Bridge.MMDTrimSilentData(false);
                f.Bridge.MMDDelayCaptureStop(true);
                f.Bridge.MMDDelayCaptureStopTime(300);
                var delayed = Read(f.Bridge.Save(avator, Text, null));
                Assert.Equal(WaveFormatEncoding.IeeeFloat, delayed.format.Encoding);
                // Untrimmed 0.7 s plus the 300 ms delay gives at least 1.0 s.
                Assert.True((double)delayed.samples.Length / delayed.format.SampleRate >= VoiceSeconds + 0.3);
                Assert.True(delayed.samples.Max() > 0.2f);

                // another capture device hears nothing
                f.Bridge.SetMMDeviceCaptureDev(f.Sound.Names[0]);
                f.Bridge.MMDDelayCaptureStop(false);
                var other = Read(f.Bridge.Save(avator, Text, null));
                Assert.True(other.samples.Length > 0);
                // Capturing Names[0] while playback goes to Names[1] still gives a non-empty
                // recording, but every sample in it is zero.
                Assert.All(other.samples, v => Assert.Equal(0f, v));

                // All three saves played on Names[1], the device set for cid 50000.
                Assert.All(f.Sound.PlayedList, v => Assert.Equal(f.Sound.Names[1], v.Device));
            }
        }

        [Fact]
        public async Task PlaysQueueAndResetAfterPlayDropsTheWaiting()
        {
            using (EngineFixture f = new EngineFixture())
            {
                APIBridge.Avator avator = f.Bridge.FindAvator(20000);
                // unset playback device: the default one
                Assert.True(f.Bridge.Play(avator, Text, null));
                Assert.True(f.Bridge.Play(avator, Text, null));
                Assert.Equal(2, f.Sound.PlayedList.Count);
                Assert.Equal(f.Sound.Names[0], f.Sound.PlayedList[0].Device);
                // A start gap of at least one voice length, less 10 ms slack, shows that the
                // second play waited until the first had finished.
                Assert.True(f.Sound.PlayedList[1].Start - f.Sound.PlayedList[0].Start >= VoiceSeconds - 0.01);

                f.Bridge.SetParamResetAfterPlay(true);
                Task<bool> first = Task.Run(() => f.Bridge.Play(avator, Text, null));
                // Waits until the third play has reached the device, so the next two calls arrive
                // while a play is in progress.
                while (f.Sound.PlayedList.Count < 3)
                {
                    Thread.Sleep(10);
                }
                Task<bool>[] waiting = Enumerable.Range(0, 2).Select(_ => Task.Run(() => f.Bridge.Play(avator, Text, null))).ToArray();
                // Gives the two new calls time to start waiting before the first play ends.
                Thread.Sleep(200);

                Assert.True(await first);
                // With reset-after-play on, both waiting calls return false and never reach the
                // device, so the playback count stays at three.
                Assert.Equal(new[] { false, false }, await Task.WhenAll(waiting));
                Assert.Equal(3, f.Sound.PlayedList.Count);
            }
        }
    }
}
