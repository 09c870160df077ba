/*
 * Defines what the bridge needs from audio output and implements it with NAudio over WASAPI.
 * Devices are chosen by friendly name among active render endpoints, and the default multimedia
 * endpoint is used when no name matches. Play blocks until playback stops. Recording is a loopback
 * capture of a render device, written into an in-memory WAV that Stop returns.
 */
using System.IO;
using System.Linq;
using System.Threading;
using NAudio.CoreAudioApi;
using NAudio.Utils;
using NAudio.Wave;

namespace ScFunctions
{
    /// <summary>
    /// エンジンがサウンドシステムに求めること
    /// </summary>
    public interface ISoundDevices
    {
        // 出力デバイス名一覧
        string[] GetDeviceNames();

        // 既定の出力デバイス名
        string GetDefaultDeviceName();

        // 指定デバイスでWAVを再生する。再生が終わるまで戻らない
        void Play(string device, byte[] wav);

        // 指定デバイスの出力の録音を始める
        ISoundRecorder StartRecording(string device);
    }

    public interface ISoundRecorder
    {
        // 録音を止めてWAVを返す
        byte[] Stop();
    }

    /// <summary>
    /// NAudio(WASAPI)によるサウンドデバイス
    /// </summary>
    internal class NAudioSoundDevices : ISoundDevices
    {
        private static MMDevice FindDevice(string name)
        {
            using (MMDeviceEnumerator enumerator = new MMDeviceEnumerator())
            {
                // Matching is exact on FriendlyName, so a null, empty or outdated name falls back
                // to the default endpoint.
                MMDevice dev = enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active).FirstOrDefault(d => d.FriendlyName == name);
                return dev ?? enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
            }
        }

        public string[] GetDeviceNames()
        {
            using (MMDeviceEnumerator enumerator = new MMDeviceEnumerator())
            {
                return enumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active).Select(d => d.FriendlyName).ToArray();
            }
        }

        public string GetDefaultDeviceName()
        {
            using (MMDeviceEnumerator enumerator = new MMDeviceEnumerator())
            {
                // Returns an empty string rather than throwing when there is no default output.
                return enumerator.HasDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia) ? enumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia).FriendlyName : "";
            }
        }

        public void Play(string device, byte[] wav)
        {
            // Opens shared mode with event sync and 100 ms latency. The reader, output and event
            // are all disposed after the wait.
            using (WaveFileReader reader = new WaveFileReader(new MemoryStream(wav)))
            using (WasapiOut output = new WasapiOut(FindDevice(device), AudioClientShareMode.Shared, true, 100))
            using (ManualResetEvent stopped = new ManualResetEvent(false))
            {
                // Subscribed before Play so that even an immediate stop sets the event and WaitOne
                // returns.
                output.PlaybackStopped += (s, e) => stopped.Set();
                output.Init(reader);
                output.Play();
                stopped.WaitOne();
            }
        }

        public ISoundRecorder StartRecording(string device)
        {
            return new LoopbackRecorder(FindDevice(device));
        }

        private class LoopbackRecorder : ISoundRecorder
        {
            private readonly WasapiLoopbackCapture Capture;
            private readonly MemoryStream Buffer = new MemoryStream();
            private readonly WaveFileWriter Writer;
            private readonly ManualResetEvent Stopped = new ManualResetEvent(false);

            public LoopbackRecorder(MMDevice device)
            {
                Capture = new WasapiLoopbackCapture(device);
                // IgnoreDisposeStream keeps Buffer open when the writer is disposed, so Stop can
                // still read it. The WAV format is whatever the loopback capture delivers.
                Writer = new WaveFileWriter(new IgnoreDisposeStream(Buffer), Capture.WaveFormat);
                Capture.DataAvailable += (s, e) => Writer.Write(e.Buffer, 0, e.BytesRecorded);
                Capture.RecordingStopped += (s, e) => Stopped.Set();
                Capture.StartRecording();
            }

            public byte[] Stop()
            {
                // Waiting for RecordingStopped ensures the last DataAvailable data is written
                // before the writer is disposed, which finalizes the WAV header sizes.
                Capture.StopRecording();
                Stopped.WaitOne();
                Writer.Dispose();
                Capture.Dispose();
                return Buffer.ToArray();
            }
        }
    }
}
