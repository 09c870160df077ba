/*
 * Exercises the HTTP gateway that APIBridge opens with WebGateOpen, using raw requests from
 * TestHelpers.Request on loopback ports. The tests cover Basic authentication and CORS headers,
 * and the VERSION, AVATOR, PLAY, SAVE, SCAN and SHUTDOWN routes. They also cover the reasons given
 * for bad input, the file names written to the work folder and pages served from the document
 * root. Further tests reopen and close the gateway on one port and check that OnBootHttpService is
 * raised on another thread. Each test opens its own gateway on a fresh port with a new work
 * folder, inside its own EngineFixture.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;
using static AssistantSeika.Tests.TestHelpers;

namespace AssistantSeika.Tests
{
    public class WebGateTests
    {
        private const string User = "seika";
        private const string Pass = "secret";

        /// <summary>
        /// Opens the gateway on a free port and a new work folder, and returns the base URL and the
        /// folder so tests can inspect saved files.
        /// </summary>
        private static (string url, string work) Open(EngineFixture f, bool unique, bool logview = false)
        {
            int port = FreePort();
            string work = TempDir();
            // the order ButtonHTTP_Click and BootHttpSrv use
            f.Bridge.WebGateOpen(new string[] { "127.0.0.1", port.ToString(), work, User, Pass, "*", "Content-Type, Authorization", "docroot", unique.ToString() }, logview);
            return ($"http://127.0.0.1:{port}", work);
        }

        private static string Text(byte[] body) => Encoding.UTF8.GetString(body);

        [Fact]
        public void RoutesAnswerWithAuthenticationAndCors()
        {
            using (EngineFixture f = new EngineFixture())
            {
                var (url, work) = Open(f, false, true);

                // A request with no credentials and one with a wrong password both get 401.
                Assert.Equal(401, Request("GET", url + "/VERSION").status);
                Assert.Equal(401, Request("GET", url + "/VERSION", null, User, "wrong").status);

                var version = Request("GET", url + "/VERSION", null, User, Pass);
                Assert.Equal(200, version.status);
                Assert.Equal("test-version", Text(version.body));
                // The CORS headers repeat the sixth and seventh entries passed to WebGateOpen.
                Assert.Equal("*", version.headers["Access-Control-Allow-Origin"]);
                Assert.Equal("Content-Type, Authorization", version.headers["Access-Control-Allow-Headers"]);

                // A preflight OPTIONS request needs no credentials and gets an empty 200 carrying
                // the CORS header.
                var options = Request("OPTIONS", url + "/PLAY/50000");
                Assert.Equal(200, options.status);
                Assert.Empty(options.body);
                Assert.Equal("*", options.headers["Access-Control-Allow-Origin"]);

                string avators = Text(Request("GET", url + "/AVATOR", null, User, Pass).body);
                // The list holds the entry from FixList at 50100 as well as the alias entries.
                Assert.Contains("\"cid\":50100", avators);
                Assert.Contains("\"IsAlias\":true", avators);

                // an old cid works as its current one
                string param = Text(Request("GET", url + "/AVATOR/40000", null, User, Pass).body);
                // Each effect is nested as a JSON object, and the emotion group is an empty
                // object, matching what GetDefaultParams2 returns.
                Assert.Contains("\"speed\":{", param);
                Assert.Contains("\"emotion\":{}", param);

                // PLAY on alias 40000 is answered as for 50000, and the effect values are taken
                // from the JSON body.
                var play = Request("POST", url + "/PLAY/40000", "{\"text\":\"あい\",\"effect\":{\"speed\":2.0}}", User, Pass);
                Assert.Equal(200, play.status);
                Assert.Contains("played", Text(play.body));
                // Exactly one playback reached the sound devices.
                Assert.Single(f.Sound.PlayedList);

                // With capture off, SAVE returns the engine WAV, which begins with the RIFF tag.
                f.Bridge.SetMMDeviceCapture(false);
                var save = Request("POST", url + "/SAVE/50001", "{\"text\":\"あい\",\"effect\":{},\"emotion\":{}}", User, Pass);
                Assert.Equal(200, save.status);
                Assert.Equal("RIFF", Encoding.ASCII.GetString(save.body, 0, 4));
                // A second save for the same cid writes to the same name, so the folder still
                // holds a single file.
                Request("POST", url + "/SAVE/50001", "{\"text\":\"う\"}", User, Pass);
                // one name per cid
                Assert.Equal(new[] { "50001.wav" }, Directory.GetFiles(work).Select(Path.GetFileName));

                // each request one line with the log-view switch on
                Assert.Contains(f.Messages, v => v.Contains("POST /SAVE/50001"));
            }
        }

        [Fact]
        public void BadRequestsGetAReason()
        {
            using (EngineFixture f = new EngineFixture())
            {
                var (url, _) = Open(f, false);
                // A non-numeric cid gets 400 with its reason as the body, and unknown cids get 404
                // on both SAVE and AVATOR.
                var bad = Request("POST", url + "/PLAY/abc", "{\"text\":\"あ\"}", User, Pass);
                Assert.Equal(400, bad.status);
                Assert.Equal("bad cid", Text(bad.body));
                Assert.Equal(404, Request("POST", url + "/SAVE/99999", "{\"text\":\"あ\"}", User, Pass).status);
                Assert.Equal(404, Request("GET", url + "/AVATOR/99999", null, User, Pass).status);
                // Malformed JSON and JSON without a text field each get their own reason, and none
                // of these requests plays anything.
                Assert.Equal("bad json", Text(Request("POST", url + "/PLAY/50000", "{text:", User, Pass).body));
                Assert.Equal("no text", Text(Request("POST", url + "/PLAY/50000", "{\"effect\":{}}", User, Pass).body));
                Assert.Empty(f.Sound.PlayedList);
            }
        }

        [Fact]
        public void SaveWritesUniqueNamesWhenAsked()
        {
            using (EngineFixture f = new EngineFixture())
            {
                var (url, work) = Open(f, true);
                f.Bridge.SetMMDeviceCapture(false);
                // With unique names on, two saves of one cid give two files whose names start with
                // the cid and an underscore.
                Request("POST", url + "/SAVE/20000", "{\"text\":\"あ\"}", User, Pass);
                Request("POST", url + "/SAVE/20000", "{\"text\":\"あ\"}", User, Pass);
                string[] files = Directory.GetFiles(work);
                Assert.Equal(2, files.Length);
                Assert.All(files, v => Assert.StartsWith("20000_", Path.GetFileName(v)));
            }
        }

        [Fact]
        public void RemoteScanAndShutdownRaiseTheirEvents()
        {
            using (EngineFixture f = new EngineFixture())
            {
                var (url, _) = Open(f, false);
                // ProdScan scans only the ticked products, and returns when done
                f.Bridge.OnProductScan += () => f.Scan(ScDriver.EnumScDriver.API_SHAREVOX);
                string list = Text(Request("POST", url + "/SCAN", null, User, Pass).body);
                Assert.Contains("\"cid\":20002", list);
                Assert.DoesNotContain("\"cid\":50000", list);

                bool shutdown = false;
                f.Bridge.OnShutdownService += () => shutdown = true;
                // SHUTDOWN answers 200, and the event is checked after a 200 ms wait, since it may
                // be raised after the response.
                Assert.Equal(200, Request("POST", url + "/SHUTDOWN", null, User, Pass).status);
                System.Threading.Thread.Sleep(200);
                Assert.True(shutdown);
            }
        }

        [Fact]
        public void PagesComeFromTheDocumentRootOnly()
        {
            using (EngineFixture f = new EngineFixture())
            {
                var (url, _) = Open(f, false);
                // The webui and app pages come from the docroot folder, and their content names
                // the routes they call.
                Assert.Contains("/PLAY/", Text(Request("GET", url + "/webui/", null, User, Pass).body));
                Assert.Contains("/SHUTDOWN", Text(Request("GET", url + "/app/", null, User, Pass).body));
                // A folder path without a trailing slash gets a 301, which Request does not
                // follow.
                Assert.Equal(301, Request("GET", url + "/app", null, User, Pass).status);
                Assert.Equal(404, Request("GET", url + "/nothing.html", null, User, Pass).status);
                // Percent-encoded dot segments do not reach the test assembly outside docroot; the
                // answer is 404.
                Assert.Equal(404, Request("GET", url + "/%2E%2E/%2E%2E/AssistantSeika.Tests.dll", null, User, Pass).status);
            }
        }

        [Fact]
        public void RestartOnTheSamePortAndCloseFreesIt()
        {
            using (EngineFixture f = new EngineFixture())
            {
                int port = FreePort();
                // Empty user and password, any origin and any headers, and no unique names.
                string[] param = { "127.0.0.1", port.ToString(), TempDir(), "", "", "*", "*", "docroot", "False" };
                f.Bridge.WebGateOpen(param, false);
                f.Bridge.WebGateClose();
                // Closing and then reopening on the same port succeeds.
                f.Bridge.WebGateOpen(param, false);
                // no user id: no authentication
                Assert.Equal(200, Request("GET", $"http://127.0.0.1:{port}/VERSION").status);

                f.Bridge.WebGateClose();
                // A second close in a row throws nothing, and afterwards the port can be bound
                // again, as the probe shows.
                f.Bridge.WebGateClose();
                TcpListener probe = new TcpListener(IPAddress.Loopback, port);
                probe.Start();
                probe.Stop();

                // a port taken by another goes to OnMessage, not thrown
                probe.Start();
                // The probe holds the port while WebGateOpen runs and is stopped right after it
                // returns.
                f.Bridge.WebGateOpen(param, false);
                probe.Stop();
                Assert.Contains(f.Messages, v => v.StartsWith("HTTP service failed"));
            }
        }

        [Fact]
        public void BootHttpServiceIsRaisedOffTheCallingThread()
        {
            using (EngineFixture f = new EngineFixture())
            {
                // raised starts as the caller's thread id, and the handler overwrites it with the
                // id of the thread it runs on.
                int caller = System.Threading.Thread.CurrentThread.ManagedThreadId;
                int raised = caller;
                System.Threading.ManualResetEvent done = new System.Threading.ManualResetEvent(false);
                f.Bridge.OnBootHttpService += () => { raised = System.Threading.Thread.CurrentThread.ManagedThreadId; done.Set(); };
                f.Bridge.BootHttpService();
                // Waits up to 5 s for the handler to run.
                Assert.True(done.WaitOne(5000));
                Assert.NotEqual(caller, raised);
            }
        }
    }
}
