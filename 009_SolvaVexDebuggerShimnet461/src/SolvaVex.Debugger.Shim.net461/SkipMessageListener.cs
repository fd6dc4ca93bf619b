/*
 * Lets an outside process abort the member read that is in progress. A background task reads
 * messages from a memory-mapped pipe. "OZ_SKIP:" followed by a name that matches the member
 * registered through StartListening cancels that member's token, and "OZ_FINISH" ends the loop.
 * Callers bracket each member read with StartListening and dispose the returned holder afterwards.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MemoryMessagePipe;
using SolvaVex.Infrastructure.ExtensionMethods;

namespace SolvaVex.Debugger.Shim.SerializeIntoJson
{
    public class SkipMessageListener : IDisposable
    {
        private readonly CancellationTokenSource _messageReceiverCancellationTokenSource = new CancellationTokenSource();
        /// <summary>
        /// Shared by successive members until a skip cancels it. It is then replaced, so the next
        /// member starts with an uncanceled token.
        /// </summary>
        private CancellationTokenSource _propertyCancellation = new CancellationTokenSource();
        private readonly MemoryMappedFileMessageReceiver _receiver;
        private CurrentPropertyHolder _currentProperty;

        /// <summary>
        /// Pairs the member being read with the token source that was current when its read began.
        /// </summary>
        private struct CurrentPropertyHolder : IDisposable
        {
            private readonly CancellationTokenSource _propertyCancellation;
            private readonly MemberInfo _memberInfo;
            public CancellationToken CancellationToken => _propertyCancellation.Token;

            public CurrentPropertyHolder(MemberInfo memberInfo, CancellationTokenSource propertyCancellation)
            {
                _memberInfo = memberInfo;
                _propertyCancellation = propertyCancellation;
            }

            public bool IsSkippable(string propertyName)
            {
                if (_memberInfo == null)
                    return false;
                return propertyName == _memberInfo.ToFullyQualifiedName();
            }

            public void Skip()
            {
                _propertyCancellation.Cancel();
            }

            public void Dispose()
            {
                // Only a canceled source is disposed. An uncanceled one is still the listener's
                // current source and will be handed to the next member.
                if (_propertyCancellation.IsCancellationRequested)
                    _propertyCancellation.Dispose();
            }
        }

        public SkipMessageListener(string skipSignalName)
        {
            // With a null name, no receiver or background task exists and tokens are never
            // canceled.
            if (skipSignalName != null)
            {
                _receiver = new MemoryMappedFileMessageReceiver(skipSignalName);
                StartListeningToMessages();
            }
        }

        private void StartListeningToMessages()
        {
            CancellationToken token = _messageReceiverCancellationTokenSource.Token;
            Task.Factory.StartNew(() =>
            {
                // Cancellation from "OZ_FINISH" or Dispose is checked only between messages.
                while (!token.IsCancellationRequested)
                {
                    var message = _receiver.ReceiveMessage(stream => stream.ReadString());
                    ProcessMessage(message);
                }
            }, TaskCreationOptions.LongRunning);
        }

        private void ProcessMessage(string message)
        {
            if (message.StartsWith("OZ_SKIP:"))
            {
                // For "OZ_SKIP:Ns.Foo.Bar  " this gives "Ns.Foo.Bar", which must equal the current
                // member's ToFullyQualifiedName exactly.
                string propertyName = message.Substring("OZ_SKIP:".Length).TrimEnd();

                if (_currentProperty.IsSkippable(propertyName))
                    SkipProperty();
            } else if (message.StartsWith("OZ_FINISH"))
            {
                Close();
            }
        }

        private void SkipProperty()
        {
            _currentProperty.Skip();
            _propertyCancellation = new CancellationTokenSource();
        }

        private void Close()
        {
            _messageReceiverCancellationTokenSource.Cancel();
        }

        public IDisposable StartListening(MemberInfo memberInfo, out CancellationToken cancellationToken)
        {
            _currentProperty = new CurrentPropertyHolder(memberInfo, _propertyCancellation);
            cancellationToken = _currentProperty.CancellationToken;
            return _currentProperty;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
