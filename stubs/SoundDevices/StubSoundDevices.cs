// スタブ: サウンドデバイスの代わり(テスト用)。名前付きの出力デバイスを二つ持つ。
// 再生したWAVはデバイスごとにその時間の分だけ記録し、録音するとその間にそのデバイスで
// 再生されたものを返す(ほかは無音)。録音は 24000Hz モノラル 32bit float のWAV。
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using NAudio.Wave;
using ScFunctions;

namespace SoundDevicesStub
{
    public class StubSoundDevices : ISoundDevices
    {
        public const int Rate = 24000;

        public class Played
        {
            public string Device;
            public double Start;
            public float[] Samples;
            public int SampleRate;
        }

        public readonly string[] Names = { "スピーカー (Stub Audio)", "ヘッドホン (Stub Audio)" };

        // 再生されたもの
        public readonly List<Played> PlayedList = new List<Played>();

        private readonly Stopwatch Clock = Stopwatch.StartNew();

        public string[] GetDeviceNames()
        {
            return Names.ToArray();
        }

        public string GetDefaultDeviceName()
        {
            return Names[0];
        }

        public void Play(string device, byte[] wav)
        {
            Played played = new Played() { Device = device, Start = Clock.Elapsed.TotalSeconds };
            using (WaveFileReader reader = new WaveFileReader(new MemoryStream(wav)))
            {
                ISampleProvider provider = reader.ToSampleProvider();
                float[] all = new float[reader.SampleCount * provider.WaveFormat.Channels];
                int count = provider.Read(all, 0, all.Length);
                // 先頭チャンネルだけ
                played.Samples = all.Take(count).Where((v, i) => i % provider.WaveFormat.Channels == 0).ToArray();
                played.SampleRate = provider.WaveFormat.SampleRate;
            }
            lock (PlayedList)
            {
                PlayedList.Add(played);
            }
            Thread.Sleep((int)(1000.0 * played.Samples.Length / played.SampleRate));
        }

        public ISoundRecorder StartRecording(string device)
        {
            return new Recorder(this, device, Clock.Elapsed.TotalSeconds);
        }

        private class Recorder : ISoundRecorder
        {
            private readonly StubSoundDevices Devices;
            private readonly string Device;
            private readonly double Start;

            public Recorder(StubSoundDevices devices, string device, double start)
            {
                Devices = devices;
                Device = device;
                Start = start;
            }

            public byte[] Stop()
            {
                double end = Devices.Clock.Elapsed.TotalSeconds;
                float[] buffer = new float[(int)((end - Start) * Rate)];
                lock (Devices.PlayedList)
                {
                    foreach (Played played in Devices.PlayedList.Where(v => v.Device == Device))
                    {
                        for (int i = 0; i < buffer.Length; i++)
                        {
                            int idx = (int)((Start + (double)i / Rate - played.Start) * played.SampleRate);
                            if (idx >= 0 && idx < played.Samples.Length)
                            {
                                buffer[i] += played.Samples[idx];
                            }
                        }
                    }
                }
                MemoryStream ms = new MemoryStream();
                using (WaveFileWriter writer = new WaveFileWriter(ms, WaveFormat.CreateIeeeFloatWaveFormat(Rate, 1)))
                {
                    writer.WriteSamples(buffer, 0, buffer.Length);
                }
                return ms.ToArray();
            }
        }
    }
}
