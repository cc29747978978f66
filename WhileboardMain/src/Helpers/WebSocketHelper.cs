/*
 * Keeps one long-lived WebSocket connection, passes its JSON messages into a browser page through
 * IJsHandler, and sends outgoing text over separate short-lived sockets. Start connects once after
 * a one second delay. The open handler starts the heartbeat and, the first time the page defines
 * socketOpened, calls it. A closed socket is replaced after five seconds until Close cancels
 * m_CancelSource. Incoming JSON frames are re-serialized, escaped for a single-quoted JavaScript
 * string and passed to socketReceiveMessage on the UI thread.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using WebSocket4Net;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SinSam.Lib.WPF.Toolkits;
using System.Windows.Threading;
using SinSam.Lib.WPF.Helpers;
using System.Text.RegularExpressions;
using SuperSocket.ClientEngine;
using IPCObject;

namespace WhileboardMain.Helpers
{
    public class WebSocketHelper : Singleton<WebSocketHelper>
    {
        const string m_ReceiveMsgPattern = "(?<k>(\\\\\"|'))";
        static readonly MatchEvaluator m_ReceiveMatchEvaluator = match => match.Value == "'" ? @"\u0027" : @"\""";
        /// <summary>
        /// Per-message sockets still pending, with their text; every member that touches it locks
        /// on the dictionary itself.
        /// </summary>
        Dictionary<WebSocket, string> m_SendMsg = new Dictionary<WebSocket, string>();
        WebSocket m_WebSocket;
        Timer m_HeartbeatTimer;
        CancellationTokenSource m_CancelSource;
        string m_WsUrl;

        IJsHandler m_JsHandler;
        bool m_IsOpened;
        /// <summary>
        /// Set once socketOpened has been scheduled and never cleared, so that call happens at most
        /// once per instance, even across reconnects.
        /// </summary>
        volatile bool m_IsFirstGetHistory;
        /// <summary>
        /// Allows one error message until the next socket opens, where it is reset.
        /// </summary>
        volatile bool m_IsShowError;

        /// <summary>
        /// m_CancelSource is set before any check, so a second call returns at once even if this
        /// one stopped because the page lacks socketOpened. A URL without a scene parameter gets
        /// one appended: "...?id=1" becomes "...?id=1&amp;scene=200".
        /// </summary>
        internal async Task Start(string url, IJsHandler jsHandler)
        {
            if (m_CancelSource != null)
                return;
            m_CancelSource = new CancellationTokenSource();
            if (url.Contains("&scene=") == false)
                url += "&scene=200";
            m_WsUrl = url;
            m_JsHandler = jsHandler;
            var socketOpenedExists= m_JsHandler.RunJS("return 'function' === typeof (window.socketOpened)");
            if (socketOpenedExists.ToBoolean(socketOpenedExists.JsExecState)==false)
                return;
            try
            {
                await Task.Delay(1000);
                // m_WebSocket is still null on this first call, so nothing is disposed before
                // connecting.
                NewConnect(m_WebSocket);
            }
            catch (System.Exception ex)
            {
                LibHelper.LogFatal(ex, nameof(WebSocketHelper) + "::" + nameof(Start));
                MyNamedPipeServer.Instance.Send(MyIPCMsgType.ShowMsgBoxAndExitProcess, "websocket连接失败，请联系管理员！");
            }
        }

        /// <summary>
        /// One timer serves every connection: a heartbeat goes out at once and every 30 seconds
        /// while the socket is open.
        /// </summary>
        void StartHeartbeatTimer()
        {
            if (m_HeartbeatTimer == null)
                m_HeartbeatTimer = new Timer(OnHeartbeatTimer, null, 0, 30 * 1000);
        }

        void OnHeartbeatTimer(object state)
        {
            try
            {
                // Reads m_WebSocket on each tick, so after a reconnect the heartbeat goes to the
                // new socket.
                if (m_WebSocket == null || m_CancelSource.IsCancellationRequested)
                    return;
                if (m_WebSocket.State != WebSocketState.Open)
                    return;
                string strMsg = "HEARTBEAT 1";

                m_WebSocket.Send(strMsg);
            }
            catch {
            }
        }

        internal void Send(string msg)
        {
            // The main socket serves only as a health check here; when it is not open, the exit
            // message goes out over the named pipe and the text is not sent.
            if (m_WebSocket == null || m_CancelSource.IsCancellationRequested || string.IsNullOrWhiteSpace(msg))
                return;
            if (m_WebSocket.State != WebSocketState.Open)
            {
                MyNamedPipeServer.Instance.Send(MyIPCMsgType.ShowMsgBoxAndExitProcess, "websocket连接失败，信息发送失败！");
                return;
            }
            // Each message gets its own socket to the same URL; Ws_Opened sends on it and closes
            // it, and Ws_Closed releases it.
            var ws=new WebSocket(m_WsUrl);

            lock (m_SendMsg)
            {
                DisposeSendMsgWS();
                m_SendMsg.Add(ws, msg);
            }
            ws.Opened += Ws_Opened;
            ws.Closed += Ws_Closed;
            ws.Open();
        }

        private void DisposeSendMsgWS()
        {
            // Runs only once five or more entries are pending; Send calls it with m_SendMsg
            // already locked.
            if (m_SendMsg.Count < 5)
                return;
            try
            {
                // Only sockets that have closed are released; those still opening keep their messages.
                foreach(var kv in m_SendMsg.Where(pair => pair.Key.State == WebSocketState.Closed).ToList())
                {
                    kv.Key.Opened -= Ws_Opened;
                    kv.Key.Closed -= Ws_Closed;
                    kv.Key.Close();
                    kv.Key.Dispose();
                    m_SendMsg.Remove(kv.Key);
                }
            }
            catch { }
        }

        private void Ws_Opened(object sender, System.EventArgs e)
        {
            // The entry is removed under the lock, so DisposeSendMsgWS and InnerDispose no longer
            // see this socket while it sends.
            var ws = sender as WebSocket;
            if (ws != null)
            {
                ws.Opened -= Ws_Opened;
                string msg;
                lock (m_SendMsg)
                {
                    if (m_SendMsg.TryGetValue(ws, out msg))
                    {
                        m_SendMsg.Remove(ws);
                    }
                }
                // The socket is disposed once it has closed, so the message is not cut off.
                try
                {
                    ws.Send(msg);
                    ws.Close();
                }
                catch (System.Exception)
                {
                    ws.Dispose();
                }
            }
        }

        /// <summary>
        /// A per-message socket is released once it has closed, with its message if it never opened.
        /// </summary>
        private void Ws_Closed(object sender, System.EventArgs e)
        {
            // Also called directly from InnerDispose with an empty EventArgs for sockets that
            // never closed.
            var ws = (WebSocket)sender;
            ws.Opened -= Ws_Opened;
            ws.Closed -= Ws_Closed;
            lock (m_SendMsg)
            {
                m_SendMsg.Remove(ws);
            }
            ws.Dispose();
        }

        void NewConnect(WebSocket oldWs)
        {
            // The old socket loses its handlers first, so its own Closed event cannot schedule a
            // second reconnect.
            DisposeWS(oldWs);
            Connect(m_WsUrl);
        }

        void Connect(string url)
        {

            // m_WebSocket points at the new socket before it opens, so Send, the heartbeat and
            // Close act on it from here on.
            WebSocket ws = new WebSocket(url);
            m_WebSocket = ws;
            ws.ReceiveBufferSize = 8192;
            ws.Closed += M_WebSocket_Closed;
            ws.Opened += M_WebSocket_Opened;
            ws.MessageReceived += M_WebSocket_MessageReceived;
            ws.Error += M_WebSocket_Error;
            ws.Open();
        }

        private void M_WebSocket_Error(object sender, ErrorEventArgs e)
        {
            // An error also tries the one-time socketOpened call, so it can still run when no open
            // event ever comes.
            GetHistory();
            if(m_IsShowError==false)
            {
                MyNamedPipeServer.Instance.Send(MyIPCMsgType.ShowMsgBoxAndExitProcess, "websocket异常：\n" + e.Exception.Message);
                m_IsShowError = true;
            }
        }

        async void M_WebSocket_Closed(object sender, System.EventArgs e)
        {
            // Once Close has cancelled the source, a closing socket is not replaced.
            if (m_WebSocket == null || m_CancelSource.IsCancellationRequested)
                return;
            if (sender is WebSocket ws)
            {
                // Unsubscribed before the wait so this socket cannot start a second reconnect.
                // Clearing m_IsOpened lets the next open repeat OnWsOpened's first-open steps,
                // though GetHistory stays one-shot.
                ws.Closed -= M_WebSocket_Closed;
                m_IsOpened = false;
                await Task.Delay(5000);
                NewConnect(ws);
            }
        }

        private void M_WebSocket_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            string msg = e.Message;
            // Frames shorter than three characters, or not starting with [ or {, are dropped
            // before any JSON parsing.
            if (msg.Length < 3 || (msg[0] != '[' && msg[0] != '{'))
                return;
            OnReceiveMsg(msg);
        }

        void M_WebSocket_Opened(object sender, System.EventArgs e)
        {
            OnWsOpened();
        }

        /// <summary>
        /// Cancels first so the Closed handler, Send and the heartbeat stop. The handlers are
        /// removed before closing, so no reconnect follows.
        /// </summary>
        void Close()
        {
            try
            {
                m_CancelSource?.Cancel();
                if (m_WebSocket == null)
                    return;
                m_WebSocket.Closed -= M_WebSocket_Closed;
                m_WebSocket.Opened -= M_WebSocket_Opened;
                m_WebSocket.MessageReceived -= M_WebSocket_MessageReceived;
                m_WebSocket.Error -= M_WebSocket_Error;
                m_WebSocket.Close();
                m_WebSocket.Dispose();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// With no argument it acts on m_WebSocket; errors from Close or Dispose are ignored.
        /// </summary>
        void DisposeWS(WebSocket oldWs = null)
        {
            try
            {
                var ws = oldWs == null ? m_WebSocket : oldWs;
                if (ws != null)
                {
                    ws.Closed -= M_WebSocket_Closed;
                    ws.Opened -= M_WebSocket_Opened;
                    ws.MessageReceived -= M_WebSocket_MessageReceived;
                    ws.Error -= M_WebSocket_Error;
                    ws.Close();
                    ws.Dispose();
                }
            }
            catch (System.Exception)
            {
            }
        }

        void OnWsOpened()
        {
            m_IsShowError = false;
            // Checked here and again on the UI thread, since several opens may queue callbacks
            // before the first one sets the flag.
            if (m_IsOpened)
                return;
            if (m_JsHandler != null)
            {
                UIHelper.InvokeOnUI(() =>
                {
                    try
                    {
                        if (m_IsOpened)
                            return;
                        m_IsOpened = true;
                        StartHeartbeatTimer();
                        GetHistory();
                    }
                    catch (System.Exception)
                    {
                    }
                });
            }
        }

        void GetHistory()
        {
            // Checked before and after moving to the UI thread. The flag is set only once the page
            // defines socketOpened, so earlier calls leave it for a later try.
            if (m_IsFirstGetHistory)
                return;
            UIHelper.InvokeOnUI(async () =>
            {
                try
                {
                    if (m_IsFirstGetHistory)
                        return;
                    var socketOpenedExists = m_JsHandler.RunJS("return 'function' === typeof (window.socketOpened)");
                    if (socketOpenedExists.ToBoolean(socketOpenedExists.JsExecState) == false)
                        return;
                    m_IsFirstGetHistory = true;
                    // socketOpened runs 800 ms after the flag is set.
                    await Task.Delay(800);
                    m_JsHandler?.RunJS("socketOpened();");
                }
                catch (System.Exception)
                {
                }
            });
        }


        void OnReceiveMsg(string msg)
        {
            // Messages that arrive before the first open handler has run on the UI thread are
            // dropped. Invalid JSON makes JToken.Parse throw, and that message is dropped too.
            if (m_IsOpened == false)
                return;
            try
            {
                if (m_JsHandler != null)
                {
                    var jsonToken = JToken.Parse(msg);
                    msg = Regex.Replace(jsonToken.ToString(Formatting.None), m_ReceiveMsgPattern, m_ReceiveMatchEvaluator);//解析JSON时，双引号需要转义符
                    msg = msg.Replace("\\", "\\\\");
                    UIHelper.BeginInvokeOnUI(() =>
                    {
                        try
                        {
                            m_JsHandler?.RunJS("socketReceiveMessage('" + msg + "');");
                        }
                        catch (System.Exception)
                        {
                        }
                    });
                }
            }
            catch (System.Exception)
            {
            }
        }

        protected override void InnerDispose()
        {
            // Clearing the handler first makes later script calls in queued UI callbacks either
            // skip or throw into their catch blocks.
            m_JsHandler = null;
            m_HeartbeatTimer?.Dispose();
            Close();
            // Per-message sockets still pending are released as if they had closed.
            lock (m_SendMsg)
            {
                // ToList copies the keys because Ws_Closed removes each entry. Ws_Closed locks
                // m_SendMsg again on the same thread, which Monitor allows.
                foreach (var ws in m_SendMsg.Keys.ToList())
                {
                    Ws_Closed(ws, System.EventArgs.Empty);
                }
            }
        }
    }
}
