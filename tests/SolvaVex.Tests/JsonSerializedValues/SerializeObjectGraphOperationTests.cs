// The shim is referenced under an alias: it compiles its own copy of SolvaVex.Infrastructure's StreamExtensions.
extern alias shim;

using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using SolvaVex.DebuggerSharedPro.ExtensionMethods.Helpers.JsonSerializedDebugValues;
using Xunit;
using Serializer = shim::SolvaVex.Debugger.Shim.SerializeIntoJson.Serializer;

namespace SolvaVex.Tests.JsonSerializedValues
{
    public class SerializeObjectGraphOperationTests
    {
        private static volatile bool TotalSeen;

        public class Invoice
        {
            public decimal Total
            {
                get
                {
                    // A slow getter: it returns once the extension's side has heard of it (or after 30 s).
                    SpinWait.SpinUntil(() => TotalSeen, 30000);
                    return 12.5m;
                }
            }
        }

        [Fact]
        public void TheFetchProgressNamesThePropertyTheShimReads()
        {
            // The operation names its pipe and signals; the shim, in the debugged program, is called with those names.
            string filePath = Path.Combine(Path.GetTempPath(), $"SolvaVexOperationTest{Process.GetCurrentProcess().Id}.json");
            var operation = new SerializeObjectGraphOperation("invoice", filePath, 2, false, 12000, false, false, true);
            string pipeName = operation.PropertyTailName.Substring(0, operation.PropertyTailName.Length - "_PropertyTail".Length);
            string suffix = pipeName.Substring("SolvaVex.PropertyNameCollector".Length);
            var changes = 0;
            operation.CurrentMessageChanged += (sender, args) =>
            {
                Interlocked.Increment(ref changes);
                TotalSeen = operation.LastSeenProperty?.EndsWith("Total") ?? false;
            };

            using (new PropertyNameCollector(pipeName, operation))
            {
                Assert.Null(Serializer.SerializeToJsonFile(filePath, new Invoice(), 2, "SolvaVex.SerializationCancellation.PID" + suffix,
                    pipeName, "SolvaVex.SkipSignalListener" + suffix, 12000, false, true, false, true));
            }
            File.Delete(filePath);

            Assert.EndsWith("Total", operation.LastSeenProperty);
            Assert.True(changes >= 1);
        }
    }
}
