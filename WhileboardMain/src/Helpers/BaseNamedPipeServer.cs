using System;
using System.Collections;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.AccessControl;
using System.Security.Principal;
using SinSam.Lib.WPF.Helpers;
using IPCObject;
using System.Collections.Concurrent;

namespace WhileboardMain.Helpers
{
    internal class BaseNamedPipeServer<T> : Singleton<T> where T: class
    {
        private NamedPipeServerStream _server;
        private NamedPipeServerStream _pServer;
        private StreamReader _reader;

        /// <summary>
        /// Stays null if StartServer throws, so a later Init call tries the registration again;
        /// once set, further Init calls return at once.
        /// </summary>
        private Thread _thread;
        private IPCQueue _ipcSendQueue;

        #region 虚拟属性

        /// <summary>
        /// Used both as the server channel's port name and in the client URL, so sender and
        /// receiver must agree on this value.
        /// </summary>
        protected virtual string ServerName { get { return "NamedPipeServer"; } }

        #endregion 虚拟属性

        #region Pipe Server


        internal void Init()
        {
            try
            {
                if (_thread != null) return;
                StartServer();
                _thread = new Thread(OnIPCReceiveMessage);
                _thread.IsBackground = true;
                _thread.Start();
            }
            catch(Exception ex)
            {
                ex.LogFatal("BaseNamedPipeServer::Init");
            }
        }

        private void StartServer()
        {
            IDictionary properties = new Hashtable();
            properties["portName"] = ServerName;
            // Low type filtering limits the binary formatter to the basic set of types that level
            // allows when it deserializes incoming calls.
            BinaryServerFormatterSinkProvider provider = new BinaryServerFormatterSinkProvider
            {
                TypeFilterLevel = TypeFilterLevel.Low
            };
            SecurityIdentifier currentUser = WindowsIdentity.GetCurrent().User;
            // A capacity of one entry is enough, since only one allow entry is added; an access
            // mask of -1 sets every access bit for the current user's SID.
            DiscretionaryAcl dacl = new DiscretionaryAcl(false, false, 1);
            dacl.AddAccess(AccessControlType.Allow, currentUser, -1, InheritanceFlags.None, PropagationFlags.None);
            // No owner or group is set and only the DACL is present, so the port grants access to
            // the single SID added above.
            CommonSecurityDescriptor securityDescriptor = new CommonSecurityDescriptor(false, false,
                ControlFlags.GroupDefaulted | ControlFlags.OwnerDefaulted | ControlFlags.DiscretionaryAclPresent,
                null, null, null, dacl);
            ChannelServices.RegisterChannel(new IpcServerChannel(properties, provider, securityDescriptor), false);
            // SingleCall creates a new IPCQueue for every remote call, so only static state, such
            // as the Message queue polled below, lasts from one call to the next.
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(IPCQueue), "Channel", WellKnownObjectMode.SingleCall);
        }

        private void OnIPCReceiveMessage()
        {
            while (true)
            {
                try
                {
                    if(disposed) break;
                    var IPCMessages = IPCQueue.Message;
                    if(IPCMessages != null && IPCMessages.Count > 0)
                    {
                        // One message is taken per pass, so with the 100 ms sleep the loop drains
                        // about ten messages a second; a burst of 30 takes roughly three seconds.
                        IPCMessages.TryDequeue(out string Message);
                        if (!string.IsNullOrWhiteSpace(Message))
                        {
                            OnReceive(Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ex.LogFatal("BaseNamedPipeServer::OnIPCReceiveMessage");
                }
                finally
                {
                    // Sleeping in finally also throttles the loop after OnReceive throws, so a
                    // failing handler cannot spin the thread.
                    Thread.Sleep(100);
                }
            }
        }

        private void CallBackReceiveData(IAsyncResult result)
        {
            NamedPipeServerStream server = (NamedPipeServerStream)result.AsyncState;
            try
            {
                server.EndWaitForConnection(result);
                if (_pServer != server)
                {
                    _reader?.Dispose();
                    _pServer = server;
                    _reader = new StreamReader(server);
                }
                string message = _reader.ReadLine();
                if(!string.IsNullOrWhiteSpace(message))
                {
                    try
                    {
                        OnReceive(message);
                    }
                    catch (Exception ex)
                    {
                        ex.LogFatal("BaseNamedPipeServer::CallBackReceiveData");
                    }
                }
            }
            catch(Exception)
            {
            }
            finally
            {
                try
                {
                    server.Disconnect();
                    if (_server != null)
                    {
                        server.BeginWaitForConnection(new AsyncCallback(CallBackReceiveData), _server);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Runs on the background polling thread, not the UI thread; if it throws, the loop logs
        /// the exception and the message is lost.
        /// </summary>
        protected virtual void OnReceive(string msg)
        {
        }

        #endregion Pipe Server

        #region Pipe Client

        private void ConnectServer()
        {
            // Activator.GetObject only builds a proxy, so an unreachable server shows up as an
            // exception at SendMessage, not here.
            if (_ipcSendQueue != null) return;

            ChannelServices.RegisterChannel(new IpcClientChannel(), false);
            _ipcSendQueue = (IPCQueue)Activator.GetObject(typeof(IPCQueue), "ipc://" + ServerName + "/Channel");
        }

        #endregion Pipe Client

        /// <summary>
        /// Connection and send errors are swallowed, so a lost message leaves no trace; once
        /// created, the proxy is reused on every later call.
        /// </summary>
        internal virtual void Send(string message, int timeout = 2000)
        {
            try
            {
                ConnectServer();
                _ipcSendQueue?.SendMessage(message);
            }
            catch (Exception)
            {
            }
        }

        protected override void InnerDispose()
        {
            if (_server != null)
            {
                _server.Dispose();
                _server = null;
            }
            if (_pServer != null)
            {
                _pServer = null;
            }
            if (_reader != null)
            {
                _reader = null;
            }
        }

    }
}
