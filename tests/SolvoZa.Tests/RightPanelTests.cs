/*
 * Checks the right panel's links that need no WPF: messages to the host queue, the room websocket
 * relay and fatal-error reports. It shares IpcHostFixture, so pipe messages sent here arrive in
 * this process's IPCQueue and can be drained. The websocket test pairs WebSocketHelper with a
 * loopback websocket-sharp server and a fake page that records every script it is asked to run.
 * The crash test points APPDATA and XDG_CONFIG_HOME at a fresh temp folder and reads back the
 * recorded bug-report call.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using SinSam.Lib.WPF.Helpers;
using SinSam.Lib.WPF.Toolkits;
using WebSocketSharp.Server;
using WhileboardMain.Enums;
using WhileboardMain.Helpers;
using Xunit;

namespace SolvoZa.Tests
{
    /// <summary>
    /// The right panel's parts that hold no WPF type: the pipe to the host, the room websocket and
    /// the crash reports.
    /// </summary>
    [Collection("ipc")]
    public class RightPanelTests
    {
        private readonly IpcHostFixture m_Host;

        public RightPanelTests(IpcHostFixture host)
        {
            m_Host = host;
            // xUnit builds a new class instance for each test, so every test re-points the
            // singleton at the fixture's port.
            MyNamedPipeServer.Instance.SetServerName(m_Host.PortName);
        }

        [Fact]
        public void PanelMessagesReachTheHostQueue()
        {
            m_Host.Drain();

            MyNamedPipeServer.Instance.Send((int)MessageType.STARTUP, new JObject { { "MainHwnd", 42L } });
            MyNamedPipeServer.Instance.Send(MyIPCMsgType.ShowMsgBoxAndExitProcess, "bye");

            // Each message becomes {"type":n,"msg":...} with msg as a string. The JObject
            // {MainHwnd:42} is nested as compact JSON with escaped quotes, while "bye" goes in as
            // it is, and the two arrive in the order they were sent.
            Assert.Equal(new[] { "{\"type\":0,\"msg\":\"{\\\"MainHwnd\\\":42}\"}", "{\"type\":5,\"msg\":\"bye\"}" }, m_Host.Drain());
        }

        [Fact]
        public async Task RoomSocketRelaysBothWaysReconnectsAndReportsErrors()
        {
            m_Host.Drain();
            var page = new PageScript();
            var helper = Singleton<WebSocketHelper>.Instance;
            var room = new RoomServer();
            try
            {
                // The room URL carries id=1, and the test expects the heartbeat "HEARTBEAT 1" once
                // connected.
                await helper.Start(room.Url + "?id=1", page);

                // The page reports that socketOpened exists (PageScript answers true to that
                // check), so the helper calls it after the socket opens.
                Assert.True(TestHelper.WaitFor(() => page.Scripts.Contains("socketOpened();")));
                Assert.True(TestHelper.WaitFor(() => room.Received.Contains("HEARTBEAT 1")));

                // Only JSON text reaches the page; double quotes stay escaped in its string literal.
                room.Broadcast("pong");
                room.Broadcast("{\"text\":\"say \\\"hi\\\"\"}");
                Assert.True(TestHelper.WaitFor(() => page.Scripts.Any(s => s.StartsWith("socketReceiveMessage"))));
                // The wait lets any late script for "pong" arrive, so the next assertion proves it
                // was dropped rather than slow.
                Thread.Sleep(200);
                // The broadcast text {"text":"say \"hi\""} must reach the page as '{"text":"say
                // \\"hi\\""}'. With each backslash doubled, the JS literal decodes back to the
                // original.
                Assert.Equal(new[] { "socketReceiveMessage('{\"text\":\"say \\\\\"hi\\\\\"\"}');" }, page.Scripts.Where(s => s.StartsWith("socketReceiveMessage")));

                helper.Send("{\"cmd\":1}");
                Assert.True(TestHelper.WaitFor(() => room.Received.Contains("{\"cmd\":1}")));

                // Messages sent faster than their sockets open all arrive.
                string[] burst = Enumerable.Range(2, 6).Select(i => "{\"cmd\":" + i + "}").ToArray();
                foreach (string message in burst)
                {
                    helper.Send(message);
                }
                Assert.True(TestHelper.WaitFor(() => burst.All(room.Received.Contains)));

                // The server closes every session; the helper must open a new connection, which
                // OnOpen counts. The wait allows up to 10 s.
                int connections = room.Connections;
                room.CloseSessions();
                Assert.True(TestHelper.WaitFor(() => room.Connections > connections, 10000));

                // With the server gone, reconnecting fails and the helper queues a type 5 message
                // starting with "websocket". Peek leaves that message in the queue.
                room.Stop();
                Assert.True(TestHelper.WaitFor(() => m_Host.Peek().Any(m => m.StartsWith("{\"type\":5,\"msg\":\"websocket")), 15000));
            }
            finally
            {
                helper.Dispose();
                room.Stop();
            }
        }

        [Fact]
        public void FatalErrorsAreWrittenAndHandedToBugReport()
        {
            // Mono maps the application-data folder to XDG_CONFIG_HOME, so both variables are set
            // to reach the same folder on either runtime.
            string appData = Path.Combine(Path.GetTempPath(), "SolvoZaTests", Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("APPDATA", appData);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
            // LogFatal writes through LibHelper.Logger, so it is set before the exception is
            // logged.
            LibHelper.Logger = LoggerHelper.Instance;

            new InvalidOperationException("boom").LogFatal("Panel::Test");

            string[] call = Assert.Single(TestHelper.BugReportCalls(appData, 1, 15000));
            Assert.Equal(new[] { "6", "0", "true", "", "0" }, call.Take(1).Concat(call.Skip(2)));
            Assert.StartsWith(LibHelper.CachedDirectory, call[1]);
            // The bug-report folder holds the report itself plus the *.args.txt call records; the
            // report is the one .txt that is not a record.
            string report = File.ReadAllText(Directory.GetFiles(TestHelper.BugReportFolder(appData), "*.txt").Single(f => !f.EndsWith(".args.txt")));
            Assert.Contains("异常标题：Panel::Test", report);
            Assert.Contains("System.InvalidOperationException: boom", report);
        }

        /// <summary>
        /// The page's side: records the script it is given; the page has socketOpened.
        /// </summary>
        private class PageScript : IJsHandler
        {
            internal readonly ConcurrentQueue<string> Scripts = new ConcurrentQueue<string>();

            /// <summary>
            /// Returns true only for the exact socketOpened typeof check and false for every other
            /// script.
            /// </summary>
            public JsValue RunJS(string script)
            {
                Scripts.Enqueue(script);
                return new JsValue(script == "return 'function' === typeof (window.socketOpened)", IntPtr.Zero);
            }
        }

        /// <summary>
        /// A room websocket server on loopback that records what it receives.
        /// </summary>
        private class RoomServer
        {
            private readonly WebSocketServer m_Server;
            private int m_Connections;

            internal readonly ConcurrentQueue<string> Received = new ConcurrentQueue<string>();

            internal RoomServer()
            {
                // Port 0 makes the OS pick a free port; the listener is closed right away so
                // WebSocketServer can bind that port.
                var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                listener.Start();
                int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();
                Url = "ws://127.0.0.1:" + port + "/room";
                m_Server = new WebSocketServer(System.Net.IPAddress.Loopback, port, false);
                // The initializer runs for each new session and links it to this server's counter
                // and queue.
                m_Server.AddWebSocketService<Session>("/room", session => session.Room = this);
                m_Server.Start();
            }

            internal string Url { get; }

            internal int Connections => m_Connections;

            internal void Broadcast(string message) => m_Server.WebSocketServices["/room"].Sessions.Broadcast(message);

            internal void CloseSessions()
            {
                var sessions = m_Server.WebSocketServices["/room"].Sessions;
                // The IDs are copied first because closing sessions changes the set being
                // enumerated.
                foreach (string id in sessions.ActiveIDs.ToArray())
                {
                    sessions.CloseSession(id);
                }
            }

            internal void Stop()
            {
                if (m_Server.IsListening)
                {
                    m_Server.Stop();
                }
            }

            private class Session : WebSocketBehavior
            {
                internal RoomServer Room;

                /// <summary>
                /// Sessions open on server threads, so the counter is raised atomically.
                /// </summary>
                protected override void OnOpen() => Interlocked.Increment(ref Room.m_Connections);

                protected override void OnMessage(WebSocketSharp.MessageEventArgs e) => Room.Received.Enqueue(e.Data);
            }
        }
    }
}
