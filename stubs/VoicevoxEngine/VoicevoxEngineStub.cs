// スタブ: VOICEVOX互換エンジンの代わり(テストと動作確認用)。
// 自前の小さな話者リストを持ち、audio_query はテキストから作り、synthesis はクエリから
// 1文字1音のトーンを合成する(長さは speedScale と音素長、高さは pitchScale と話者、大きさは volumeScale)。
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;

namespace VoicevoxEngineStub
{
    public class EngineStub
    {
        [DataContract]
        public class Speaker
        {
            [DataMember(Name = "name")] public string Name;
            [DataMember(Name = "speaker_uuid")] public string Uuid;
            [DataMember(Name = "styles")] public List<Style> Styles;
            [DataMember(Name = "version")] public string Version = "0.0.1";
        }

        [DataContract]
        public class Style
        {
            [DataMember(Name = "name")] public string Name;
            [DataMember(Name = "id")] public int Id;
        }

        [DataContract]
        public class Mora
        {
            [DataMember(Name = "text")] public string Text;
            [DataMember(Name = "vowel")] public string Vowel = "a";
            [DataMember(Name = "vowel_length")] public double VowelLength;
            [DataMember(Name = "pitch")] public double Pitch;
        }

        [DataContract]
        public class AccentPhrase
        {
            [DataMember(Name = "moras")] public List<Mora> Moras;
            [DataMember(Name = "accent")] public int Accent = 1;
        }

        [DataContract]
        public class AudioQuery
        {
            [DataMember(Name = "accent_phrases")] public List<AccentPhrase> AccentPhrases;
            [DataMember(Name = "speedScale")] public double SpeedScale = 1.0;
            [DataMember(Name = "pitchScale")] public double PitchScale = 0.0;
            [DataMember(Name = "intonationScale")] public double IntonationScale = 1.0;
            [DataMember(Name = "volumeScale")] public double VolumeScale = 1.0;
            [DataMember(Name = "prePhonemeLength")] public double PrePhonemeLength = 0.1;
            [DataMember(Name = "postPhonemeLength")] public double PostPhonemeLength = 0.1;
            [DataMember(Name = "outputSamplingRate")] public int OutputSamplingRate = 24000;
            [DataMember(Name = "outputStereo")] public bool OutputStereo = false;
            [DataMember(Name = "kana")] public string Kana;
        }

        // 1文字の長さ(秒)
        public const double MoraLength = 0.1;

        public static readonly List<Speaker> Speakers = new List<Speaker>()
        {
            new Speaker() { Name = "スタブ太郎", Uuid = "00000000-0000-0000-0000-000000000001",
                Styles = new List<Style>() { new Style() { Name = "ノーマル", Id = 0 }, new Style() { Name = "元気", Id = 1 } } },
            new Speaker() { Name = "スタブ花子", Uuid = "00000000-0000-0000-0000-000000000002",
                Styles = new List<Style>() { new Style() { Name = "ノーマル", Id = 2 } } },
        };

        private readonly HttpListener Listener = new HttpListener();

        public EngineStub(int port)
        {
            Listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public void Start()
        {
            Listener.Start();
            Thread thread = new Thread(() =>
            {
                try
                {
                    while (Listener.IsListening)
                    {
                        HttpListenerContext context = Listener.GetContext();
                        ThreadPool.QueueUserWorkItem(_ => Serve(context));
                    }
                }
                catch (Exception) { }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            Listener.Close();
        }

        private void Serve(HttpListenerContext context)
        {
            HttpListenerRequest req = context.Request;
            HttpListenerResponse res = context.Response;
            try
            {
                string route = $"{req.HttpMethod} {req.Url.AbsolutePath}";
                int speaker;
                // A missing or non-numeric speaker becomes 0 and is never checked against
                // Speakers, whereas the real engine requires speaker on both audio_query and
                // synthesis.
                int.TryParse(req.QueryString["speaker"], out speaker);
                if (route == "GET /speakers")
                {
                    Answer(res, 200, "application/json", ToJson(Speakers));
                }
                else if (route == "POST /audio_query" && req.QueryString["text"] != null)
                {
                    Answer(res, 200, "application/json", ToJson(MakeQuery(req.QueryString["text"])));
                }
                else if (route == "POST /synthesis")
                {
                    AudioQuery query = (AudioQuery)new DataContractJsonSerializer(typeof(AudioQuery)).ReadObject(req.InputStream);
                    Answer(res, 200, "audio/wav", Synthesis(query, speaker));
                }
                else
                {
                    Answer(res, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
                }
            }
            catch (Exception e)
            {
                try { Answer(res, 422, "text/plain", Encoding.UTF8.GetBytes(e.Message)); }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Kana gets the raw text, where the real engine fills it with its own reading notation,
        /// and every character, punctuation included, becomes one mora here.
        /// </summary>
        public static AudioQuery MakeQuery(string text)
        {
            return new AudioQuery()
            {
                Kana = text,
                AccentPhrases = new List<AccentPhrase>()
                {
                    new AccentPhrase() { Moras = text.Select(c => new Mora() { Text = c.ToString(), VowelLength = MoraLength, Pitch = 5.3 + (c % 5) * 0.1 }).ToList() }
                }
            };
        }

        /// <summary>
        /// 前後の無音と1文字1音のトーン。16bit PCM モノラル
        /// </summary>
        public static byte[] Synthesis(AudioQuery query, int speaker)
        {
            // outputStereo, intonationScale and accent are ignored, so the output is always 16-bit
            // mono, while the real engine writes stereo when outputStereo is true.
            int rate = query.OutputSamplingRate;
            double amplitude = Math.Min(1.0, 0.3 * query.VolumeScale);
            List<short> samples = new List<short>();
            samples.AddRange(new short[(int)(rate * query.PrePhonemeLength / query.SpeedScale)]);
            foreach (Mora mora in query.AccentPhrases.SelectMany(v => v.Moras))
            {
                double freq = (200 + 20 * speaker) * Math.Pow(2, query.PitchScale) * Math.Exp(mora.Pitch - 5.5);
                int count = (int)(rate * mora.VowelLength / query.SpeedScale);
                for (int i = 0; i < count; i++)
                {
                    samples.Add((short)(short.MaxValue * amplitude * Math.Sin(2 * Math.PI * freq * (i + 0.5) / rate)));
                }
            }
            samples.AddRange(new short[(int)(rate * query.PostPhonemeLength / query.SpeedScale)]);

            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("RIFF"));
            w.Write(36 + samples.Count * 2);
            w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16);
            w.Write((short)1);
            w.Write((short)1);
            w.Write(rate);
            w.Write(rate * 2);
            w.Write((short)2);
            w.Write((short)16);
            w.Write(Encoding.ASCII.GetBytes("data"));
            w.Write(samples.Count * 2);
            samples.ForEach(w.Write);
            w.Flush();
            return ms.ToArray();
        }

        private static byte[] ToJson<T>(T obj)
        {
            MemoryStream ms = new MemoryStream();
            new DataContractJsonSerializer(typeof(T)).WriteObject(ms, obj);
            return ms.ToArray();
        }

        private static void Answer(HttpListenerResponse res, int status, string contentType, byte[] body)
        {
            res.StatusCode = status;
            res.ContentType = contentType;
            res.ContentLength64 = body.Length;
            res.OutputStream.Write(body, 0, body.Length);
            res.Close();
        }
    }
}
