/*
 * Builds a call to a serializer inside the debuggee that writes an expression's object graph to a
 * JSON file. It runs that call through the VS SDK expression evaluator and maps the outcome to a
 * SerializationResult. Each instance derives per-process, per-operation names for a cancellation
 * event, a message pipe and a skip signal, and passes them to the serializer as string arguments.
 * While Perform runs, a DebuggeeProcessExitMonitor writes exit details onto this instance. When
 * property names are collected, a PropertyNameCollector also feeds progress messages into
 * ProcessIncomingMessage, which raises CurrentMessageChanged. Cancel and the finishing step share
 * _syncRoot, so the event is not signaled once it has been disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using DebuggerShared.Helpers;
using DebuggerShared.Helpers.Exceptions;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.WatchTree.Model;
using SolvaVex.Infrastructure;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.ExtensionMethods;

namespace SolvaVex.DebuggerSharedPro.ExtensionMethods.Helpers.JsonSerializedDebugValues
{
    public class SerializeObjectGraphOperation 
    {
        private readonly string _expression;
        private readonly string _filePath;
        private readonly int _objectGraphDepth;
        private readonly bool _allowAllThreadsToRun;
        /// <summary>
        /// Shared by all instances and incremented on each construction, so operations in the same
        /// process get distinct object names.
        /// </summary>
        private static int OperationCounter;
        /// <summary>
        /// Named auto-reset event; Cancel sets it while the operation is unfinished, and
        /// EvaluateExpressionWtihProcessExitMonitor disposes it when evaluation ends.
        /// </summary>
        internal readonly EventWaitHandle CancellationRequested;

        private readonly string _cancellationSignalName;
        private readonly string _pipeName;
        public event EventHandler CurrentMessageChanged = (a, b) => { };
        internal bool Cancelled { get; set; }
        /// <summary>
        /// Read by DebuggeeProcessExitMonitor on exit; for a pipe name P this is "P_PropertyTail".
        /// </summary>
        internal string PropertyTailName => _pipeName + "_PropertyTail";
        private readonly string _skipSignalName;
        private readonly object _syncRoot = new object();
        private bool _finished = false;
        private readonly bool _serializeOnlyFieldsAndProps;
        private readonly int _timeout;
        private readonly bool _useSolvaVexContractResolver;
        private bool _collectPropertyNamesAndShowProgressBar;
        private bool _isForLameIndexing;

        public SerializeObjectGraphOperation(string expression, string filePath, int objectGraphDepth, bool allowAllThreadsToRun, int timeout, bool serializeOnlyFieldsAndProps, bool isForLameIndexing, bool useSolvaVexContractResolver)
        {
            int currentPid = Process.GetCurrentProcess().Id;
            int operationIndex = OperationCounter++;
            // Example: process 1234 building its third operation (index 2) gets
            // "SolvaVex.SerializationCancellation.PID1234_2", and the pipe and skip names follow
            // the same pattern.
            this._cancellationSignalName = $"SolvaVex.SerializationCancellation.PID{currentPid}_{operationIndex}";
            this._pipeName = $"SolvaVex.PropertyNameCollector{ currentPid }_{operationIndex}";
            this._skipSignalName = $"SolvaVex.SkipSignalListener{currentPid}_{operationIndex}";
            this._serializeOnlyFieldsAndProps = serializeOnlyFieldsAndProps;
            _timeout = timeout;
            _isForLameIndexing = isForLameIndexing;
            // Collection of property names and the progress bar are tied to the indexing flag;
            // only then does Perform start a PropertyNameCollector.
            _collectPropertyNamesAndShowProgressBar = _isForLameIndexing;
            _useSolvaVexContractResolver = useSolvaVexContractResolver;
            this.CancellationRequested = new EventWaitHandle(false, EventResetMode.AutoReset, _cancellationSignalName);
            this._expression = expression;
            this._filePath = filePath;
            this._objectGraphDepth = objectGraphDepth;
            this._allowAllThreadsToRun = allowAllThreadsToRun;
        }

        ~SerializeObjectGraphOperation()
        {
            this.Dispose();
        }

        public BlockingCollection<string> MessagesToSend { get; private set; }

        public string FailedProperty { get; internal set; }

        public uint ExitCode { get; internal set; }

        public string LastSeenProperty { get; private set; }

        public MessageInfo CurrentMessage { get; private set; }

        public void Cancel()
        {
            lock (_syncRoot)
            {
                Cancelled = true;
                if (!_finished)
                    CancellationRequested.Set();
            }
        }

        public bool IsTimeoutDuringVsSDKEvaluation { get; private set; }

        public SerializationResult Perform()
        {
            // Cleared here and set again only when EvaluateExpression gets TimedOut, so it
            // reflects this run alone.
            this.IsTimeoutDuringVsSDKEvaluation = false;

            using (new TraceStopWatch($"Fetching object data - {_objectGraphDepth} levels deep"))
            {
                if (_collectPropertyNamesAndShowProgressBar)
                {
                    // The collector lives only as long as the evaluation; disposing it when the
                    // call returns cancels its read loop.
                    using (new PropertyNameCollector(this._pipeName, this))
                    {
                        return this.EvaluateExpressionWtihProcessExitMonitor();
                    }
                }
                else
                {
                    return this.EvaluateExpressionWtihProcessExitMonitor();
                }
            }
        }

        internal void CompleteAddingMessages()
        {
          
        }

        private SerializationResult EvaluateExpressionWtihProcessExitMonitor()
        {
            // Monitors the process the VS debugger currently has selected, which is where the
            // serializer call runs.
            using (
               var debuggeeProcessExitMonitor = new DebuggeeProcessExitMonitor(
                  VisualStudioServices.DteDebugger.CurrentProcess.ProcessID,
                  this))
            {

                try
                {
                    string expressionWithCancelAndComputeInfo = RemoveMultipleCastsToDynamic(this._expression);
                    // Example: expression "x" becomes "(object)(x)", so the serializer receives it
                    // as an object argument.
                    expressionWithCancelAndComputeInfo = "(object)(" + expressionWithCancelAndComputeInfo + ")";
                    string extensionMethodName = "SerializeToJsonFile";
                   
                    
                    // Example result:
                    // "global::...Serializer.SerializeToJsonFile(@"C:\t.json",(object)(x),3,"cancelName","pipeName","skipName",5000,false,true,true,false);".
                    // The path sits in a verbatim literal, so its backslashes need no escaping.
                    // Booleans are lowercased because bool.ToString gives "True"/"False", which
                    // are not C# literals.
                    string methodCall =
                     "global::SolvaVex.Debugger.Shim.SerializeIntoJson.Serializer." + extensionMethodName + @"(@""" + this._filePath + "\"," +
                      expressionWithCancelAndComputeInfo + "," +
                      $"{_objectGraphDepth}," +
                      "\"" + _cancellationSignalName + "\",\"" + _pipeName + "\",\"" + _skipSignalName + "\"," +
                       $"{_timeout}," +
                      _serializeOnlyFieldsAndProps.ToString().ToLower() +
                      "," + _collectPropertyNamesAndShowProgressBar.ToString().ToLower() +
                      "," + _isForLameIndexing.ToString().ToLower() +
                      "," + _useSolvaVexContractResolver.ToString().ToLower() +
                      ");";

                   
                    return EvaluateExpression(methodCall, debuggeeProcessExitMonitor);

                }
                finally
                {
                    // Runs whether evaluation returns or throws. The lock keeps Cancel from
                    // setting the event while it is being disposed, and _finished makes later
                    // Cancel calls skip it.
                    lock (_syncRoot)
                    {
                        CancellationRequested.Dispose();
                        _finished = true;
                    }

                }
            }
        }

        /// <summary>
        /// With no AsDynamic wrapper the expression is returned unchanged. With one or more,
        /// ".RealObject" is appended once. With two or more, the wrapper name is also cut from all
        /// but the last occurrence. Example:
        /// "DebuggerShim.DynamicUtil.AsDynamic(DebuggerShim.DynamicUtil.AsDynamic(x))" becomes
        /// "(DebuggerShim.DynamicUtil.AsDynamic(x)).RealObject".
        /// </summary>
        private string RemoveMultipleCastsToDynamic(string expression)
        {
            int matchCounter = Regex.Matches(expression, "DebuggerShim.DynamicUtil.AsDynamic").Count;
            if (matchCounter == 0) return expression;
            expression += ".RealObject";
            {
                if (matchCounter < 2) return expression;
                
                // We should keep Real Object instead of taking from below, this case handled with only one statement of the .RealObject
                for (int i = 0; i < matchCounter - 1; i++)
                {
                    int index = expression.IndexOf("DebuggerShim.DynamicUtil.AsDynamic");
                    expression = expression.Remove(index, "DebuggerShim.DynamicUtil.AsDynamic".Length);
                }
            }

            return expression;
        }

       

        private SerializationResult EvaluateExpression(string statement, DebuggeeProcessExitMonitor debuggeeProcessExitMonitor)
        {
            Logger.SolvaVex.Info("Json Serialization process started.");
            var vsSDKExpressionEvaluator = new VsSDKExpressionEvaluator();
            // This fixed 60000 ms limit bounds the evaluator call itself. _timeout is a separate
            // value passed into the serializer call.
            var evalResult = vsSDKExpressionEvaluator.EvaluateExpression(statement, timeout: 60000, allowAllThreadsToRun: _allowAllThreadsToRun, backupTimeout: false, useVsCoreWhenDebugging: false);
            var result = Analyze(evalResult, debuggeeProcessExitMonitor);
            if (result == SerializationResult.TimedOut)
                IsTimeoutDuringVsSDKEvaluation = true;
            Logger.SolvaVex.InfoFormat("Json Serialization process finished - result was {0}.", result);
            return result;
        }

        /// <summary>
        /// Checks run in priority order: the cancel flag or cancellation text, timeout markers in
        /// the result text, debuggee exit, invalid values, the need for all threads to run, and
        /// finally any non-null value. A non-null value throws, so only a null result yields
        /// Completed. Because cancellation is checked first, a cancelled run whose text also shows
        /// a timeout reports Canceled.
        /// </summary>
        private SerializationResult Analyze(IDataValue evalResult, DebuggeeProcessExitMonitor processExitMonitor)
        {
            if (Cancelled || evalResult.ToString().Contains(typeof(OperationCanceledException).Name))
                return SerializationResult.Canceled;
            if (evalResult.ToString().Contains("OZ_SERIALIZATION_REACHED_TIMEOUT"))
                return SerializationResult.TimedOut;
            if (evalResult.ToString().Contains(typeof(TimeoutException).Name))
                return SerializationResult.TimedOut;
            // Exit is checked before the InvalidDataValue branch, so a debuggee that died
            // mid-evaluation gets a termination result rather than an exception. The monitor's
            // flags separate stack overflow, other non-zero codes and a zero code.
            if (processExitMonitor.HasExited)
            {
                if (processExitMonitor.IsErrorCodeStackOverflow)
                {
                    return SerializationResult.TerminatedDueToStackOverflow;
                }
                else if (processExitMonitor.IsTerminatedAbnormally)
                {
                    return SerializationResult.TerminatedWithErrorDuringEvaluation;
                }
                else
                {
                    return SerializationResult.TerminatedDuringEvaluation;
                }
            }

            if (evalResult is InvalidDataValue invalid)
            {
                if (invalid.HasTimedOut)
                    return SerializationResult.TimedOut;
                else if (invalid.HasThrownException)
                    return SerializationResult.FailedDueToExceptionInUserCode;
                else throw new SolvaVexException($"Failed to serialize value in debugee. Expression was: {evalResult.DisplayName}, Error was: {evalResult}");
            }

            if (evalResult is RequiresAllThreadsToRunValue)
                return SerializationResult.AllowAllThreadToRunRequired;
            if (IsExceptionInSolvaVexInjectedCode(evalResult))
                throw new SolvaVexException("An exception occured in DebuggerShim. Exception was: " + evalResult);
            return SerializationResult.Completed;
        }

        private static bool IsExceptionInSolvaVexInjectedCode(IDataValue evalResult)
        {
            return !evalResult.IsNull;
        }

        public void SkipCurrentProperty()
        {
           
        }

        /// <summary>
        /// Every message becomes CurrentMessage. A property name equal to LastSeenProperty returns
        /// before raising the event, so a run of the same name raises CurrentMessageChanged once.
        /// Non-property messages always raise it.
        /// </summary>
        public void ProcessIncomingMessage(string message)
        {
            var messageInfo = MessageInfo.ParseMessage(message);
            CurrentMessage = messageInfo;

            if (messageInfo.IsProperty)
            {
                if (LastSeenProperty == messageInfo.MessageBody)
                    return;
                LastSeenProperty = messageInfo.MessageBody;
            }

            CurrentMessageChanged(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            this.CompleteAddingMessages();
        }
    }
}
