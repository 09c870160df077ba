/*
 * Connects the screen to the engines. ScanDevice queries each product whose boot flag is set,
 * builds a CID-keyed avatar table plus a view list, and swaps both in under ListLock. Play and
 * capturing Save put requests on a queue served by one background thread, which synthesizes, plays
 * on the product's device, optionally records loopback, converts the recording and then releases
 * the waiting caller. Settings arrive from other threads through setters and volatile fields.
 * Close stops the HTTP service and ends the queue.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AssistantSeika;
using NAudio.Wave;
using ScApplicationBus;
using ScDriver;
using ScDriver.VvoxBase;

namespace ScFunctions
{
    /// <summary>
    /// 画面とドライバ・HTTPサービスをつなぐゲートウェイ
    /// </summary>
    public class APIBridge
    {
        public delegate void CallEventHandlerMessage(MessageEventArgs e);
        public delegate void CallEventHandlerProductScan();
        public delegate void CallEventHandlerBootHttpService();
        public delegate void CallEventHandlerShutdownService();

        public event CallEventHandlerMessage OnMessage;
        public event CallEventHandlerProductScan OnProductScan;
        public event CallEventHandlerBootHttpService OnBootHttpService;
        public event CallEventHandlerShutdownService OnShutdownService;

        /// <summary>
        /// 製品ごとのCIDベース(再生デバイスの指定にも使う)
        /// </summary>
        public static readonly Dictionary<EnumScDriver, int> CidBases = new Dictionary<EnumScDriver, int>()
        {
            { EnumScDriver.SAPI_32, 1000 },
            { EnumScDriver.SAPI_64, 1200 },
            { EnumScDriver.API_ITVOICE, 10000 },
            { EnumScDriver.API_SHAREVOX, 20000 },
            { EnumScDriver.API_LMROID, 30000 },
            { EnumScDriver.API_VOICEVOX, 50000 },
            { EnumScDriver.VPK_64, 80000 },
            { EnumScDriver.API_COEIROINK_V2, 90000 },
            { EnumScDriver.API_COEIROINK, 100000 },
            { EnumScDriver.API_ITVOICE_2ND, 110000 },
            { EnumScDriver.API_SHAREVOX_2ND, 120000 },
            { EnumScDriver.API_LMROID_2ND, 130000 },
            { EnumScDriver.API_VOICEVOX_2ND, 150000 },
            { EnumScDriver.API_COEIROINK_V2_2ND, 170000 },
            { EnumScDriver.API_COEIROINK_2ND, 180000 },
            { EnumScDriver.API_AIVIS_SPEECH, 200000 },
            { EnumScDriver.API_AIVIS_SPEECH_2ND, 210000 },
        };

        // 無音とみなす振幅
        private const float SilentLevel = 0.001f;

        /// <summary>
        /// スキャンで見つけたアバター
        /// </summary>
        internal class Avator
        {
            /// <summary>
            /// CidBase is the product's base and keys the play device table. StyleId is the engine
            /// style passed to Synthesis, while View.cid may instead come from the fixed CID list.
            /// </summary>
            public AvatorViewEntry View;
            public int CidBase;
            public VvoxDriver Driver;
            public int StyleId;
        }

        /// <summary>
        /// 発話キューの要求
        /// </summary>
        private class SpeechRequest
        {
            /// <summary>
            /// The worker fills Played, Wav and Error and then sets Finished. The waiting caller
            /// reads them only after Finished, so it sees the worker's writes.
            /// </summary>
            public Avator Avator;
            public string Text;
            public Dictionary<string, decimal> Effect;
            public bool Capture;
            public bool Played;
            public byte[] Wav;
            public Exception Error;
            public readonly ManualResetEventSlim Finished = new ManualResetEventSlim(false);
        }

        public string Version { get; private set; }

        private readonly CidMap CidMapper;
        private readonly Dictionary<EnumScDriver, string> ProdNames = new Dictionary<EnumScDriver, string>();
        private readonly Dictionary<EnumScDriver, bool> BootDevices = new Dictionary<EnumScDriver, bool>();
        /// <summary>
        /// This is a copy taken from UriManage at construction, so SetVoicevoxFamilyUri changes
        /// only this copy. A product without a default URI has no entry here until one is set.
        /// </summary>
        private readonly Dictionary<EnumScDriver, string> FamilyUris = UriManage.GetInstance().GetURIs;

        // スキャン結果
        private Dictionary<int, Avator> Avators = new Dictionary<int, Avator>();
        private List<AvatorViewEntry> AvatorList = new List<AvatorViewEntry>();
        // スキャンは一つずつ。結果の入れ替えと読み出しは ListLock で(ログ出力中に画面側を待たせない)
        private readonly object ScanLock = new object();
        private readonly object ListLock = new object();

        // ドライバログ
        private readonly List<string> DrvLog = new List<string>();

        // サウンドデバイス
        private readonly ISoundDevices Sound;
        /// <summary>
        /// MMDeviceSearch caches this array, GetMMDeviceNames returns the array itself, and
        /// GetPlaydeviceList builds its numbering from it.
        /// </summary>
        private string[] DeviceNames = new string[] { };
        private string DefaultDeviceName = "";
        /// <summary>
        /// Keyed by CID base rather than CID, so every avatar of one product shares a device.
        /// Access is guarded by locking the dictionary.
        /// </summary>
        private readonly Dictionary<int, string> PlayDevices = new Dictionary<int, string>();
        /// <summary>
        /// These are volatile because the screen thread sets them while the speech worker reads
        /// them for each request. DelayCaptureStopTime is in milliseconds, as Thread.Sleep expects.
        /// </summary>
        private volatile bool UseCapture;
        private volatile string CaptureDevice;
        private volatile bool TrimSilent;
        private volatile bool Use16bitWav;
        private volatile bool DelayCaptureStop;
        private volatile int DelayCaptureStopTime = 5;
        private volatile bool ResetAfterPlay;

        // 発話キュー
        private readonly BlockingCollection<SpeechRequest> SpeechQueue = new BlockingCollection<SpeechRequest>();

        // HTTPサービス
        private WebGate Gate;

        public APIBridge(string version, Dictionary<string, ScProdAvator2Driver[]> avator2driver, Dictionary<int, int> cidmap)
            : this(version, avator2driver, cidmap, new NAudioSoundDevices())
        {
        }

        internal APIBridge(string version, Dictionary<string, ScProdAvator2Driver[]> avator2driver, Dictionary<int, int> cidmap, ISoundDevices sound)
        {
            Version = version;
            // Copies the caller's map, so later changes to it do not alter CID conversion.
            CidMapper = new CidMap() { Map = new Dictionary<int, int>(cidmap) };
            // If a product appears in more than one group, the name from the last group enumerated
            // wins.
            foreach (Dictionary<EnumScDriver, string> group in new ProductOptions().ProductList.Values)
            {
                foreach (KeyValuePair<EnumScDriver, string> prod in group)
                {
                    ProdNames[prod.Key] = prod.Value;
                }
            }

            Sound = sound;
            // Fills the device cache before any request can need DefaultDeviceName.
            MMDeviceSearch();

            Thread worker = new Thread(SpeechWorker);
            // A background thread does not keep the process alive after the foreground threads
            // exit.
            worker.IsBackground = true;
            worker.Start();
        }

        private void Log(int cid, string message)
        {
            // Handlers run synchronously on the calling thread, such as the scanning thread. With
            // no subscriber the message is dropped.
            OnMessage?.Invoke(new MessageEventArgs(cid, message));
        }

        private void AddDrvLog(string message)
        {
            lock (DrvLog)
            {
                DrvLog.Add($"{DateTime.Now} {message}");
            }
        }

        /// <summary>
        /// 前回の呼び出し以降のドライバログ
        /// </summary>
        public List<string> DrvMessages()
        {
            lock (DrvLog)
            {
                // Copying and clearing happen under one lock, so each line is returned by exactly
                // one call and none is lost between the copy and the clear.
                List<string> mess = new List<string>(DrvLog);
                DrvLog.Clear();
                return mess;
            }
        }

        public void SetBootDevice(EnumScDriver prod, bool flag)
        {
            lock (BootDevices)
            {
                BootDevices[prod] = flag;
            }
        }

        public Dictionary<EnumScDriver, bool> GetBootDeviceList()
        {
            lock (BootDevices)
            {
                return new Dictionary<EnumScDriver, bool>(BootDevices);
            }
        }

        public void SetVoicevoxFamilyUri(EnumScDriver prod, string uri)
        {
            lock (FamilyUris)
            {
                FamilyUris[prod] = uri;
            }
        }

        /// <summary>
        /// 起動フラグの立っている製品のアバターを探す
        /// </summary>
        public void ScanDevice(Dictionary<string, ScProdAvator2Driver[]> avator2driver)
        {
            lock (ScanLock)
            {
                Dictionary<int, Avator> found = new Dictionary<int, Avator>();

                // Works on a copy of the boot flags, so BootDevices is not locked during the slow
                // HTTP calls.
                foreach (KeyValuePair<EnumScDriver, bool> boot in GetBootDeviceList().Where(v => v.Value))
                {
                    string prodname = ProdNames.ContainsKey(boot.Key) ? ProdNames[boot.Key] : boot.Key.ToString();
                    string uri;
                    lock (FamilyUris)
                    {
                        uri = FamilyUris.ContainsKey(boot.Key) ? FamilyUris[boot.Key] : null;
                    }

                    if (uri == null)
                    {
                        ScanLog($"{prodname} : not found");
                        continue;
                    }

                    // Any failure inside, such as an unreachable engine, bad JSON or a product
                    // missing from CidBases, is logged and skips only that product.
                    try
                    {
                        VvoxDriver driver = new VvoxDriver(uri);
                        foreach (VvoxSpeaker speaker in driver.GetSpeakers())
                        {
                            foreach (VvoxStyle style in speaker.Styles)
                            {
                                // Joins speaker and style with full-width parentheses, so speaker
                                // A with style B gives "A（B）", which is the AvatorName the fixed
                                // list must match.
                                string name = $"{speaker.Name}（{style.Name}）";
                                // Without a fixed entry the CID is the product base plus the style
                                // ID, so VOICEVOX base 50000 with style 3 gives 50003. A later
                                // style or product with the same CID replaces the earlier one in
                                // found.
                                int cid = FixedCid(avator2driver, prodname, name) ?? CidBases[boot.Key] + style.Id;
                                found[cid] = new Avator()
                                {
                                    View = new AvatorViewEntry() { cid = cid, AvatorName = name, ProdName = prodname, Platform = driver.BaseUri },
                                    CidBase = CidBases[boot.Key],
                                    Driver = driver,
                                    StyleId = style.Id
                                };
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        ScanLog($"{prodname} : not found ({uri}) {e.Message}");
                    }
                }

                // 旧CIDの別名
                List<AvatorViewEntry> list = found.Values.Select(v => v.View).ToList();
                // Each old-to-new pair whose target was found, and whose old CID is not itself a
                // live avatar, adds an alias row copied from the target. Aliases go only into the
                // list, not into Avators, so a lookup by an old CID depends on ConvertCid.
                foreach (KeyValuePair<int, int> map in CidMapper.Map)
                {
                    if (map.Key != map.Value && found.ContainsKey(map.Value) && !found.ContainsKey(map.Key))
                    {
                        AvatorViewEntry ave = found[map.Value].View;
                        list.Add(new AvatorViewEntry() { cid = map.Key, AvatorName = ave.AvatorName, ProdName = ave.ProdName, Platform = ave.Platform, IsAlias = true });
                    }
                }

                // Both collections are replaced together, so readers never pair a list from one
                // scan with a table from another.
                lock (ListLock)
                {
                    Avators = found;
                    AvatorList = list;
                }
            }
        }

        private void ScanLog(string message)
        {
            Log(0, message);
            AddDrvLog(message);
        }

        // アバター固定CIDリストにあればそのCID
        private static int? FixedCid(Dictionary<string, ScProdAvator2Driver[]> avator2driver, string prodname, string avatorname)
        {
            // A null list counts as empty. Entries are tried in dictionary order, and the first
            // whose array holds the title and avatar pair and whose key parses as an integer wins.
            foreach (KeyValuePair<string, ScProdAvator2Driver[]> entry in avator2driver ?? new Dictionary<string, ScProdAvator2Driver[]>())
            {
                int cid;
                if (entry.Value.Any(v => v.Title == prodname && v.AvatorName == avatorname) && int.TryParse(entry.Key, out cid))
                {
                    return cid;
                }
            }
            return null;
        }

        public List<AvatorViewEntry> GetAvatorList()
        {
            lock (ListLock)
            {
                return new List<AvatorViewEntry>(AvatorList);
            }
        }

        // 旧CIDも受け付けてアバターを返す。なければnull
        internal Avator FindAvator(int cid)
        {
            cid = CidMapper.ConvertCid(cid);
            lock (ListLock)
            {
                // The conversion runs before the lock, and the lookup itself sees the table of the
                // latest completed scan.
                return Avators.ContainsKey(cid) ? Avators[cid] : null;
            }
        }

        /// <summary>
        /// アバターのパラメタ(グループ → パラメタ → min, max, step, value)
        /// </summary>
        public Dictionary<string, Dictionary<string, Dictionary<string, decimal>>> GetDefaultParams2(int cid)
        {
            Dictionary<string, Dictionary<string, Dictionary<string, decimal>>> result = new Dictionary<string, Dictionary<string, Dictionary<string, decimal>>>();
            // An unknown CID gives an empty result, not an error. Every found avatar gets the same
            // six effect entries, for example speed with min 0.50, max 2.00, step 0.01 and value
            // 1.00, plus an empty emotion group.
            if (FindAvator(cid) == null)
            {
                return result;
            }

            result["effect"] = VvoxDriver.EffectParams.ToDictionary(v => v.Key, v => new Dictionary<string, decimal>()
            {
                { "min", v.Value.Item2 },
                { "max", v.Value.Item3 },
                { "step", v.Value.Item4 },
                { "value", v.Value.Item5 }
            });
            result["emotion"] = new Dictionary<string, Dictionary<string, decimal>>();
            return result;
        }

        public void MMDeviceSearch()
        {
            // Refreshes both cached values from Sound and leaves any configured device names
            // unchanged.
            DeviceNames = Sound.GetDeviceNames();
            DefaultDeviceName = Sound.GetDefaultDeviceName();
        }

        public string[] GetMMDeviceNames()
        {
            return DeviceNames;
        }

        public string GetMMDeviceDefaultName()
        {
            return DefaultDeviceName;
        }

        public void SetMMDeviceCapture(bool flag)
        {
            UseCapture = flag;
        }

        public void SetMMDeviceCaptureDev(string name)
        {
            CaptureDevice = name;
        }

        public void MMDTrimSilentData(bool flag)
        {
            TrimSilent = flag;
        }

        public void MMDUse16bitWav(bool flag)
        {
            Use16bitWav = flag;
        }

        public void MMDDelayCaptureStop(bool flag)
        {
            DelayCaptureStop = flag;
        }

        public void MMDDelayCaptureStopTime(int msec)
        {
            DelayCaptureStopTime = msec;
        }

        public void SetPlaydevice(int cidbase, string name)
        {
            lock (PlayDevices)
            {
                PlayDevices[cidbase] = name;
            }
        }

        /// <summary>
        /// 再生デバイス名一覧(番号 → 名前)
        /// </summary>
        public Dictionary<int, string> GetPlaydeviceList(int cidbase)
        {
            string[] names = DeviceNames;
            // Numbers the devices from 0 in cached order, so two devices give keys 0 and 1. The
            // local copy keeps one array even if MMDeviceSearch replaces it meanwhile.
            return Enumerable.Range(0, names.Length).ToDictionary(i => i, i => names[i]);
        }

        public void SetParamResetAfterPlay(bool flag)
        {
            ResetAfterPlay = flag;
        }

        // 製品の再生デバイス。未指定なら既定のデバイス
        private string PlayDeviceOf(Avator avator)
        {
            lock (PlayDevices)
            {
                // A missing or null entry falls back to the cached default name, which with the
                // NAudio devices is an empty string when no default output exists.
                return PlayDevices.ContainsKey(avator.CidBase) && PlayDevices[avator.CidBase] != null ? PlayDevices[avator.CidBase] : DefaultDeviceName;
            }
        }

        /// <summary>
        /// 発話キュー経由で再生する。再生したらtrue、キューから捨てられたらfalse
        /// </summary>
        internal bool Play(Avator avator, string text, Dictionary<string, decimal> effect)
        {
            // Blocks until the worker finishes this request or drops it, and a synthesis or
            // playback error is rethrown here.
            return Enqueue(avator, text, effect, false).Played;
        }

        /// <summary>
        /// WAVを作る。キャプチャしないときはドライバのWAVそのまま、するときは再生を録音する。
        /// キューから捨てられたらnull
        /// </summary>
        internal byte[] Save(Avator avator, string text, Dictionary<string, decimal> effect)
        {
            // Without capture the WAV is made on the calling thread and bypasses the queue. It
            // therefore neither waits for playback nor can be dropped by ResetAfterPlay.
            if (!UseCapture)
            {
                return avator.Driver.Synthesis(avator.StyleId, text, effect);
            }
            return Enqueue(avator, text, effect, true).Wav;
        }

        private SpeechRequest Enqueue(Avator avator, string text, Dictionary<string, decimal> effect, bool capture)
        {
            SpeechRequest req = new SpeechRequest() { Avator = avator, Text = text, Effect = effect, Capture = capture };
            // After Close has called CompleteAdding, Add throws InvalidOperationException instead
            // of queuing.
            SpeechQueue.Add(req);
            // There is no timeout, so the caller waits as long as the worker takes to synthesize
            // and play everything queued ahead of it.
            req.Finished.Wait();
            if (req.Error != null)
            {
                throw req.Error;
            }
            return req;
        }

        private void SpeechWorker()
        {
            // One consumer thread serves requests in arrival order, so only one is spoken at a
            // time. The loop ends once CompleteAdding has been called and the queue is empty.
            foreach (SpeechRequest req in SpeechQueue.GetConsumingEnumerable())
            {
                try
                {
                    byte[] wav = req.Avator.Driver.Synthesis(req.Avator.StyleId, req.Text, req.Effect);
                    string device = PlayDeviceOf(req.Avator);
                    if (req.Capture)
                    {
                        // Recording starts before playback so the start of the sound is captured.
                        // Play returns only after playback stops, and the optional sleep keeps
                        // recording a little longer for the tail.
                        ISoundRecorder recorder = Sound.StartRecording(CaptureDevice);
                        Sound.Play(device, wav);
                        if (DelayCaptureStop)
                        {
                            Thread.Sleep(DelayCaptureStopTime);
                        }
                        req.Wav = ConvertCaptured(recorder.Stop());
                    }
                    else
                    {
                        Sound.Play(device, wav);
                    }
                    req.Played = true;
                }
                catch (Exception e)
                {
                    req.Error = e;
                    AddDrvLog($"{req.Avator.View.cid} : {e.Message}");
                }
                // This is set outside the try, so the caller is released on success and on failure
                // alike.
                req.Finished.Set();

                // 再生後に待っている発話を捨てる
                if (ResetAfterPlay)
                {
                    SpeechRequest dropped;
                    // Dropped requests are released with Played false and Wav null, which Play and
                    // Save return as false and null. This also runs after a failed request.
                    while (SpeechQueue.TryTake(out dropped))
                    {
                        dropped.Finished.Set();
                    }
                }
            }
        }

        /// <summary>
        /// 録音したWAVの前後の無音を除き、16bit PCM か 32bit float のWAVにする
        /// </summary>
        private byte[] ConvertCaptured(byte[] captured)
        {
            float[] samples;
            WaveFormat format;
            using (WaveFileReader reader = new WaveFileReader(new MemoryStream(captured)))
            {
                ISampleProvider provider = reader.ToSampleProvider();
                format = provider.WaveFormat;
                List<float> all = new List<float>();
                // Reads one second of samples per pass, so 48000 Hz stereo gives a 96000-float
                // buffer. All samples end up as floats in one array.
                float[] buffer = new float[format.SampleRate * format.Channels];
                int count;
                while ((count = provider.Read(buffer, 0, buffer.Length)) > 0)
                {
                    all.AddRange(buffer.Take(count));
                }
                samples = all.ToArray();
            }

            int channels = format.Channels;
            int start = 0;
            // Works in frames of one sample per channel, with end exclusive, so 9600 stereo
            // samples give frames 0 to 4799.
            int end = samples.Length / channels;
            if (TrimSilent)
            {
                // A frame counts as silent only when every channel is below SilentLevel.
                // All-silent audio leaves start equal to end and yields a WAV with no samples.
                while (start < end && FrameIsSilent(samples, start, channels))
                {
                    start++;
                }
                while (end > start && FrameIsSilent(samples, end - 1, channels))
                {
                    end--;
                }
            }

            // The recording's sample rate and channel count are kept, and only the sample encoding
            // changes.
            WaveFormat outformat = Use16bitWav ? new WaveFormat(format.SampleRate, 16, channels) : WaveFormat.CreateIeeeFloatWaveFormat(format.SampleRate, channels);
            MemoryStream ms = new MemoryStream();
            using (WaveFileWriter writer = new WaveFileWriter(ms, outformat))
            {
                // Offset and count are in samples, so frames are multiplied by channels: start 100
                // and end 4900 in stereo write 9600 samples from index 200.
                writer.WriteSamples(samples, start * channels, (end - start) * channels);
            }
            return ms.ToArray();
        }

        private static bool FrameIsSilent(float[] samples, int frame, int channels)
        {
            for (int i = 0; i < channels; i++)
            {
                if (Math.Abs(samples[frame * channels + i]) >= SilentLevel)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// HTTPサービスの自動起動を別スレッドで知らせる
        /// </summary>
        public void BootHttpService()
        {
            // Task.Run returns at once and runs the handlers on a thread-pool thread, unlike the
            // other events, which run on the caller's thread.
            Task.Run(() => OnBootHttpService?.Invoke());
        }

        internal void ProductScan()
        {
            OnProductScan?.Invoke();
        }

        internal void ShutdownService()
        {
            OnShutdownService?.Invoke();
        }

        internal void Message(string message)
        {
            Log(0, message);
        }

        /// <summary>
        /// HTTPサービス開始。パラメタは アドレス, ポート, 作業フォルダ, ユーザID, パスワード,
        /// Access-Control-Allow-Origin, Access-Control-Allow-Headers, ドキュメントルート, 一意名("True"/"False")
        /// </summary>
        public void WebGateOpen(string[] param, bool logview)
        {
            // Any running service is closed first. Gate is set only after Open succeeds, so after
            // a failure Gate stays null and the error goes to OnMessage.
            WebGateClose();
            WebGate gate = new WebGate(this, param, logview);
            try
            {
                gate.Open();
                Gate = gate;
            }
            catch (Exception e)
            {
                Log(0, $"HTTP service failed: {e.Message}");
            }
        }

        public void WebGateClose()
        {
            // Gate is cleared before Close is called, so a second call finds null and does
            // nothing.
            WebGate gate = Gate;
            Gate = null;
            gate?.Close();
        }

        public void Close()
        {
            WebGateClose();
            // Lets the worker finish what is already queued and then leave its loop. Later Play or
            // capturing Save calls throw.
            SpeechQueue.CompleteAdding();
        }
    }
}
