// Stands in for MS.Debuggers.DbgEng.DebugOutputEventArgs of the Windows debugger engine: text the engine prints.
using System;

namespace MS.Debuggers.DbgEng
{
    public class DebugOutputEventArgs : EventArgs
    {
        public DebugOutputEventArgs(string output)
        {
            Output = output;
        }

        public string Output { get; }
    }
}
