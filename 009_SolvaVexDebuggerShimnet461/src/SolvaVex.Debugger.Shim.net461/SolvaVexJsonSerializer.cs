using System;
using Newtonsoft.Json;
using SolvaVexContractResolver;

namespace SolvaVex.Debugger.Shim.SerializeIntoJson
{
    public class SolvaVexJsonSerializer : JsonSerializer, IDisposable
    {
        private readonly string _cancellationSignalName;
        private readonly string _pipeName;
        private readonly int _timeoutMilliSeconds;
        private PropertyNameSenderDecorator _writer;

        public SolvaVexJsonSerializer(string cancellationSignalName, string pipeName, int timeoutMilliSeconds)
        {
            _cancellationSignalName = cancellationSignalName;
            _pipeName = pipeName;
            _timeoutMilliSeconds = timeoutMilliSeconds;
        }

        public new void Serialize(JsonWriter jsonWriter, object value)
        {
            var internalWriter = new SolvaVexJsonSerializerInternalWriter(this, _cancellationSignalName, _timeoutMilliSeconds);
            _writer = new PropertyNameSenderDecorator(internalWriter, _cancellationSignalName, _pipeName, _timeoutMilliSeconds);
            _writer.Serialize(jsonWriter, value);
        }

        public void Dispose()
        {
            _writer?.Dispose();
            (ContractResolver as SolvaVexDefaultContractResolver)?.SkipMessageListener?.Dispose();
        }
    }
}
