using System;
using System.Collections.Concurrent;

namespace IPCObject {
    /// <summary>
    /// Remoting calls reach this object by reference, so enqueued messages stay in the host
    /// process.
    /// </summary>
    public class IPCQueue:System.MarshalByRefObject {

        public static ConcurrentQueue<string> Message { get; set; }

        public string SendMessage(string message) {
            // Lazy creation is not atomic; two first callers could each create a queue, losing one
            // message.
            if (Message == null) {
                Message = new ConcurrentQueue<string>();
            }
            Message.Enqueue(message);
            return message;
        }
    }
}
