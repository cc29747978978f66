/*
 * Runs the IPCQueue remoting type inside the test process and checks that a call made through a
 * client proxy lands in the queue the host reads. The fixture is created once for the whole "ipc"
 * collection, so the channel and service are registered only once. Because the service is
 * SingleCall, a new IPCQueue serves each call, and Peek and Drain read the static
 * IPCQueue.Message. Each test drains first, so messages left by other tests in the collection
 * don't count.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using IPCObject;
using Xunit;

namespace SolvoZa.Tests
{
    /// <summary>
    /// Hosts IPCQueue in this process once, on one ipc channel that serves both ways (Mono has no
    /// IpcServerChannel constructor with a security descriptor).
    /// </summary>
    public class IpcHostFixture
    {
        /// <summary>
        /// A new GUID per fixture gives each test run its own endpoint name, so two runs on one
        /// machine don't collide.
        /// </summary>
        internal readonly string PortName = "SolvoZaTests" + Guid.NewGuid().ToString("N");

        public IpcHostFixture()
        {
            IDictionary properties = new Hashtable();
            properties["portName"] = PortName;
            properties["name"] = PortName;
            // Low is enough because the only remoted call takes and returns a string.
            var provider = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Low };
            // One channel serves both as server and as the client the proxies use; false leaves
            // ensureSecurity off.
            ChannelServices.RegisterChannel(new IpcChannel(properties, null, provider), false);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(IPCQueue), "Channel", WellKnownObjectMode.SingleCall);
        }

        internal string[] Peek()
        {
            // Before any message has been queued, Message is null and an empty array is returned.
            return IPCQueue.Message?.ToArray() ?? new string[0];
        }

        /// <summary>
        /// Takes every queued message, so each test sees only its own.
        /// </summary>
        internal string[] Drain()
        {
            var list = new System.Collections.Generic.List<string>();
            // The null check runs on every pass, so draining before the first message simply
            // returns nothing.
            while (IPCQueue.Message != null && IPCQueue.Message.TryDequeue(out string message))
            {
                list.Add(message);
            }
            return list.ToArray();
        }
    }

    [CollectionDefinition("ipc")]
    public class IpcCollection : ICollectionFixture<IpcHostFixture> { }

    [Collection("ipc")]
    public class IPCQueueTests
    {
        private readonly IpcHostFixture m_Host;

        public IPCQueueTests(IpcHostFixture host)
        {
            m_Host = host;
        }

        [Fact]
        public void SendMessageThroughRemotingProxyQueuesInHost()
        {
            m_Host.Drain();
            // GetObject only builds the proxy; the server is first contacted by SendMessage.
            var proxy = (IPCQueue)Activator.GetObject(typeof(IPCQueue), "ipc://" + m_Host.PortName + "/Channel");

            // Confirms the call goes through remoting rather than to a local instance.
            Assert.True(RemotingServices.IsTransparentProxy(proxy));
            Assert.Equal("hello", proxy.SendMessage("hello"));
            Assert.Equal(new[] { "hello" }, m_Host.Drain());
        }
    }
}
