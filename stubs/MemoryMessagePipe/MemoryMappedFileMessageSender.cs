// Stand-in for MemoryMessagePipe.MemoryMappedFileMessageSender (the MemoryMessagePipe library, not served by any
// registry): writes one message at a time into a named memory-mapped file, as parts 009 and 010 call it.
using System;
using System.IO;

namespace MemoryMessagePipe
{
    public class MemoryMappedFileMessageSender
    {
        private readonly MessageChannel _channel;

        public MemoryMappedFileMessageSender(string name)
        {
            _channel = new MessageChannel(name);
        }

        /// <summary>Waits until the previous message was received, then hands the next one to the receiver.</summary>
        public void SendMessage(Action<Stream> writeMessage)
        {
            using (var message = new MemoryStream())
            {
                writeMessage(message);
                _channel.MessageRead.WaitOne();
                _channel.Write(message.ToArray());
                _channel.MessageSent.Set();
            }
        }
    }
}
