/*
 * Backs a tracepoint log window by collecting hit messages from a TracepointsManager and exposing
 * them with search, clear, export and go-to-source commands. StartListeningToTracepointMessages
 * turns the manager's hit events into a stream that records a display text per message id in
 * _idToRawMessageDictionary, groups hits into 300 ms batches and appends each non-empty batch on
 * the dispatcher. That dictionary supplies the grid's auto-filter distinct values. Clear empties
 * it along with the messages and the manager's string interning. Init must run first so the grid
 * is captured for clear-on-each-run, Dispose detaches that hook, and every change to the message
 * collection updates the status bar count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using DebuggerShared.Helpers;
using DebuggerShared.Helpers.Wpf;
using DebuggerShared.Services;
using DebuggerShared.Themes;
using DebuggerShared.Visualizer.Tracepoints;
using JetBrains.Annotations;
using SolvaVex.DebuggerSharedPro.Converters;
using SolvaVex.DebuggerSharedPro.Services;
using SolvaVex.DebuggerSharedPro.UI;
using SolvaVex.DebuggerSharedPro.Visualizer.Exceptions;
using SolvaVex.Infrastructure.ExtensionMethods;
using Xceed.Wpf.DataGrid;
using StringExtensions = SolvaVex.Infrastructure.Common.Extensions.StringExtensions;

namespace SolvaVex.DebuggerSharedPro.Visualizer.TracePoints
{
    public class TracepointsWindowViewModel : ObservableObject, IDisposable
    {
        private readonly TracepointsManager _manager;
        private ICommand _clearCommand;
        private ICommand _exportCommand;
        private Predicate<object> _searchTermFilter;
        private ICommand _goToLineCommand;
        /// <summary>
        /// Single backing list for the grid; its count drives the status bar indicator and whether
        /// export is enabled.
        /// </summary>
        private readonly ObservableRangeCollection<TracepointDisplayMessage> _messages = new ObservableRangeCollection<TracepointDisplayMessage>();
        /// <summary>
        /// Maps a message id to the formatted text of its tracepoint; once an id is present, later
        /// hits with that id leave the entry unchanged.
        /// </summary>
        private readonly IDictionary<int, string> _idToRawMessageDictionary = new Dictionary<int,string>();
        [UsedImplicitly]
        public ICommand GoToLineCommand
        {
            get
            {
                // Executable only when the parameter is a TracepointDisplayMessage, so other row
                // types leave the command disabled.
                return _goToLineCommand ?? (_goToLineCommand = new RelayCommand((Action<object>)GoToTracepoint, o => o is TracepointDisplayMessage));
            }
        }

        public ICommand OpenCommand { get; set; }

        private static void GoToTracepoint(object o)
        {
            if (o is TracepointDisplayMessage tpMessage)
            {
                var traceInfo = tpMessage.Tracepoint;
                // Nothing happens when the message has no tracepoint or no resolved location.
                if (traceInfo is null || traceInfo.ActualLocation == null) return;
                // Opens the file first, then moves the active document's selection to the location
                // line, so the second step relies on the opened file having become the active
                // document.
                VisualStudioServices.Dte.ItemOperations.OpenFile(traceInfo.ActualLocation.FilePath, "{7651A703-06E5-11D1-8EBD-00A0C90F26EA}");
                ((EnvDTE.TextSelection)VisualStudioServices.Dte.ActiveDocument.Selection).GotoLine(traceInfo.ActualLocation.Location.Line, false);
            }
        }

        private string _searchTerm;
        private Xceed.Wpf.DataGrid.DataGridControl _capturedGridContainer;

        [UsedImplicitly]
        public string SearchTerm
        {
            get => _searchTerm;
            set
            {
                // Skips the notification when the term is unchanged.
                if (value == _searchTerm)
                {
                    return;
                }

                _searchTerm = value;
                RaisePropertyChanged("SearchTerm");
            }
        }

        [UsedImplicitly]
        public bool IsClearOnEachRunEnabled
        {
            // Has no backing field; the value lives in the persisted settings, and the setter
            // saves at once so the choice carries across sessions.
            get => global::DebuggerShared.BugAidSettings.Default.IsTracePointsClearOnEachRunEnabled;
            set
            {
                if (value == global::DebuggerShared.BugAidSettings.Default.IsTracePointsClearOnEachRunEnabled)
                {
                    return;
                }

                global::DebuggerShared.BugAidSettings.Default.IsTracePointsClearOnEachRunEnabled = value;
                global::DebuggerShared.BugAidSettings.Default.Save();
                RaisePropertyChanged("IsClearOnEachRunEnabled");
            }
        }

        [UsedImplicitly]
        public ICommand ClearCommand
        {
            get
            {
                return _clearCommand ?? (_clearCommand = new RelayCommand((Action<object>)Clear));
            }
        }

        private void Clear(object control)
        {
            // Precondition: control is a DataGridControl whose ItemsSource is a
            // DataGridCollectionView, otherwise the cast or the member access throws.
            var collectionView = (DataGridCollectionView) (control as DataGridControl).ItemsSource;

            // After each column's filter values are emptied, the mode is set to None and then back
            // to And, so the view leaves auto-filtering and re-enters it with nothing selected.
            collectionView.AutoFilterValues.Values.ForEach(v => v.Clear());
            collectionView.AutoFilterMode = AutoFilterMode.None;
            collectionView.AutoFilterMode = AutoFilterMode.And;

            // Clearing raises CollectionChanged, which resets the status bar count to 0.
            TraceMessages.Clear();
            _idToRawMessageDictionary.Clear();
            _manager.ClearStringInternMechanism();
        }

        [UsedImplicitly]
        public ICommand ExportCommand
        {
            get
            {
                // Enabled only while at least one message exists.
                return _exportCommand ?? (_exportCommand =
                           new RelayCommand((Action<object>)Export, _ => _messages.Count > 0));
            }
        }

        private void Export(object grid)
        {
            if (grid is DataGridControl dataGrid)
            {
                TracepointExporter.Export(dataGrid, _messages);
            }
        }

        private void BeforeDebuggingCommand(object sender, BeforeCommandExecutionEventArg e)
        {
            // Runs before the start-debugging command and uses the grid stored by Init, so it
            // depends on Init having been called.
            if (IsClearOnEachRunEnabled)
            {
                Clear(_capturedGridContainer);
            }
        }

        [UsedImplicitly]
        public Predicate<object> SearchTermFilterPredicate
        {
            get
            {
                // Created once and reads SearchTerm each time it runs, so it follows later term
                // changes. A row matches when its message text, or its stack trace text if one
                // exists, contains the term. Objects that are not messages never match.
                return _searchTermFilter ?? (_searchTermFilter = obj =>
                {
                    if (obj is TracepointDisplayMessage message)
                    {
                        var b = StringExtensions.Contains(message.Message.ToString(), SearchTerm, false);
                        if (message.StackTrace != null)
                        {
                            b = b || StringExtensions.Contains(message.StackTrace.ToString(), SearchTerm, false);
                        }

                        return b;
                    }
                    
                    return false;
                });
            }
        }

        private readonly StackTraceFlowDocumentBuilder _stackTraceBuilder;
        private readonly IThemingManager _themingManager;
        private bool _shouldPopupStayOpen;
        private SolvaVex.DebuggerSharedPro.UI.StatusBarIndicatorModel _statusBarIndicatorModel;

        [UsedImplicitly]
        public ObservableRangeCollection<TracepointDisplayMessage> TraceMessages
        {
            get { return _messages; }
        }

        public TracepointsWindowViewModel(TracepointsManager manager, StatusBarIndicatorModel statusBarIndicatorModel, 
            StackTraceFlowDocumentBuilder stackTraceFlowDocumentBuilder, IThemingManager themingManager)
        {
            // The manager and the status bar model are required; the other two dependencies are
            // stored as given.
            _manager = manager ?? throw new ArgumentNullException(nameof(manager));
            _shouldPopupStayOpen = false;
            _statusBarIndicatorModel =
                statusBarIndicatorModel ?? throw new ArgumentNullException(nameof(statusBarIndicatorModel));
            _stackTraceBuilder = stackTraceFlowDocumentBuilder;
            _themingManager = themingManager;

            MessageQueryDistinctValueHandler = MessageQueryDistinctValue;

            // On a theme change, built stack trace documents are set to null so that OpenCallstack
            // builds each one again the next time it is opened.
            _themingManager.ThemeChanged += (sender, args) =>
            {
                var messages = _messages;
                if (messages == null)
                {
                    return;
                }
                messages.Select(m => m.StackTrace).WhereNotNull()
                    .ForEach(s => s.Document = null);
            };
            
            OpenCommand = new RelayCommand((Action<object>)OpenCallstack);

            // Keeps the status bar count in step with the list from construction on.
            _messages.CollectionChanged += MessagesCollectionChanged;
        }

        public void Init(Xceed.Wpf.DataGrid.DataGridControl capturedGridContainer)
        {
            // Guarded so that repeated calls do not subscribe twice; only the first grid passed in
            // is kept.
            if (!_isInit)
            {
                _capturedGridContainer = capturedGridContainer;

                VisualStudioEvents.GetCommandEventsSubscription(SolvaVex.Infrastructure.Common.Consts.CmdStartDebugging)
                    .BeforeCommandExecuted += BeforeDebuggingCommand;

                _isInit = true;
            }
        }

        public void Dispose()
        {
            // The guard makes a second Dispose harmless by preventing a second unsubscribe.
            if (!_disposed)
            {
                VisualStudioEvents.GetCommandEventsSubscription(SolvaVex.Infrastructure.Common.Consts.CmdStartDebugging)
                    .BeforeCommandExecuted -= BeforeDebuggingCommand;

                _disposed = true;
            }
        }

        private bool _isInit;
        private bool _disposed;

        private bool _isListening;
        public void StartListeningToTracepointMessages()
        {
            // Subscribes at most once; the subscription object is not kept.
            if (_isListening)
            {
                return;
            }
            _isListening = true;

            // Each hit first passes through TracepointHitEvent to record its id text, then only
            // its Message continues. Buffer collects all hits arriving within each 300 ms window
            // into one list, for example 40 hits become a single AddRange. Where drops empty
            // windows, and ObserveOnDispatcher makes the collection change on the UI thread. The
            // dictionary write happens earlier, on the thread that raised the event.
            Observable.FromEventPattern<EventHandler<TracepointHitEventArgs>, TracepointHitEventArgs>(
                    h => _manager.TracepointHitEvent += h, h => _manager.TracepointHitEvent -= h)
                .Select(p => TracepointHitEvent(p.EventArgs)
                    .Message)
                .Buffer(TimeSpan.FromMilliseconds(300))
                .Where(p => p.Any())
                .ObserveOnDispatcher().Subscribe(p => TraceMessages.AddRange(p));
        }

        private void MessagesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Mirrors the current message count, for example 0 right after Clear.
            _statusBarIndicatorModel.PendingMessageCount = _messages?.Count ?? 0;
        }

        private void OpenCallstack(object o)
        {
            // Expects a StackTraceDetails; the document is built lazily, only once, until a theme
            // change resets it.
            StackTraceDetails stackTrace = (StackTraceDetails) o;
            if (stackTrace.Document == null)
                stackTrace.Document = _stackTraceBuilder.Build(stackTrace.Lines, null);
        }

        private TracepointHitEventArgs TracepointHitEvent(TracepointHitEventArgs e)
        {
            // Only the first hit for an id is recorded. A hit without a tracepoint records
            // nothing, so its rows later fall under "(Other)".
            if (!_idToRawMessageDictionary.ContainsKey(e.Message.Message.Id))
            {
                var traceInfo = e.Message.Tracepoint;
                if (traceInfo != null)
                {
                    _idToRawMessageDictionary.Add(e.Message.Message.Id, TracepointMessageFormatter.GetTracepointDisplayText(traceInfo));
                }
            }
            return e;
        }

        [UsedImplicitly]
        public EventHandler<QueryDistinctValueEventArgs> MessageQueryDistinctValueHandler { get; private set; }

        public bool ShouldPopupStayOpen
        {
            get => _shouldPopupStayOpen;
            set
            {
                // Raises a change notification on every set, even when the value is unchanged.
                _shouldPopupStayOpen = value;
                RaisePropertyChanged(nameof(ShouldPopupStayOpen));
            }
        }

        private void MessageQueryDistinctValue(object sender, QueryDistinctValueEventArgs e)
        {
            // Gives the auto-filter list the tracepoint text instead of each message's own text.
            // For example, if id 7 was recorded, it shows that tracepoint's formatted text, while
            // an unrecorded id shows "(Other)".
            if (e.DataSourceValue is TraceMessageDetails message)
            {
                e.DistinctValue = _idToRawMessageDictionary.ContainsKey(message.Id) ? 
                    _idToRawMessageDictionary[message.Id] : "(Other)";
            }
        }
    }
}
