// The shim is referenced under an alias: it compiles its own copy of SolvaVex.Infrastructure's StreamExtensions.
extern alias shim;

using System.Diagnostics;
using System.IO;
using System.Threading;
using Serializer = shim::SolvaVex.Debugger.Shim.SerializeIntoJson.Serializer;
using SolvaVex.Infrastructure;
using Xunit;

namespace SolvaVex.Tests.JsonSerializedValues
{
    public class SharedStringTests
    {
        public class Address
        {
            public string City { get; set; } = "Haifa";
        }

        public class Customer
        {
            public string Name { get; set; } = "Ada";
            public Address Address { get; set; } = new Address();
        }

        [Fact]
        public void ReadsTheLastPropertyTheShimSerialized()
        {
            // Named as SerializeObjectGraphOperation names them; the extension opens the property tail before the
            // shim runs (DebuggeeProcessExitMonitor), and reads it when the debugged program has exited.
            string id = $"{Process.GetCurrentProcess().Id}_tail";
            string pipeName = "SolvaVex.PropertyNameCollector" + id;
            string cancellationSignalName = "SolvaVex.SerializationCancellation.PID" + id;
            string filePath = Path.Combine(Path.GetTempPath(), "SolvaVexSharedStringTest" + id + ".json");
            using (var propertyTail = new SharedString(pipeName + "_PropertyTail"))
            using (new EventWaitHandle(false, EventResetMode.AutoReset, cancellationSignalName))
            {
                Assert.Equal(string.Empty, propertyTail.ReadString());

                Assert.Null(Serializer.SerializeToJsonFile(filePath, new Customer(), 4, cancellationSignalName,
                    pipeName, "SolvaVex.SkipSignalListener" + id, 12000, false, true, false, true));
                File.Delete(filePath);

                Assert.EndsWith("City", propertyTail.ReadString());
            }
        }
    }
}
