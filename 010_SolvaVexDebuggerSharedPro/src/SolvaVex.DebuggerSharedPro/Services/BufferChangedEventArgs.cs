using System;

namespace SolvaVex.DebuggerSharedPro.Services
{
    public class BufferChangedEventArgs : EventArgs
    {
        public BufferChangedEventArgs(string filePath)
        {
            FilePath = filePath;
        }

        public string FilePath { get; private set; }
    }
}
