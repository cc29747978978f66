/*
 * Wraps each pipe message in a JSON envelope with an integer "type" and a string "msg". Listen
 * sets the pipe name and the handler, then starts the base receive thread. Incoming text is parsed
 * and split back into (type, msg) for the handler. Send builds the same envelope before passing it
 * to the base Send.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Windows;
using WhileboardMain.ViewModels;

namespace WhileboardMain.Helpers
{
    internal class MyNamedPipeServer : BaseNamedPipeServer<MyNamedPipeServer>
    {
        private Action<int, string> m_ListenAction;
        private string m_ServerName;

        #region BaseNamedPipeServer

        protected override string ServerName => m_ServerName;

        protected override void OnReceive(string msg)
        {
            JObject jo = JObject.Parse(msg);
            JToken token = null;
            // Messages without a "type" key are dropped silently; text that is not valid JSON
            // throws, and the base receive loop logs the exception.
            if (!jo.TryGetValue("type", out token)) return;
            m_ListenAction?.Invoke(token.Value<int>(), jo["msg"].Value<string>());
        }

        #endregion BaseNamedPipeServer


        internal void SetServerName(string serverName)
        {
            m_ServerName = serverName;
        }

        internal void Listen(string serverName, Action<int, string> action)
        {
            m_ServerName = serverName;
            m_ListenAction = action;
            Init();
        }

        internal void Send(int type, string message)
        {
            JObject msg = new JObject();
            msg.Add("type", type);
            msg.Add("msg", message);
            // Sends compact JSON such as {"type":3,"msg":"hello"}.
            Send(msg.ToString(Formatting.None));
        }

        internal void Send(int type, JObject msg)
        {
            // The JObject is nested as a string, so the receiver gets it as escaped text in "msg"
            // and must parse it again.
            Send(type, msg.ToString(Formatting.None));
        }
    }
}
