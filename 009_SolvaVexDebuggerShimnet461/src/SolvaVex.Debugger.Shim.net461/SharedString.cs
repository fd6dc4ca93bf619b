using System;
using System.IO.MemoryMappedFiles;
using System.Text;

namespace SolvaVex.Debugger.Shim.SerializeIntoJson
{
    /// <summary>
    /// A string kept in a named memory-mapped file, so that the extension can still read the last one written after
    /// the debugged program died: its length in bytes, then its UTF-8 bytes.
    /// </summary>
    public class SharedString
    {
        private const int Capacity = 64 * 1024;
        private readonly MemoryMappedFile _file;
        private readonly MemoryMappedViewAccessor _view;

        public SharedString(string name)
        {
            _file = MemoryMappedFile.CreateOrOpen(name, Capacity);
            _view = _file.CreateViewAccessor();
        }

        public void WriteString(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            int length = Math.Min(bytes.Length, Capacity - sizeof(int));
            while (length > 0 && length < bytes.Length && (bytes[length] & 0xC0) == 0x80)
            {
                length--;
            }
            _view.Write(0, length);
            _view.WriteArray(sizeof(int), bytes, 0, length);
        }
    }
}
