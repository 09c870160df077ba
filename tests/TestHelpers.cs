/*
 * Shared test plumbing: free loopback ports, an HTTP client that returns error responses instead
 * of throwing, a small static file server, temporary folders, and EngineFixture. EngineFixture
 * starts two EngineStub engines on free ports, builds an APIBridge over StubSoundDevices and scans
 * with a fixed set of ticked products. Tests create the fixture in a using block so that Dispose
 * closes the bridge before the engines stop. The assembly attribute turns off parallel test runs,
 * because the tests share Settings.Default, the UriManage instance and loopback ports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AssistantSeika;
using ScApplicationBus;
using ScDriver;
using ScFunctions;
using SoundDevicesStub;
using VoicevoxEngineStub;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AssistantSeika.Tests
{
    internal static class TestHelpers
    {
        /// <summary>
        /// Binding port 0 makes the OS pick an unused loopback port; the port is read and then
        /// released for the caller to bind.
        /// </summary>
        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// HTTP request; returns status, headers and body
        /// </summary>
        public static (int status, WebHeaderCollection headers, byte[] body) Request(string method, string url, string body = null, string user = null, string password = null)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = method;
            // Redirects are not followed, so a test can see a 301 itself.
            req.AllowAutoRedirect = false;
            req.Timeout = 30000;
            if (user != null)
            {
                // Basic authentication is the base64 of user:password in UTF-8; a null password
                // becomes an empty string through interpolation.
                req.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{user}:{password}"));
            }
            if (body != null)
            {
                byte[] data = Encoding.UTF8.GetBytes(body);
                req.ContentType = "application/json";
                using (Stream s = req.GetRequestStream()) { s.Write(data, 0, data.Length); }
            }
            else if (method == "POST")
            {
                // A POST without a body still sends a Content-Length header, set to 0.
                req.ContentLength = 0;
            }
            HttpWebResponse res;
            try { res = (HttpWebResponse)req.GetResponse(); }
            catch (WebException e) when (e.Response != null) { res = (HttpWebResponse)e.Response; }
            using (res)
            using (MemoryStream ms = new MemoryStream())
            {
                res.GetResponseStream().CopyTo(ms);
                return ((int)res.StatusCode, res.Headers, ms.ToArray());
            }
        }

        /// <summary>
        /// A serving folder on 127.0.0.1 (what any static file server does)
        /// </summary>
        public class StaticServer : IDisposable
        {
            private readonly HttpListener Listener = new HttpListener();
            public readonly string Root;
            public readonly string Url;
            /// <summary>
            /// The Authorization header of each request in arrival order, or null when a request
            /// has none; the listener thread fills it.
            /// </summary>
            public readonly List<string> Authorizations = new List<string>();

            public StaticServer(string root)
            {
                Root = root;
                Url = $"http://127.0.0.1:{FreePort()}";
                Listener.Prefixes.Add(Url + "/");
                Listener.Start();
                // One background thread serves requests one at a time; GetContext throws once
                // Dispose closes the listener, which ends the loop, and IsBackground keeps the
                // thread from holding the process open.
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            HttpListenerContext c = Listener.GetContext();
                            Authorizations.Add(c.Request.Headers["Authorization"]);
                            // The URL path, without its leading slash, is joined to Root; a
                            // missing file gives a 404 with an empty body.
                            string file = Path.Combine(Root, c.Request.Url.AbsolutePath.TrimStart('/'));
                            byte[] data = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
                            c.Response.StatusCode = File.Exists(file) ? 200 : 404;
                            c.Response.ContentLength64 = data.Length;
                            c.Response.OutputStream.Write(data, 0, data.Length);
                            c.Response.Close();
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
            }

            public void Dispose() => Listener.Close();
        }

        /// <summary>
        /// Each call creates a new, empty folder under the temp path with a GUID name; nothing here
        /// deletes it.
        /// </summary>
        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "seika-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    /// <summary>
    /// Two engine stand-ins (VOICEVOX and SHAREVOX), the sound device stand-in and a scanned
    /// APIBridge, joined as the window joins them.
    /// </summary>
    public class EngineFixture : IDisposable
    {
        public readonly EngineStub Voicevox;
        public readonly EngineStub Sharevox;
        public readonly string VoicevoxUri;
        public readonly string SharevoxUri;
        /// <summary>
        /// A port on which nothing listens; it is given to API_LMROID so that this product fails
        /// its scan.
        /// </summary>
        public readonly string DownUri = $"http://127.0.0.1:{TestHelpers.FreePort()}";
        public readonly StubSoundDevices Sound = new StubSoundDevices();
        public readonly APIBridge Bridge;
        public readonly List<string> Messages = new List<string>();

        // the fix list and the cid map as Window_Initialized hands them on
        public Dictionary<string, ScProdAvator2Driver[]> FixList = new Dictionary<string, ScProdAvator2Driver[]>()
        {
            { "50100", new[] { new ScProdAvator2Driver(0, "VOICEVOX", "スタブ花子（ノーマル）", 0, 0) } },
        };
        /// <summary>
        /// Maps an old cid to its current cid.
        /// </summary>
        public Dictionary<int, int> CidMap = new Dictionary<int, int>() { { 40000, 50000 }, { 40001, 20000 } };

        public EngineFixture() : this(null, null)
        {
        }

        public EngineFixture(Dictionary<string, ScProdAvator2Driver[]> fixlist, Dictionary<int, int> cidmap)
        {
            // Null arguments keep the field defaults, so the parameterless constructor gives the
            // standard setup.
            FixList = fixlist ?? FixList;
            CidMap = cidmap ?? CidMap;

            int voicevoxPort = TestHelpers.FreePort();
            Voicevox = new EngineStub(voicevoxPort);
            Voicevox.Start();
            int sharevoxPort = TestHelpers.FreePort();
            Sharevox = new EngineStub(sharevoxPort);
            Sharevox.Start();
            VoicevoxUri = $"http://127.0.0.1:{voicevoxPort}";
            SharevoxUri = $"http://127.0.0.1:{sharevoxPort}";

            // The bridge receives the same FixList and CidMap objects that the fixture exposes.
            Bridge = new APIBridge("test-version", FixList, CidMap, Sound);
            Bridge.OnMessage += e => { lock (Messages) { Messages.Add(e.message); } };
            // The initial tick set is the two reachable engines plus V2_64 and API_LMROID, which
            // cannot be reached; the scan tests expect exactly two driver messages from it.
            Scan(EnumScDriver.API_VOICEVOX, EnumScDriver.API_SHAREVOX, EnumScDriver.V2_64, EnumScDriver.API_LMROID);
        }

        /// <summary>
        /// Unticks every catalogue product not in boot, points the three family URIs at the
        /// fixture's endpoints and rescans; each call replaces the bridge's avatar list.
        /// </summary>
        public void Scan(params EnumScDriver[] boot)
        {
            foreach (EnumScDriver prod in new ProductOptions().ProductCheckStatus.Keys)
            {
                Bridge.SetBootDevice(prod, Array.IndexOf(boot, prod) >= 0);
            }
            Bridge.SetVoicevoxFamilyUri(EnumScDriver.API_VOICEVOX, VoicevoxUri);
            Bridge.SetVoicevoxFamilyUri(EnumScDriver.API_SHAREVOX, SharevoxUri);
            Bridge.SetVoicevoxFamilyUri(EnumScDriver.API_LMROID, DownUri);
            Bridge.ScanDevice(FixList);
        }

        public void Dispose()
        {
            // The bridge is closed first, while the engines are still running.
            Bridge.Close();
            Voicevox.Stop();
            Sharevox.Stop();
        }
    }
}
