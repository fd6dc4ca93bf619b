using System;
using System.Collections.Generic;
using System.IO;

namespace SolvaVex.Debugger.Shim.SerializeIntoJson
{
    /// <summary>
    /// Runs in the debugged process: gives back the objects whose addresses DebuggerHost dumped for "Show all Instances"
    /// (the file holds the method table of freed heap space, then one address per instance). An address whose object
    /// was freed since (it now bears the free method table) is skipped.
    /// </summary>
    public static class ObjectDumpReader
    {
        public static unsafe object[] ReadInstances(string dumpFilePath)
        {
            var instances = new List<object>();
            using (var reader = new BinaryReader(File.OpenRead(dumpFilePath)))
            {
                var freeMethodTable = reader.ReadInt64();
                while (reader.BaseStream.Position + sizeof(long) <= reader.BaseStream.Length)
                {
                    var address = new IntPtr(reader.ReadInt64());
                    if (address != IntPtr.Zero && (*(IntPtr*)address).ToInt64() != freeMethodTable)
                    {
                        instances.Add(ObjectAt(address));
                    }
                }
            }
            return instances.ToArray();
        }

        /// <summary>The object at an address of the managed heap: a typed reference's first field points at the reference it stands for.</summary>
        private static unsafe object ObjectAt(IntPtr address)
        {
            object result = null;
            TypedReference reference = __makeref(result);
            *(IntPtr*)*(IntPtr*)&reference = address;
            return result;
        }
    }
}
