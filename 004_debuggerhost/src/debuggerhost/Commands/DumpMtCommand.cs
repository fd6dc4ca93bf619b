/*
 * Finds the method-table address of one type by its exact name in the SOS heap statistics, then
 * lists every heap object with that method table. The results go out as 64-bit values through the
 * supplied BinaryWriter: first the method table of free blocks, then each object address. Execute
 * drives the flow, and WriteAddresses does the writing.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace DebuggerHost.Commands
{
    internal class DumpMtCommand
    {
        private readonly IDebuggerCommandExecutor _debuggerHost;
        private readonly BinaryWriter _outputWriter;

        public DumpMtCommand(IDebuggerCommandExecutor debuggerHost, BinaryWriter outputWriter)
        {
            _debuggerHost = debuggerHost;
            _outputWriter = outputWriter;
        }

        public void Execute(string parameter)
        {
            // Extract out all mt addresses
            var dumpHeapInfos = DumpHeapOutputParser.ParseStat(_debuggerHost.Execute("!DumpHeap -stat")).ToArray();

            // Matching is exact and case-sensitive; when nothing matches, nothing is written, so
            // the caller's output stays empty.
            var results = dumpHeapInfos
                .Where(d => d.ClassName.Equals(parameter, StringComparison.InvariantCulture)).ToArray();

            if (results.Length == 0)
            {
                return;
            }

            if (results.Length > 1)
            {
                throw new AmbiguousMatchException(string.Format("The type name {0} was found {1} times in different modules.", parameter, results.Length));
            }

            // Lowercase hex padded to at least eight digits, e.g. 0x1234 becomes "00001234".
            var mt = results[0].MtAddress.ToString("x8");

            // Get all the objects having the MT address
            var output = _debuggerHost.Execute($"!DumpHeap -mt {mt} -short");

            // Single throws unless the statistics list exactly one "Free" row.
            var freeMt = dumpHeapInfos.Single(di => di.ClassName == "Free").MtAddress;
            var freeMtPtr = new IntPtr(freeMt);
            WriteAddresses(output, freeMtPtr);
        }

        private void WriteAddresses(string output, IntPtr freeMtPtr)
        {
            var pointers = DumpHeapOutputParser.ParseMt(output);

            _outputWriter.Write(freeMtPtr.ToInt64());
            foreach (var ptr in pointers)
            {
                _outputWriter.Write(ptr.ToInt64());
            }
        }
    }
}
