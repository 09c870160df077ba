/*
 * Serves an HTTP API and static files over HttpListener, passing voice and avator requests to an
 * APIBridge. Open starts the listener and a background thread that accepts each connection and
 * hands it to the thread pool. There, Serve adds CORS headers, answers OPTIONS preflights, checks
 * Basic authentication when a user id is set, and routes on the method plus the first path
 * segment. PLAY and SAVE go through Speak, and any other GET falls through to StaticFile under the
 * document root. Each route ends by calling Answer, which writes the body and closes the response;
 * Close stops the listener, which ends the accept loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using ScApplicationBus;

namespace ScFunctions
{
    /// <summary>
    /// HTTPサービス(HttpListener)
    /// </summary>
    internal class WebGate
    {
        /// <summary>
        /// PLAY, SAVE の要求ボディ
        /// </summary>
        [DataContract]
        public class SpeakBody
        {
            /// <summary>
            /// Bound to the JSON key text; Speak answers 400 when it is missing or empty.
            /// </summary>
            [DataMember(Name = "text")]
            public string Text { get; set; }

            /// <summary>
            /// Read as a plain JSON object of name to number because Speak's serializer uses
            /// UseSimpleDictionaryFormat; it is null when the key is absent and is passed unchanged
            /// to Bridge.Play or Bridge.Save.
            /// </summary>
            [DataMember(Name = "effect")]
            public Dictionary<string, decimal> Effect { get; set; }

            [DataMember(Name = "emotion")]
            public Dictionary<string, decimal> Emotion { get; set; }
        }

        /// <summary>
        /// Content types keyed by lower-case file extension for StaticFile; an extension not listed
        /// is sent as application/octet-stream.
        /// </summary>
        private static readonly Dictionary<string, string> MimeTypes = new Dictionary<string, string>()
        {
            { ".html", "text/html; charset=utf-8" },
            { ".htm", "text/html; charset=utf-8" },
            { ".js", "text/javascript; charset=utf-8" },
            { ".css", "text/css; charset=utf-8" },
            { ".json", "application/json; charset=utf-8" },
            { ".txt", "text/plain; charset=utf-8" },
            { ".png", "image/png" },
            { ".ico", "image/x-icon" },
            { ".wav", "audio/wav" },
        };

        private readonly APIBridge Bridge;
        private readonly HttpListener Listener = new HttpListener();
        private readonly string Prefix;
        private readonly string WorkDir;
        /// <summary>
        /// An empty UserId turns Basic authentication off in Serve; otherwise every request except
        /// OPTIONS must carry exactly UserId:Password.
        /// </summary>
        private readonly string UserId;
        private readonly string Password;
        private readonly string AllowOrigin;
        private readonly string AllowHeaders;
        private readonly string DocRoot;
        private readonly bool UniqueName;
        private readonly bool LogView;

        public WebGate(APIBridge bridge, string[] param, bool logview)
        {
            Bridge = bridge;
            Prefix = $"http://{param[0]}:{param[1]}/";
            // 相対パスはプログラムのフォルダから
            WorkDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, param[2]);
            UserId = param[3];
            Password = param[4];
            AllowOrigin = param[5];
            AllowHeaders = param[6];
            // Made absolute and stripped of a trailing separator so StaticFile can test
            // containment by string prefix; an absolute param[7] replaces the program folder, as
            // Path.Combine does.
            DocRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, param[7])).TrimEnd(Path.DirectorySeparatorChar);
            // Only the exact string True turns unique names on; true or any other value leaves
            // them off.
            UniqueName = param[8] == "True";
            LogView = logview;
        }

        public void Open()
        {
            Listener.Prefixes.Add(Prefix);
            Listener.Start();

            // The accept loop runs on its own background thread, so Open returns at once and the
            // thread does not keep the process alive; each context is served on the thread pool,
            // so several requests may reach Bridge at the same time.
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
                catch (Exception)
                {
                    // 停止
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public void Close()
        {
            try
            {
                // Stopping makes the accept thread's pending GetContext throw, which ends its
                // loop.
                Listener.Stop();
                Listener.Close();
            }
            catch (Exception)
            {
                // 停止済み
            }
        }

        private void Serve(HttpListenerContext context)
        {
            HttpListenerRequest req = context.Request;
            HttpListenerResponse res = context.Response;
            try
            {
                if (LogView)
                {
                    Bridge.Message($"HTTP {req.RemoteEndPoint} {req.HttpMethod} {req.RawUrl}");
                }
                // CORS headers go on every response, including errors and 401s, so a preflight,
                // which browsers send without credentials, is answered before authentication.
                res.AddHeader("Access-Control-Allow-Origin", AllowOrigin);
                res.AddHeader("Access-Control-Allow-Headers", AllowHeaders);

                if (req.HttpMethod == "OPTIONS")
                {
                    // The cast selects the byte[] overload; a null body sends only the status and
                    // headers.
                    Answer(res, 200, null, (byte[])null);
                    return;
                }

                if (UserId != "" && !Authorized(req))
                {
                    res.AddHeader("WWW-Authenticate", "Basic realm=\"AssistantSeika\"");
                    Answer(res, 401, "text/plain", "unauthorized");
                    return;
                }

                // Slashes are trimmed before splitting, so /avator/3/ gives [avator, 3] and /
                // gives one empty segment that routes to StaticFile; the segment is upper-cased so
                // routes match in any case, while the method must match exactly.
                string[] path = req.Url.AbsolutePath.Trim('/').Split('/');
                string route = $"{req.HttpMethod} {path[0].ToUpperInvariant()}";

                // Each API route also checks the segment count, so GET /version/x matches no route
                // and, being a GET, is tried as a static file.
                if (route == "GET VERSION" && path.Length == 1)
                {
                    Answer(res, 200, "text/plain", Bridge.Version);
                }
                else if (route == "GET AVATOR" && path.Length == 1)
                {
                    Answer(res, 200, "application/json", ToJson(Bridge.GetAvatorList()));
                }
                else if (route == "GET AVATOR" && path.Length == 2)
                {
                    int cid;
                    // 知らないCIDには空のパラメタが返る
                    Dictionary<string, Dictionary<string, Dictionary<string, decimal>>> param = int.TryParse(path[1], out cid) ? Bridge.GetDefaultParams2(cid) : null;
                    // A non-numeric cid yields null and an unknown one an empty dictionary; both
                    // give 404 here, whereas Speak answers 400 for a non-numeric cid.
                    if (param == null || param.Count == 0)
                    {
                        Answer(res, 404, "text/plain", "unknown cid");
                        return;
                    }
                    Answer(res, 200, "application/json", ToJson(param));
                }
                else if ((route == "POST PLAY" || route == "POST SAVE") && path.Length == 2)
                {
                    // The verb is passed upper-cased so Speak can compare it with PLAY; path[1] is
                    // the cid text, parsed there.
                    Speak(req, res, path[0].ToUpperInvariant(), path[1]);
                }
                else if (route == "POST SCAN" && path.Length == 1)
                {
                    // ハンドラはスキャンが終わってから戻る
                    Bridge.ProductScan();
                    Answer(res, 200, "application/json", ToJson(Bridge.GetAvatorList()));
                }
                else if (route == "POST SHUTDOWN" && path.Length == 1)
                {
                    // The reply is written and closed before shutdown begins, so the client
                    // receives 200 even though the service then stops.
                    Answer(res, 200, "text/plain", "shutdown");
                    Bridge.ShutdownService();
                }
                else if (req.HttpMethod == "GET")
                {
                    StaticFile(req, res);
                }
                else
                {
                    Answer(res, 404, "text/plain", "not found");
                }
            }
            catch (Exception e)
            {
                try
                {
                    // The exception message goes to the client as the text of a 500.
                    Answer(res, 500, "text/plain", e.Message);
                }
                catch (Exception)
                {
                    // 応答済み
                }
            }
        }

        /// <summary>
        /// Accepts only the scheme spelt Basic; the rest is Base64-decoded as UTF-8 and compared
        /// whole, so user u with password p:q needs u:p:q, because nothing is split on the colon.
        /// Invalid Base64 counts as unauthorized instead of becoming a 500.
        /// </summary>
        private bool Authorized(HttpListenerRequest req)
        {
            string auth = req.Headers["Authorization"];
            if (auth == null || !auth.StartsWith("Basic "))
            {
                return false;
            }
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6).Trim())) == $"{UserId}:{Password}";
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Checks run in order: cid format (400), known avator (404), JSON body (400), non-empty
        /// text (400), so a bad cid is reported before the body is read. PLAY answers 200 with
        /// played or dropped from Bridge.Play's result.
        /// </summary>
        private void Speak(HttpListenerRequest req, HttpListenerResponse res, string verb, string cidstr)
        {
            int cid;
            if (!int.TryParse(cidstr, out cid))
            {
                Answer(res, 400, "text/plain", "bad cid");
                return;
            }
            APIBridge.Avator avator = Bridge.FindAvator(cid);
            if (avator == null)
            {
                Answer(res, 404, "text/plain", "unknown cid");
                return;
            }

            SpeakBody body;
            try
            {
                // UseSimpleDictionaryFormat lets effect and emotion be plain objects such as
                // {"name": 1.2} instead of arrays of key/value pairs.
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(SpeakBody), new DataContractJsonSerializerSettings() { UseSimpleDictionaryFormat = true });
                body = (SpeakBody)ser.ReadObject(req.InputStream);
            }
            catch (Exception)
            {
                Answer(res, 400, "text/plain", "bad json");
                return;
            }
            // body is null when the request body is the JSON literal null.
            if (body == null || string.IsNullOrEmpty(body.Text))
            {
                Answer(res, 400, "text/plain", "no text");
                return;
            }

            if (verb == "PLAY")
            {
                bool played = Bridge.Play(avator, body.Text, body.Effect);
                Answer(res, 200, "application/json", played ? "{\"result\":\"played\"}" : "{\"result\":\"dropped\"}");
                return;
            }

            byte[] wav = Bridge.Save(avator, body.Text, body.Effect);
            // A null WAV from Save is answered with 409; otherwise the bytes are written to
            // WorkDir and also sent back.
            if (wav == null)
            {
                Answer(res, 409, "text/plain", "dropped");
                return;
            }
            // The folder is created on demand; CreateDirectory does nothing if it already exists.
            Directory.CreateDirectory(WorkDir);
            // Without unique names each save for a cid replaces <cid>.wav; with them, cid 5 gives
            // 5_ followed by the local time to the millisecond and 32 hex digits, then .wav.
            string filename = UniqueName ? $"{cid}_{DateTime.Now:yyyyMMddHHmmssfff}_{Guid.NewGuid():N}.wav" : $"{cid}.wav";
            File.WriteAllBytes(Path.Combine(WorkDir, filename), wav);
            Answer(res, 200, "audio/wav", wav);
        }

        private void StaticFile(HttpListenerRequest req, HttpListenerResponse res)
        {
            // The URL path is unescaped, made relative and resolved against DocRoot; GetFullPath
            // collapses .. segments, so /a/../../x resolves above DocRoot.
            string local = Path.GetFullPath(Path.Combine(DocRoot, Uri.UnescapeDataString(req.Url.AbsolutePath).TrimStart('/')));
            // Paths resolving outside DocRoot get 404; appending the separator keeps a sibling
            // folder whose name merely starts with DocRoot's name from passing.
            if (local != DocRoot && !local.StartsWith(DocRoot + Path.DirectorySeparatorChar))
            {
                Answer(res, 404, "text/plain", "not found");
                return;
            }
            if (Directory.Exists(local))
            {
                // A folder URL without a trailing slash is redirected to the slash form so
                // relative links in its index.html resolve inside the folder; Redirect sets 302
                // and Answer then overrides it with 301.
                if (!req.Url.AbsolutePath.EndsWith("/"))
                {
                    res.Redirect(req.Url.AbsolutePath + "/");
                    Answer(res, 301, null, (byte[])null);
                    return;
                }
                // A folder URL with a slash serves its index.html, or 404 if there is none.
                local = Path.Combine(local, "index.html");
            }
            if (!File.Exists(local))
            {
                Answer(res, 404, "text/plain", "not found");
                return;
            }
            // Lower-casing makes .PNG map like .png.
            string ext = Path.GetExtension(local).ToLowerInvariant();
            Answer(res, 200, MimeTypes.ContainsKey(ext) ? MimeTypes[ext] : "application/octet-stream", File.ReadAllBytes(local));
        }

        private static byte[] ToJson<T>(T obj)
        {
            // Uses the same simple dictionary format as request bodies, so nested dictionaries
            // come out as JSON objects keyed by name.
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T), new DataContractJsonSerializerSettings() { UseSimpleDictionaryFormat = true });
            MemoryStream ms = new MemoryStream();
            ser.WriteObject(ms, obj);
            return ms.ToArray();
        }

        private static void Answer(HttpListenerResponse res, int status, string contentType, string text)
        {
            // Appends the UTF-8 charset, so callers pass a bare type such as text/plain.
            Answer(res, status, contentType + "; charset=utf-8", Encoding.UTF8.GetBytes(text));
        }

        private static void Answer(HttpListenerResponse res, int status, string contentType, byte[] body)
        {
            // Status and headers are set before the first write; Close ends the response, so
            // Answer must be the last use of it. With a null body no content type or length is
            // set.
            res.StatusCode = status;
            if (body != null)
            {
                res.ContentType = contentType;
                res.ContentLength64 = body.Length;
                res.OutputStream.Write(body, 0, body.Length);
            }
            res.Close();
        }
    }
}
