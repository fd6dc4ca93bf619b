// Stand-in for MemoryMessagePipe.MemoryMappedFileMessageReceiver (the MemoryMessagePipe library, not served by any
// registry): waits for the messages a MemoryMappedFileMessageSender of the same name writes.
using System;
using System.IO;
using System.Threading;

namespace MemoryMessagePipe
{
    public class MemoryMappedFileMessageReceiver : IDisposable
    {
        private readonly MessageChannel _channel;
        private readonly ManualResetEvent _disposed = new ManualResetEvent(false);

        public MemoryMappedFileMessageReceiver(string name)
        {
            _channel = new MessageChannel(name);
        }

        /// <summary>True when the last ReceiveMessage call ended because the receiver was disposed.</summary>
        public bool LastMessageWasCancelled { get; private set; }

        /// <summary>Waits for the next message and reads it; returns default(T) once the receiver is disposed.</summary>
        public T ReceiveMessage<T>(Func<Stream, T> readMessage)
        {
            if (WaitHandle.WaitAny(new WaitHandle[] { _channel.MessageSent, _disposed }) == 1)
            {
                LastMessageWasCancelled = true;
                return default(T);
            }

            byte[] bytes = _channel.Read();
            _channel.MessageRead.Set();
            LastMessageWasCancelled = false;
            using (var message = new MemoryStream(bytes))
            {
                return readMessage(message);
            }
        }

        public void Dispose()
        {
            _disposed.Set();
        }
    }
}
