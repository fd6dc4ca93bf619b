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
        public class Invoice
        {
            public decimal Total
            {
                get
                {
                    Thread.Sleep(1000);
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
            operation.CurrentMessageChanged += (sender, args) => Interlocked.Increment(ref changes);

            using (new PropertyNameCollector(pipeName, operation))
            {
                Assert.Null(Serializer.SerializeToJsonFile(filePath, new Invoice(), 2, "SolvaVex.SerializationCancellation.PID" + suffix,
                    pipeName, "SolvaVex.SkipSignalListener" + suffix, 12000, false, true, false, true));
                // The collector reads on a thread-pool task, which a busy test run may start seconds late.
                var waited = Stopwatch.StartNew();
                while (operation.LastSeenProperty == null && waited.ElapsedMilliseconds < 30000)
                {
                    Thread.Sleep(50);
                }
            }
            File.Delete(filePath);

            Assert.EndsWith("Total", operation.LastSeenProperty);
            Assert.True(changes >= 1);
        }
    }
}
