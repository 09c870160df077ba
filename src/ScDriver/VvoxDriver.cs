/*
 * Talks to a VOICEVOX-compatible engine over HTTP with WebClient. GetSpeakers reads GET /speakers
 * into speaker and style objects. Synthesis posts text to /audio_query, edits the returned query
 * and posts it to /synthesis to get WAV bytes. The query is handled as XML through the JSON-to-XML
 * mapping, so fields not modelled here are sent back unchanged. EffectParams is shared static data
 * that the bridge also reports as each avatar's parameter ranges.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace ScDriver.VvoxBase
{
    /// <summary>
    /// VOICEVOX互換エンジンのHTTP APIを使うドライバ
    /// </summary>
    public class VvoxDriver
    {
        // エンジンのURI(末尾スラッシュなし)
        public string BaseUri { get; private set; }

        /// <summary>
        /// パラメタ名 → audio_query の項目名, 最小, 最大, 刻み, 既定値
        /// </summary>
        public static readonly Dictionary<string, Tuple<string, decimal, decimal, decimal, decimal>> EffectParams = new Dictionary<string, Tuple<string, decimal, decimal, decimal, decimal>>()
        {
            { "speed",       Tuple.Create("speedScale",        0.50m, 2.00m, 0.01m, 1.00m) },
            { "pitch",       Tuple.Create("pitchScale",       -0.15m, 0.15m, 0.01m, 0.00m) },
            { "intonation",  Tuple.Create("intonationScale",   0.00m, 2.00m, 0.01m, 1.00m) },
            { "volume",      Tuple.Create("volumeScale",       0.00m, 2.00m, 0.01m, 1.00m) },
            { "prephoneme",  Tuple.Create("prePhonemeLength",  0.00m, 1.50m, 0.01m, 0.10m) },
            { "postphoneme", Tuple.Create("postPhonemeLength", 0.00m, 1.50m, 0.01m, 0.10m) },
        };

        public VvoxDriver(string uri)
        {
            // Trimming the trailing slash lets paths be appended with a leading slash, so a URI
            // with or without a final slash gives the same requests.
            BaseUri = uri.TrimEnd('/');
        }

        /// <summary>
        /// GET /speakers
        /// </summary>
        public List<VvoxSpeaker> GetSpeakers()
        {
            using (WebClient wc = new WebClient())
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(List<VvoxSpeaker>));
                return (List<VvoxSpeaker>)ser.ReadObject(new MemoryStream(wc.DownloadData(BaseUri + "/speakers")));
            }
        }

        /// <summary>
        /// POST /audio_query して、効果パラメタを反映したクエリで POST /synthesis する。WAVを返す
        /// </summary>
        public byte[] Synthesis(int styleid, string text, Dictionary<string, decimal> effect)
        {
            using (WebClient wc = new WebClient())
            {
                // The text is percent-escaped into the query string, the POST body is empty, and
                // the style ID goes in the speaker parameter.
                byte[] query = wc.UploadData(string.Format("{0}/audio_query?text={1}&speaker={2}", BaseUri, Uri.EscapeDataString(text), styleid), "POST", new byte[0]);

                // 知らない項目もそのまま送り返せるようにXMLとして扱う
                XElement root = XElement.Load(JsonReaderWriterFactory.CreateJsonReader(query, XmlDictionaryReaderQuotas.Max));
                foreach (KeyValuePair<string, Tuple<string, decimal, decimal, decimal, decimal>> param in EffectParams)
                {
                    // A null effect map or a missing key leaves that field as the engine returned
                    // it, and keys not listed in EffectParams are never read.
                    if (effect == null || !effect.ContainsKey(param.Key))
                    {
                        continue;
                    }
                    XElement el = root.Element(param.Value.Item1);
                    if (el == null)
                    {
                        // The type attribute makes the JSON writer emit a number rather than a
                        // string for a field the engine left out.
                        el = new XElement(param.Value.Item1, new XAttribute("type", "number"));
                        root.Add(el);
                    }
                    // Invariant culture keeps the decimal point a dot under any locale, so speed
                    // 1.2 becomes speedScale 1.2, never "1,2". The value is written as given,
                    // without checking min or max.
                    el.Value = effect[param.Key].ToString(CultureInfo.InvariantCulture);
                }

                // The JSON writer must be disposed, which flushes it, before ms.ToArray reads the
                // request body.
                MemoryStream ms = new MemoryStream();
                using (XmlDictionaryWriter writer = JsonReaderWriterFactory.CreateJsonWriter(ms, Encoding.UTF8, false))
                {
                    root.WriteTo(writer);
                }

                wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                return wc.UploadData(string.Format("{0}/synthesis?speaker={1}", BaseUri, styleid), "POST", ms.ToArray());
            }
        }
    }

    [DataContract]
    public class VvoxSpeaker
    {
        /// <summary>
        /// These names map the engine's lowercase JSON keys, and the serializer ignores other
        /// fields in each speaker object.
        /// </summary>
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "styles")]
        public List<VvoxStyle> Styles { get; set; }
    }

    [DataContract]
    public class VvoxStyle
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "id")]
        public int Id { get; set; }
    }
}
