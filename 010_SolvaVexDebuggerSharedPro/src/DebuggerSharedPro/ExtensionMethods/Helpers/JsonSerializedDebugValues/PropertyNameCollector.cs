/*
 * Starts a background loop in the constructor that reads string messages from a memory-mapped
 * receiver opened under the given name and hands each one to the operation's
 * ProcessIncomingMessage. A null or cancelled read is replaced by a fixed finalizing notice, so
 * the operation still gets a message. The loop checks the token before each read and ends after
 * Dispose cancels it.
 */
#region Using Directives

using System;
using System.Threading;
using System.Threading.Tasks;
using MemoryMessagePipe;
using SolvaVex.Infrastructure.ExtensionMethods;

#endregion

namespace SolvaVex.DebuggerSharedPro.ExtensionMethods.Helpers.JsonSerializedDebugValues
{
    public class PropertyNameCollector : IDisposable
    {
        private readonly MemoryMappedFileMessageReceiver _receiver;

        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        public PropertyNameCollector(string name, SerializeObjectGraphOperation operation)
        {
            _receiver = new MemoryMappedFileMessageReceiver(name);
            var cancellationToken = _cts.Token;
            Task.Factory.StartNew(() =>
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    var message = _receiver.ReceiveMessage<string>(stream => stream.ReadString());
                    if (message == null || _receiver.LastMessageWasCancelled)
                        message = "Finalizing operation. Please wait...";
                    operation.ProcessIncomingMessage(message);
                }
            }, cancellationToken);
        }

        public void Dispose()
        {
            // Cancel before disposing the receiver, so the loop exits at its next token check
            // instead of starting another read.
            _cts.Cancel();
            _receiver?.Dispose();
        }
    }
}
