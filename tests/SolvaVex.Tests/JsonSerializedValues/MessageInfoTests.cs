// The shim is referenced under an alias: it compiles its own copy of SolvaVex.Infrastructure's StreamExtensions.
extern alias shim;

using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MemoryMessagePipe;
using SolvaVex.DebuggerSharedPro.ExtensionMethods.Helpers.JsonSerializedDebugValues;
using SolvaVex.Infrastructure.ExtensionMethods;
using Xunit;
using Serializer = shim::SolvaVex.Debugger.Shim.SerializeIntoJson.Serializer;

namespace SolvaVex.Tests.JsonSerializedValues
{
    public class MessageInfoTests
    {
        public class Report
        {
            public int Pages
            {
                get
                {
                    Thread.Sleep(1000);
                    return 12;
                }
            }
        }

        [Fact]
        public void TheShimsProgressMessagesNameThePropertyItReads()
        {
            // Received as PropertyNameCollector receives them, while the shim serializes a value with a slow getter.
            string id = $"{Process.GetCurrentProcess().Id}_progress";
            string pipeName = "SolvaVex.PropertyNameCollector" + id;
            string cancellationSignalName = "SolvaVex.SerializationCancellation.PID" + id;
            string filePath = Path.Combine(Path.GetTempPath(), "SolvaVexMessageInfoTest" + id + ".json");
            var messages = new List<MessageInfo>();
            using (var receiver = new MemoryMappedFileMessageReceiver(pipeName))
            using (new EventWaitHandle(false, EventResetMode.AutoReset, cancellationSignalName))
            {
                var receiving = Task.Factory.StartNew(() =>
                {
                    while (true)
                    {
                        string message = receiver.ReceiveMessage(stream => stream.ReadString());
                        if (receiver.LastMessageWasCancelled)
                        {
                            return;
                        }
                        messages.Add(MessageInfo.ParseMessage(message));
                    }
                }, TaskCreationOptions.LongRunning);
                Assert.Null(Serializer.SerializeToJsonFile(filePath, new Report(), 2, cancellationSignalName,
                    pipeName, "SolvaVex.SkipSignalListener" + id, 12000, false, true, false, true));
                File.Delete(filePath);
                receiver.Dispose();
                Assert.True(receiving.Wait(5000));
            }

            Assert.Contains(messages, m => m.IsProperty && m.MessageBody.EndsWith("Pages"));
            Assert.All(messages, m => Assert.False(m.IsProperty && m.MessageBody.StartsWith("OZ_PROP:")));
        }
    }
}
