using System;
using System.IO.MemoryMappedFiles;
using System.Text;

namespace SolvaVex.Infrastructure
{
    /// <summary>
    /// The extension's side of a string the debugger shim keeps in a named memory-mapped file (the property it is reading),
    /// readable after the debugged program died: its length in bytes (Int32), then its UTF-8 bytes.
    /// </summary>
    public class SharedString : IDisposable
    {
        private const int Capacity = 64 * 1024;
        private readonly MemoryMappedFile _file;
        private readonly MemoryMappedViewAccessor _view;

        public SharedString(string name)
        {
            _file = MemoryMappedFile.CreateOrOpen(name, Capacity);
            _view = _file.CreateViewAccessor();
        }

        public string ReadString()
        {
            int length = _view.ReadInt32(0);
            if (length <= 0 || length > Capacity - sizeof(int))
            {
                return string.Empty;
            }
            var bytes = new byte[length];
            _view.ReadArray(sizeof(int), bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }

        public void Dispose()
        {
            _view.Dispose();
            _file.Dispose();
        }
    }
}
