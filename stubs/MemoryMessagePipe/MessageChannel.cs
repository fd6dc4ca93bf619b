// Part of the MemoryMessagePipe stand-in: the named memory-mapped file and the two named signals that a sender and a
// receiver of the same name share (on Windows across processes; Mono shares named signals within one process).
using System;
using System.IO.MemoryMappedFiles;
using System.Threading;

namespace MemoryMessagePipe
{
    internal class MessageChannel
    {
        private const int Capacity = 1 << 20;
        private readonly MemoryMappedFile _file;
        private readonly MemoryMappedViewAccessor _view;

        public MessageChannel(string name)
        {
            _file = MemoryMappedFile.CreateOrOpen(name, Capacity);
            _view = _file.CreateViewAccessor();
            MessageSent = new EventWaitHandle(false, EventResetMode.AutoReset, name + "_MessageSent");
            MessageRead = new EventWaitHandle(true, EventResetMode.AutoReset, name + "_MessageRead");
        }

        public EventWaitHandle MessageSent { get; }

        public EventWaitHandle MessageRead { get; }

        public void Write(byte[] message)
        {
            if (message.Length > Capacity - sizeof(int))
                throw new ArgumentException($"A message holds at most {Capacity - sizeof(int)} bytes.", nameof(message));
            _view.Write(0, message.Length);
            _view.WriteArray(sizeof(int), message, 0, message.Length);
        }

        public byte[] Read()
        {
            var message = new byte[_view.ReadInt32(0)];
            _view.ReadArray(sizeof(int), message, 0, message.Length);
            return message;
        }
    }
}
