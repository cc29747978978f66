using System;
using System.Collections.Concurrent;

namespace IPCObject {
    /// <summary>
    /// Remoting calls reach this object by reference, so enqueued messages stay in the host
    /// process.
    /// </summary>
    public class IPCQueue:System.MarshalByRefObject {

        public static ConcurrentQueue<string> Message { get; set; }

        private static readonly object m_Lock = new object();

        public string SendMessage(string message) {
            // The queue is created under a lock, so two first callers share one queue.
            lock (m_Lock) {
                if (Message == null) {
                    Message = new ConcurrentQueue<string>();
                }
            }
            Message.Enqueue(message);
            return message;
        }
    }
}
