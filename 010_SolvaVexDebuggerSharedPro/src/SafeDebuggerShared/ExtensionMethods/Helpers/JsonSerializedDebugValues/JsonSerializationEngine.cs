/*
 * Serializes a debugger expression's value to a temporary JSON file through a shim loaded into the
 * debugged process, then parses the file back into a JsonDebugProperty tree, optionally handing a
 * LuceneIndexer to the converter. A serialize step creates a SerializeObjectGraphOperation, runs
 * Perform and maps its SerializationResult to telemetry and message boxes; a deserialize step
 * reads the file with JsonDebugPropertyConverter. A SerializeAndDeserializeContext carries the
 * file path and cancellation handle between the two steps and records every file created so
 * finally blocks can delete them. Deserialization also reads the operation field, so it must
 * follow its serialize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using DebuggerShared;
using DebuggerShared.Helpers;
using DebuggerShared.Helpers.Exceptions;
using DebuggerShared.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.UI;
using DebuggerShared.Visualizer.WatchTree.UI;
using Newtonsoft.Json;
using SolvaVex.DebuggerSharedPro.Commands.Export;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Extensions;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.Roslyn;
using SolvaVex.Newtonsoft.Json;
using SafeDebuggerShared.Services.Telemetries;
using JsonSerializer = Newtonsoft.Json.JsonSerializer;

namespace SolvaVex.DebuggerSharedPro.ExtensionMethods.Helpers.JsonSerializedDebugValues
{
    public class JsonSerializationEngine : IDisposable
    {
        /// <summary>
        /// Passed into every JsonDebugPropertyConverter this engine creates.
        /// </summary>
        private readonly SemanticPosition _semanticPosition;
        /// <summary>
        /// Replaced on each serialize and read afterwards by StartDeserialize, ToDebugProperty and
        /// the batch finally block, so it reflects the last request run.
        /// </summary>
        private SerializeObjectGraphOperation _serializeObjectGraphOperation;
        /// <summary>
        /// ShowMessageBox replaces this with a fresh controller after closing its window.
        /// </summary>
        private FetchProgressWindowController _windowController = new FetchProgressWindowController();
        /// <summary>
        /// Shared by every deserialization run through this engine's own methods; direct callers of
        /// ToDebugProperty may pass another pool.
        /// </summary>
        private readonly StringInternPool _stringInternPool = new StringInternPool();

        public JsonSerializationEngine(SemanticPosition semanticPosition)
        {
            _semanticPosition = semanticPosition;
        }

        /// <summary>
        /// Releases the operation through Dispose if the engine was never disposed.
        /// </summary>
        ~JsonSerializationEngine()
        {
            Dispose();
        }

        /// <summary>
        /// Serializes one request with no progress window or time-out message, then feeds the
        /// result only to the indexer. Every exception is swallowed, and the temp files are deleted
        /// at the end in all cases.
        /// </summary>
        public void SerializeAndDeserializeForLameSearch(SerializeValueRequest request, LuceneIndexer indexer, int timeout, bool serializeOnlyFieldsAndProps)
        {
            using (new TraceStopWatch("Lame search"))
            {
                var context = new SerializeAndDeserializeContext();

                try
                {
                    // Deserialization follows whatever this call returns, and
                    // DeserializeForIndexingOnly passes allowAbruptEnd as true to the converter.
                    SerializeInternal(request.Expression, request.ObjectGraphDepth, context, timeout, serializeOnlyFieldsAndProps, true);

                    try
                    {
                        DeserializeForIndexingOnly(context, request.InternalName, indexer);
                    }
                    catch (Exception)
                    {
                        // A failed parse still completes the indexer's block so its queued jobs
                        // finish.
                        indexer.EndIndexing();
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    try
                    {
                        DeleteFiles(context.GetAllFilePaths());
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Processes requests in order and stops at the first failure, returning false;
        /// serializedValues then holds only the values produced before it. With three requests
        /// where the second fails, the list has one entry.
        /// </summary>
        public bool SerializeAndDeserialize(IEnumerable<SerializeValueRequest> requests, out List<DebugValue> serializedValues, LuceneIndexer indexer = null, bool serializeOnlyFieldsAndProps = false)
        {
            try
            {
                serializedValues = new List<DebugValue>();

                foreach (var request in requests)
                {
                    DebugValue serializedValue;
                    if (!SerializeAndDeserialize(request, out serializedValue, indexer, serializeOnlyFieldsAndProps))
                    {
                        return false;
                    }

                    serializedValues.Add(serializedValue);
                }
                return true;
            }
            finally
            {
                // Runs on success and failure alike: the progress window is closed once for the
                // whole batch, and the last operation is told that no more messages will be added.
                _windowController.CloseWindow();
                _serializeObjectGraphOperation?.CompleteAddingMessages();
            }
        }

        /// <summary>
        /// Runs one request end to end and deletes its temp files afterwards. Returns true once
        /// deserialization was attempted, even if StartDeserialize logged an error and result is
        /// null.
        /// </summary>
        private bool SerializeAndDeserialize(SerializeValueRequest request, out DebugValue result, LuceneIndexer indexer, bool serializeOnlyFieldsAndProps)
        {
            result = null;
            var context = new SerializeAndDeserializeContext();
            try
            {
                if (!InjectShimDLL())
                {
                    return false;
                }

                var couldSerializeInDebugee = SerializeInternal(request.Expression, request.ObjectGraphDepth, context, 12000, serializeOnlyFieldsAndProps);

                if (!couldSerializeInDebugee)
                {
                    // On serialization failure, queued indexing jobs are cancelled;
                    // CancelIndexingPendingTasks first waits for any running EndIndexing await.
                    indexer?.CancelIndexingPendingTasks();
                    return false;
                }

                result = StartDeserialize(request.InternalName, indexer, context);
                return true;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogException(ex);
                return false;
            }
            finally
            {
                try
                {
                    // GetAllFilePaths also includes files abandoned by context.Reset during a
                    // retry, not only the final path.
                    DeleteFiles(context.GetAllFilePaths());
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Parses the file named by context.Filepath and, on any exception, logs it and returns
        /// null instead of throwing.
        /// </summary>
        private DebugValue StartDeserialize(string rootInternalName, LuceneIndexer indexer, SerializeAndDeserializeContext context)
        {
            try
            {
                var serializedProperty = DeserializeInDebugger(context, rootInternalName, indexer);
                
                // Set by context.Reset when serialization was rerun; the indexer's documents are
                // deleted first and the file is parsed again, so the index is rebuilt from that
                // second parse.
                if (context.ShouldDeserializeAgain)
                {
                    indexer?.Reset();
                    serializedProperty = DeserializeInDebugger(context, rootInternalName, indexer);
                }

                return serializedProperty;
            }
            catch (Exception ex)
            {
                // Time-outs flagged by the operation are logged as warnings with no error UI; any
                // other exception goes through the normal error notification.
                if (_serializeObjectGraphOperation.IsTimeoutDuringVsSDKEvaluation)
                {
                    ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("VSSDKEvaluation returned with Timeout", ex, WarnOrErrorLevel.Warn);
                }
                else
                {
                    ErrorNotificationLogger.LogException(ex);
                }

                return null;
            }
        }

        /// <summary>
        /// Each path is deleted on its own: null entries are skipped, and a failure on one file
        /// does not stop the rest.
        /// </summary>
        private  void DeleteFiles(List<string> list)
        {
            foreach (var path in list)
            {
                try
                {
                    if (path != null)
                    {
                        File.Delete(path);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Serializes only and hands back the temp file path; nothing here deletes that file, so
        /// its cleanup falls to the caller.
        /// </summary>
        public bool Serialize(string expression, int objectGraphDepth, out string filePath, bool useDefaultJsonSerialization)
        {
           
            var context = new SerializeAndDeserializeContext();
            var result = Serialize(expression, objectGraphDepth, context, useDefaultJsonSerialization);
            filePath = context.Filepath;
            return result;
        }

        public bool Serialize(string expression, int objectGraphDepth, SerializeAndDeserializeContext context, bool useDefaultJsonSerialization)
        {
            try
            {
                // Default JSON serialization means not using the SolvaVex contract resolver, hence
                // the inverted flag; the timeout stays at its default of 12000.
                return SerializeInternal(expression, objectGraphDepth, context, useSolvaVexContractResolver: !useDefaultJsonSerialization);
            }
            finally
            {
                _windowController.CloseWindow();    
            }
            
        }   

        /// <summary>
        /// Loads the shim, then runs the serialization; a false from either step is returned
        /// unchanged.
        /// </summary>
        private bool SerializeInternal(string expression, int objectGraphDepth, SerializeAndDeserializeContext context, int timeout = 12000, bool serializeOnlyFieldsAndProps = false, bool isForLameSearch = false, bool useSolvaVexContractResolver = true)
        {
            if (!InjectShimDLL())
            {
                return false;
            }

            if (!SerializeInDebugee(expression, objectGraphDepth, context, timeout, serializeOnlyFieldsAndProps, isForLameSearch, useSolvaVexContractResolver))
            {
                return false;
            }

            return true;
        }

        public DebugValue DeserializeInDebugger(SerializeAndDeserializeContext context, string rootName, LuceneIndexer indexer = null)
        {
            var jsonPath = context.Filepath;
            // allowAbruptEnd is false here, unlike in DeserializeForIndexingOnly.
            return new DebugValue(ToDebugProperty(rootName, _stringInternPool, jsonPath, allowAbruptEnd: false, indexer: indexer), true);
        }

        public void DeserializeForIndexingOnly(SerializeAndDeserializeContext context, string rootName, LuceneIndexer indexer)
        {
            var jsonPath = context.Filepath;
            // The returned tree is discarded, so the call matters only for what the converter does
            // with the indexer.
            ToDebugProperty(rootName, _stringInternPool, jsonPath, allowAbruptEnd: true, indexer: indexer);
        }

        public JsonDebugProperty ToDebugProperty(string rootName, StringInternPool stringInternPool, string jsonPath, bool allowAbruptEnd, ExportProgressReport progressReport = null, LuceneIndexer indexer = null, int retries = 15)
        {
            // A null pool gets a fresh one, so interning then covers only this one parse.
            stringInternPool = stringInternPool ?? new StringInternPool();

            var converter = new JsonDebugPropertyConverter(rootName, stringInternPool, _semanticPosition, indexer, progressReport, allowAbruptEnd);

            var serailizer = JsonSerializer.CreateDefault(
                new JsonSerializerSettings()
                {
                    Converters = new JsonConverter[]
                                 {
                                     converter
                                 }
                });

            // Waits for the file to appear. With the default of 15 retries, retriesSoFar runs from
            // 0 to 14 before the test fails, giving at most 15 sleeps of 200 ms, about 3 seconds.
            // If the file is still missing, the FileStream below throws.
            var retriesSoFar = 0;
            while (!File.Exists(jsonPath) && retriesSoFar++ < retries)
            {
                System.Threading.Thread.Sleep(200);
            }
            
            // ReadWrite sharing lets the file be opened even while another handle still has it
            // open for writing.
            using (var fileStream = new FileStream(jsonPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var sr = new StreamReader(fileStream))
            {
                // Without an operation, the reader gets an event created already signalled.
                var cancellationRequested = _serializeObjectGraphOperation != null
                                                ? _serializeObjectGraphOperation.CancellationRequested
                                                : new System.Threading.ManualResetEvent(true);
                var reader = new SolvaVexJsonTextReader(sr, cancellationRequested);

                return serailizer.Deserialize<JsonDebugProperty>(reader);
            }
        }

        /// <summary>
        /// Loads the shim from this assembly's location. The two caught exception types show a
        /// message box and return false; any other exception reaches the caller.
        /// </summary>
        private static bool InjectShimDLL()
        {
            try
            {
                DebuggerShimLoader.LoadShim(Consts.GetAssemblyPathByType(typeof(JsonSerializationEngine)));

                return true;
            }
            catch (SolvaVexException)
            {
                SolvaVexMessageBoxWindow.Show("Failed to fetch object data", "Unable to fetch object data. Make sure the debugged process has sufficient privileges.",
                                            MessageBoxButton.OK);
            }
            catch (FuncEvalTimedOutException)
            {
                SolvaVexMessageBoxWindow.Show("Failed to fetch object data", "Unable to fetch object data because a previous function evaluation timed out.\n" +
                                                                           "Perform a Step Over and try again.", MessageBoxButton.OK);
            }

            return false;
        }

        /// <summary>
        /// Wraps the real work so the operation's cancellation handle is disposed whatever happens.
        /// The context still points to that handle, which is why Reset checks whether it is closed.
        /// </summary>
        private bool SerializeInDebugee(string expression, int objectGraphDepth, SerializeAndDeserializeContext context, int timeout, bool serializeOnlyFieldsAndProps, bool isForLameSearch = false, bool useSolvaVexContractResolver = true)
        {
            try
            {
                return SerializeInDebugeeInternal(expression, objectGraphDepth, context, timeout, serializeOnlyFieldsAndProps, isForLameSearch, useSolvaVexContractResolver);
            }
            finally
            {
                _serializeObjectGraphOperation?.CancellationRequested?.Dispose();
            }
        }

        private bool SerializeInDebugeeInternal(string expression, int objectGraphDepth, SerializeAndDeserializeContext context, int timeout, bool serializeOnlyFieldsAndProps, bool isForLameSearch = false, bool useSolvaVexContractResolver = true)
        {
            var filepath = context.Filepath;

            // A new operation replaces the field on every call, including the retry below.
            _serializeObjectGraphOperation = new SerializeObjectGraphOperation(expression, filepath, objectGraphDepth, false, timeout, serializeOnlyFieldsAndProps, isForLameSearch, useSolvaVexContractResolver);

            // The context shares this handle so Reset can later signal the same event.
            context.CancellationRequested = _serializeObjectGraphOperation.CancellationRequested;

            // Lame-search runs stay silent: no progress window here and no time-out message below.
            if (!isForLameSearch)
            {
                _windowController.ShowOrUpdateProgressWindow(_serializeObjectGraphOperation);
            }

            var status = _serializeObjectGraphOperation.Perform();

            // A cancelled operation returns false before any status handling, so it produces no
            // telemetry or message box.
            if (_serializeObjectGraphOperation.Cancelled)
            {
                return false;
            }

            switch (status)
            {
                // ExitCode is formatted as eight upper-case hex digits, so 255 becomes 0x000000FF.
                // The box appears only when a failed property name is known, and that name is
                // HTML-escaped because the text is rendered as HTML.
                case SerializationResult.TerminatedDueToStackOverflow:
                    CompositeTelemetryService.Instance.TrackAction(TelemetryAction.StackOverflowException, new Dictionary<string, string>
                                                                                                               {
                                                                                                                   {"ExitCode", $"0x{_serializeObjectGraphOperation.ExitCode:X8}"},
                                                                                                                   {"FailedProperty", _serializeObjectGraphOperation.FailedProperty}
                                                                                                               });
                    if (!string.IsNullOrWhiteSpace(_serializeObjectGraphOperation.FailedProperty))
                    {
                        ShowMessageBox("StackOverflowException Detected",
                                       $"<p>During inspection, one of the properties threw a <em>StackOverflowException</em>, which resulted in abnormal program termination.</p>" +
                                       $"<p>The offending property was: <strong>{_serializeObjectGraphOperation.FailedProperty.EscapeHtml()}</strong>.</p> " +
                                       $"<p>We recommend you fix this property to prevent it from throwing this exception in the future. You can exclude this property from inspection by decorating it with the <em>[DebuggerBrowsable(DebuggerBrowsableState.Never)]</em> attribute. </p>",
                                       isHtml: true);
                    }

                    break;

                case SerializationResult.TerminatedWithErrorDuringEvaluation:
                    CompositeTelemetryService.Instance.TrackAction(TelemetryAction.PropertyEvalException, new Dictionary<string, string>
                                                                                                            {
                                                                                                                {"ExitCode", $"0x{_serializeObjectGraphOperation.ExitCode:X8}"},
                                                                                                                {"FailedProperty", _serializeObjectGraphOperation.FailedProperty}
                                                                                                            });
                    if (!string.IsNullOrWhiteSpace(_serializeObjectGraphOperation.FailedProperty))
                    {
                        // Here the same code uses lower case, so 255 gives 0x000000ff in both the
                        // link target and the visible text.
                        ShowMessageBox("Operation Failed",
                                       $"<p>During inspection, one of the properties caused an error, which resulted in abnormal program termination with error code <a href=\"http://www.google.com/search?q=0x{_serializeObjectGraphOperation.ExitCode.ToString("x8")}\">0x{_serializeObjectGraphOperation.ExitCode.ToString("x8")}</a>.</p>" +
                                       $"<p>The offending property was: <strong>{_serializeObjectGraphOperation.FailedProperty.EscapeHtml()}</strong>.</p> ",
                                       isHtml: true);
                    }

                    break;

                case SerializationResult.TerminatedDuringEvaluation:
                    CompositeTelemetryService.Instance.TrackAction(TelemetryAction.PropertyEvalException);
                    ShowMessageBox("Operation Failed", "Operation failed because the program terminated during evaluation.");
                    break;

                case SerializationResult.Canceled:
                    CompositeTelemetryService.Instance.TrackAction(TelemetryAction.OperationCanceled);
                    break;

                case SerializationResult.TimedOut:
                    CompositeTelemetryService.Instance.TrackAction(TelemetryAction.OperationTimedOut, new Dictionary<string, string>
                                                                                                       {
                                                                                                           {"Last Property", _serializeObjectGraphOperation.LastSeenProperty}
                                                                                                       });

                    if (!isForLameSearch)
                    {
                        ShowMessageBox("Operation Timed Out",
                                       "The operation failed because a time-out occured while retrieving the object's data.\nConsider decreasing the depth of the search via SolvaVex → Options.");
                    }

                    break;

                case SerializationResult.FailedDueToExceptionInUserCode:
                    ShowMessageBox("SolvaVex", $"Failed to fetch object data.\nAn exception occured while evaluating the expression:\n{expression}");
                    break;

                // The operation is disposed, and the context moves to a fresh file path while
                // keeping the old one for deletion and flagging a second deserialize. The whole
                // call then repeats with serializeOnlyFieldsAndProps forced to true.
                case SerializationResult.AllowAllThreadToRunRequired:
                    _serializeObjectGraphOperation.Dispose();
                    context.Reset();
                    return SerializeInDebugeeInternal(expression, objectGraphDepth, context, timeout, true, isForLameSearch, useSolvaVexContractResolver);
            }

            // Every status except Completed yields false, including those that only record
            // telemetry.
            return status == SerializationResult.Completed;
        }

        /// <summary>
        /// Closes the progress window before the modal box appears, then creates a new controller
        /// so later progress goes through a fresh one.
        /// </summary>
        private MessageBoxResult ShowMessageBox(string title, string text, MessageBoxButton buttons = MessageBoxButton.OK, bool isHtml = false)
        {
            _windowController.CloseWindow();

            var result = isHtml
                             ? SolvaVexMessageBoxWindow.ShowHtml(title, text, buttons: buttons, addCancelButton: true)
                             : SolvaVexMessageBoxWindow.Show(title, text, buttons: buttons, addCancelButton: true);

            _windowController = new FetchProgressWindowController();

            return result;
        }

        /// <summary>
        /// A new GUID per call keeps temp files from colliding across requests and retries.
        /// </summary>
        public static string GenerateJsonFileName()
        {
            return Path.Combine(Consts.TempFolder, $"SolvaVexObjectDump_{Guid.NewGuid()}.bin");
        }

        /// <summary>
        /// Holds one request's current temp file, the files it abandoned on retry, the cancellation
        /// handle shared with the operation, and whether deserialization must run twice.
        /// </summary>
        public class SerializeAndDeserializeContext
        {
            private List<string> _previousFilePaths = new List<string>() ;

            public string Filepath { get; set; }
            public EventWaitHandle CancellationRequested { get; set; }
            public bool ShouldDeserializeAgain { get; set; }

            public SerializeAndDeserializeContext() : this(GenerateJsonFileName())
            {
            }

            public SerializeAndDeserializeContext(string filepath)
            {
                Filepath = filepath;
            }

            public List<string> GetAllFilePaths() {
                // Previous paths come first, then the current one: after one Reset this returns
                // the first generated path followed by the second.
                return new List<string>(_previousFilePaths) { Filepath };
            }

            public void Reset()
            {
                ShouldDeserializeAgain = true;
                _previousFilePaths.Add(Filepath);
                Filepath = GenerateJsonFileName();

                // The handle may already have been disposed by SerializeInDebugee's finally block.
                // An open handle is signalled; a closed or null one is replaced by a new
                // AutoResetEvent created signalled.
                if (CancellationRequested?.SafeWaitHandle.IsClosed == false)
                {
                    CancellationRequested?.Set();
                }
                else
                {
                    CancellationRequested = new System.Threading.AutoResetEvent(true);
                }
            }
        }

        public DebugValue DeserializeInDebugger(string jsonPath, string rootName, ExportProgressReport progressReport)
        {
            return new DebugValue(ToDebugProperty(rootName, _stringInternPool, jsonPath, allowAbruptEnd: false, progressReport: progressReport), true);
        }

        /// <summary>
        /// Nulling the field makes a second call, such as the finalizer's, do nothing.
        /// </summary>
        public void Dispose()
        {
            _serializeObjectGraphOperation?.Dispose();
            _serializeObjectGraphOperation = null;
        }
    }
}
