/*
 * Watches the debuggee process by id and, when it exits, writes its exit code onto the operation.
 * It also writes the last property name, read from a shared string named by the operation's
 * PropertyTailName. A non-zero code is logged without showing the notification UI. The code then
 * sets one flag: stack overflow when it equals StackOverflowExceptionCode, abnormal termination
 * for any other non-zero code, and neither flag for zero. SerializeObjectGraphOperation.Analyze
 * reads these flags after the evaluation returns.
 */
using DebuggerShared.Services.ErrorNotification;
using SolvaVex.Infrastructure;
using SolvaVex.Infrastructure.Common.Services;
using Process = System.Diagnostics.Process;

namespace SolvaVex.DebuggerSharedPro.ExtensionMethods.Helpers.JsonSerializedDebugValues
{
    public class DebuggeeProcessExitMonitor : ProcessExitMonitor
    {
        private const uint StackOverflowExceptionCode = 0x800703E9;
        private readonly SerializeObjectGraphOperation _operation;
        private readonly SharedString _sharedString;

        public DebuggeeProcessExitMonitor(int processId, SerializeObjectGraphOperation operation) : base(processId)
        {
            _operation = operation;
            _sharedString = new SharedString(operation.PropertyTailName);
        }

        protected override void OnProcessExited(uint exitCode)
        {
            this._operation.ExitCode = exitCode;
            // Read once, at exit, so FailedProperty names the last property the debuggee wrote
            // before it ended.
            _operation.FailedProperty = this._sharedString.ReadString();
            if (_operation.ExitCode != 0)
            {
                LogErrorCode(this._operation.ExitCode, _operation.FailedProperty);
            }

            switch (_operation.ExitCode)
            {
                case 0:
                    break;
                case StackOverflowExceptionCode:
                    IsErrorCodeStackOverflow = true;
                    break;
                default:
                    IsTerminatedAbnormally = true;
                    break;
            }
        }

        private void LogErrorCode(uint exitCode, string failedPropertyName)
        {
            ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(
                $"Debuggee terminated abnormally with exit code 0x{exitCode:X8}. Failed property was {failedPropertyName}");
        }

        public bool IsErrorCodeStackOverflow { get; private set; }
        public bool IsTerminatedAbnormally { get; private set; }

        public override void Dispose()
        {
            base.Dispose();
            _sharedString.Dispose();
        }
    }
}
