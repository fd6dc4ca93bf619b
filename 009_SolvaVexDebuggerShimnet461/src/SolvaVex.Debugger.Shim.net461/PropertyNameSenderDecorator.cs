/*
 * Reports to an outside listener which member is being serialized while serialization runs. Each
 * non-ignored property and each $tostring read stores its qualified name in a shared string and in
 * a message. A background loop resends that message over a memory-mapped pipe every 50 ms until
 * Dispose. Without a pipe name, neither channel is created and the writer behaves like its base.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MemoryMessagePipe;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SolvaVex.Infrastructure;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVexContractResolver;

namespace SolvaVex.Debugger.Shim.SerializeIntoJson
{
    class PropertyNameSenderDecorator : SolvaVexJsonSerializerInternalWriter , IDisposable
    {
        private readonly MemoryMappedFileMessageSender _sender;
        private bool _disposed;

        private string _currentMessage = "";
        private readonly SharedString _sharedStringDebuggerShared;

        /// <summary>
        /// Only the serializer is taken from the wrapped writer. The pipe name also names the
        /// shared string, with a "_PropertyTail" suffix.
        /// </summary>
        public PropertyNameSenderDecorator(SolvaVexJsonSerializerInternalWriter jsonWriter, string cancellationSignalName, string pipeName, int timeoutMilliSeconds) : base(jsonWriter.Serializer, cancellationSignalName, timeoutMilliSeconds)
        {
            if (pipeName != null)
            {
                _sender = new MemoryMappedFileMessageSender(pipeName);
                StartSendingMessages();
                _sharedStringDebuggerShared = new SharedString(pipeName + "_PropertyTail");
            }
        }

        private void StartSendingMessages()
        {
            // Runs on a dedicated long-running thread and resends the latest message even when it
            // is unchanged. Sends made before any member is read carry an empty string.
            Task.Factory.StartNew(() =>
                {
                    while (!_disposed)
                    {
                        _sender.SendMessage(stream => stream.WriteString(_currentMessage));
                        Thread.Sleep(50);
                    }
                },
                TaskCreationOptions.LongRunning);
        }

        protected override void SerializeProperty(JsonWriter writer, object value, JsonObjectContract contract, JsonProperty member, bool excludePrivates,
            SolvaVexJsonProperty property)
        {
            if (!property.Ignored)
            {
                WriteMessage(property.FullName);
            }

            base.SerializeProperty(writer, value, contract, member, excludePrivates, property);
        }

        private void WriteMessage(string message)
        {
            // The shared string gets the bare name and the pipe message gets the "OZ_PROP:"
            // prefix. The loop picks up the new value on its next 50 ms pass.
            _sharedStringDebuggerShared?.WriteString(message);
            _currentMessage = "OZ_PROP:" + message;
        }

        protected override void WriteToString(JsonWriter writer, object value, SolvaVexJsonObjectContract contract)
        {
            // The cast requires the contract's ToString provider to be a
            // SolvaVexSkippableValueProvider. Its MemberInfo is the ToString method, so the
            // reported name ends in "ToString()".
            string memberName = ((SolvaVexSkippableValueProvider)contract.ToStringValueProvider).MemberInfo.ToFullyQualifiedName();
            WriteMessage(memberName);
            base.WriteToString(writer, value, contract);
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}
