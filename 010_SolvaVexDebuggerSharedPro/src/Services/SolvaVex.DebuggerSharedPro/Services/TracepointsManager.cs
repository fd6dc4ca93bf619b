/*
 * Keeps the table of tracepoints keyed by breakpoint identifier and turns add or update requests
 * into non-breaking debugger breakpoints whose message is generated from a revision number and the
 * raw text. Requests go out through the breakpoints service. In this class the table changes only
 * in the OnBreakpointAdded and OnBreakpointDeleted callbacks, which replace or drop entries, clear
 * IsAlive on the old info and raise the matching event. Debugger output recognised as a tracepoint
 * message is wrapped and raised as TracepointHitEvent. The log window view model built in the
 * constructor is the one fed by these messages. A string intern pool is also held for callers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.EventArgs;
using DebuggerShared.Themes;
using DebuggerShared.Visualizer.Tracepoints;
using JetBrains.Annotations;
using SolvaVex.DebuggerSharedPro.Visualizer.Exceptions;
using SolvaVex.DebuggerSharedPro.Visualizer.TracePoints;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.ExtensionMethods;

namespace SolvaVex.DebuggerSharedPro.Services
{
    /// <summary>
    /// Manages the list of tracepoints i.e. adds, updates and deletes 'tracepoint breakpoints' via the debugger breakpoints mechanism.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class TracepointsManager : BreakpointsManagerBase<TracepointInfo>
    {
        private const string TracepointMarker = "SolvaVexTracepoint";

        /// <summary>
        /// Starting with an empty delegate lets OnDebuggerMessage raise the event without a null
        /// check, even when nothing has subscribed.
        /// </summary>
        public event EventHandler<TracepointHitEventArgs> TracepointHitEvent = delegate
        {
        };

        private readonly TracepointsWindowViewModel _tracepointLogViewer;
        private StringInternPool _stringInternMechanism;
        /// <summary>
        /// AddOrUpdateTracepoint hands out the current value and then increments it, so the first
        /// tracepoint gets 0, the next 1, and so on.
        /// </summary>
        private int _lastTracepointRevisionNumber;
        /// <summary>
        /// Set after the first tracepoint message, so the tool window layout is updated only once.
        /// </summary>
        private bool _isTracePointsLayoutUpdated;

        [ImportingConstructor]
        public TracepointsManager(BreakpointsService service, BreakpointOnPropertyHelper helper, BreakpointLocator locator, SolvaVex.DebuggerSharedPro.UI.StatusBarIndicatorModel statusBarIndicatorModel,
          IRoslynServices roslynServices, IThemingManager themingManager)
          : base(TracepointMarker, service, helper, roslynServices)
        {
            // A failure here is logged without the error notification UI instead of being thrown,
            // so the part is still constructed. The three subscriptions connect the manager to
            // debugger output, shutdown and window activation.
            try
            {
                // Unfortunately we have to create a stacktrace document builder here in order to use it in the viewer model
                StackTraceFlowDocumentBuilder documentBuilder = new StackTraceFlowDocumentBuilder(
                    new ExceptionFrameNavigator(new NavigateToFileCommandHandler()),
                    roslynServices, themingManager);
                _tracepointLogViewer = new TracepointsWindowViewModel(this, statusBarIndicatorModel, documentBuilder, themingManager);
                _stringInternMechanism = new StringInternPool();
                VisualStudioEvents.DebuggerMessage += OnDebuggerMessage;
                VisualStudioEvents.BeginShutdown += OnVisualStudioBeginShutdown;
                VisualStudioEvents.InnerWindowActivated += OnInnerWindowActivated;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        /// <summary>
        /// An existing tracepoint at the location keeps its Guid and passes its target type on to
        /// additionalData. For a newly created tracepoint the message is used as is. Otherwise it
        /// is appended to the existing raw message, so "A" and "B" give "A B".
        /// </summary>
        public TracepointInfo AddTracepoint([NotNull] BreakpointLocation location, [NotNull] TracepointAdditionalData additionalData, string message, bool isNewlyCreated)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }
            if (additionalData == null)
            {
                throw new ArgumentNullException(nameof(additionalData));
            }

            TracepointInfo existingTracepoint = GetBreakpointOnLocation(location);

            EvaluateAdditionalData(existingTracepoint, additionalData);
            string rawMessage = isNewlyCreated ? message : ComposeTracepointRawMessage(existingTracepoint, message);
            
            Guid guid = existingTracepoint != null ? existingTracepoint.Identifier.Guid : Guid.NewGuid();
            return AddOrUpdateTracepoint(guid, location, additionalData, rawMessage);
        }

        /// <summary>
        /// Each call takes the next revision number, whether it adds or updates. The debugger
        /// message is generated from that number and the text, and BreakWhenHit false keeps the
        /// breakpoint from stopping execution.
        /// </summary>
        public TracepointInfo AddOrUpdateTracepoint(Guid guid, BreakpointLocation location, TracepointAdditionalData additionalData, string message)
        {
            BreakpointIdentifier identifier = new BreakpointIdentifier(Tag, guid);
            additionalData.RevisionNumber = _lastTracepointRevisionNumber++;
            DebuggerBreakpointInfo debuggerBreakpointInfo = new DebuggerBreakpointInfo(identifier)
            {
                Location = location,
                AdditionalData = additionalData,
                Message = DebuggerExpressionGenerator.GetExpression(additionalData.RevisionNumber, message),
                Condition = ComposeCondition(additionalData),
                BreakWhenHit = false,
                Enabled = true
            };
            Service.AddOrUpdateBreakpoint(debuggerBreakpointInfo);
            // This lookup depends on an entry for identifier being in _breakpoints by now;
            // OnBreakpointAdded is the method here that stores one.
            return _breakpoints[identifier];
        }

        public void DeleteAllTracepoints()
        {
            // Only alive entries are deleted. ToArray takes a snapshot, so the loop does not
            // enumerate _breakpoints while removals, such as those OnBreakpointDeleted makes,
            // change it.
            foreach (KeyValuePair<BreakpointIdentifier, TracepointInfo> entry in _breakpoints.Where(entry => entry.Value.IsAlive).ToArray())
            {
                Service.DeleteBreakpoint(entry.Value.Identifier);
            }
        }

        /// <summary>
        /// Returns the first stored tracepoint with this revision number, alive or not. The cast
        /// throws if an entry carries data of another type.
        /// </summary>
        public TracepointInfo GetTracepointInfo(int revisionNumber)
        {
            return _breakpoints.Values.FirstOrDefault(tracepoint => ((TracepointAdditionalData)tracepoint.AdditionalData).RevisionNumber == revisionNumber);
        }

        /// <summary>
        /// Considers only alive tracepoints with a resolved actual location. The file is compared
        /// with IsSameFileName and the line exactly, and the result is null when none matches.
        /// </summary>
        public TracepointInfo GetTracepointOnLine(string filePath, int line)
        {
            return _breakpoints.Values.FirstOrDefault(tracepoint => tracepoint.IsAlive && tracepoint.ActualLocation != null && tracepoint.ActualLocation.FilePath.IsSameFileName(filePath) && tracepoint.ActualLocation.Location.Line == line);
        }

        protected override bool BreakpointPredicate(TracepointInfo breakpoint, BreakpointLocation location)
        {
            return base.BreakpointPredicate(breakpoint, location) && breakpoint.IsAlive; // Only alive tracepoints are taken into account
        }

        /// <summary>
        /// A known identifier arriving again means an update: the new info takes the slot, the old
        /// one is marked not alive, and both go out through RaiseUpdated. An unknown identifier is
        /// stored and announced with RaiseAdded.
        /// </summary>
        public override void OnBreakpointAdded(DebuggerBreakpointInfo bp)
        {
            var tracepointInfo = BuildInfo(bp);
            if (_breakpoints.TryGetValue(bp.Identifier, out TracepointInfo oldInfo))
            {
                _breakpoints[tracepointInfo.Identifier] = tracepointInfo;
                oldInfo.IsAlive = false;
                RaiseUpdated(tracepointInfo, oldInfo);
            }
            else
            {
                _breakpoints[tracepointInfo.Identifier] = tracepointInfo;
                RaiseAdded(tracepointInfo);
            }
        }

        /// <summary>
        /// Unknown identifiers are ignored. Known ones are removed, marked not alive for anyone
        /// still holding the info, and announced with RaiseDeleted.
        /// </summary>
        public override void OnBreakpointDeleted(DebuggerBreakpointInfo bp)
        {
            if (!_breakpoints.TryGetValue(bp.Identifier, out TracepointInfo tracepointInfo))
            {
                return;
            }

            _breakpoints.Remove(bp.Identifier);
            tracepointInfo.IsAlive = false;
            RaiseDeleted(tracepointInfo);
        }

        /// <summary>
        /// Info built from the debugger's breakpoint starts alive. Its debugger message is
        /// converted back to raw text, the form that ComposeTracepointRawMessage appends to.
        /// </summary>
        protected override TracepointInfo BuildInfo(DebuggerBreakpointInfo bp)
        {
            return new TracepointInfo(bp.Identifier)
            {
                Location = bp.Location,
                ActualLocation = bp.ActualLocation,
                AdditionalData = bp.AdditionalData,
                IsAlive = true,
                RawMessage = DebuggerExpressionGenerator.ConvertParsedMessageToRawMessage(bp.Message),
                Condition = bp.Condition,
                Enabled = bp.Enabled
            };
        }

        /// <summary>
        /// Attaches the log view model to the tracepoints tool window and initialises it with the
        /// window grid, unless the data context is already a TracepointsWindowViewModel.
        /// </summary>
        private void InitializeToolWindow()
        {
            TracepointsControl contentControl = VisualStudioServices.ToolWindowFactory.GetToolWindow<TracepointsControl>().ContentControl;
            if (!(contentControl.DataContext is TracepointsWindowViewModel))
            {
                contentControl.DataContext = _tracepointLogViewer;
                _tracepointLogViewer.Init(contentControl.grid);
            }
        }

        /// <summary>
        /// Messages that fail IsTracepointMessage are ignored. For each tracepoint message the log
        /// viewer is told to start listening, then the text, thread id and process id are wrapped
        /// in a display message for TracepointHitEvent.
        /// </summary>
        private void OnDebuggerMessage(object sender, DebuggerMessageEventArgs e)
        {
            string message = e.Message;
            if (!message.IsTracepointMessage())
            {
                return;
            }

            if (!_isTracePointsLayoutUpdated)
            {
                UpdateTracePointsLayout();
                _isTracePointsLayoutUpdated = true;
            }

            _tracepointLogViewer.StartListeningToTracepointMessages();

            TracepointDisplayMessage tracepointMessage = new TracepointDisplayMessage(message, e.ThreadId, e.ProcessId, this);
            TracepointHitEvent(this, new TracepointHitEventArgs(tracepointMessage));
        }

        /// <summary>
        /// Drops the debugger message and shutdown subscriptions and disposes the log viewer.
        /// </summary>
        private void OnVisualStudioBeginShutdown(object sender, System.EventArgs e)
        {
            VisualStudioEvents.DebuggerMessage -= OnDebuggerMessage;
            VisualStudioEvents.BeginShutdown -= OnVisualStudioBeginShutdown;
            _tracepointLogViewer.Dispose();
        }

        /// <summary>
        /// Unsubscribes after the first activation, so the tool window setup here runs once per
        /// manager.
        /// </summary>
        private void OnInnerWindowActivated(object sender, System.EventArgs e)
        {
            InitializeToolWindow();
            VisualStudioEvents.InnerWindowActivated -= OnInnerWindowActivated;
        }

        private void UpdateTracePointsLayout()
        {
            VisualStudioServices.ToolWindowFactory.GetToolWindow<TracepointsControl>().ContentControl.UpdateLayout();
        }

        /// <summary>
        /// Copies the existing tracepoint's target type onto the incoming data, changing the
        /// caller's object. Nothing changes when there is no existing tracepoint or its data is of
        /// another type.
        /// </summary>
        private void EvaluateAdditionalData(TracepointInfo existingTracepoint, TracepointAdditionalData additionalData)
        {
            if (existingTracepoint == null)
            {
                return;
            }

            var existingTracepointAdditionalData = existingTracepoint.AdditionalData as TracepointAdditionalData;
            if (existingTracepointAdditionalData == null)
            {
                return;
            }

            additionalData.BreakpointTargetType = existingTracepointAdditionalData.BreakpointTargetType;
        }

        /// <summary>
        /// Joins the existing raw message and the new one with a space, leaving out whichever is
        /// null or empty. With both missing the result is an empty string.
        /// </summary>
        private string ComposeTracepointRawMessage(TracepointInfo existingTracepoint, string message)
        {
            List<string> messages = new List<string>();
            if (existingTracepoint != null && !string.IsNullOrEmpty(existingTracepoint.RawMessage))
            {
                messages.Add(existingTracepoint.RawMessage);
            }
            if (!string.IsNullOrEmpty(message))
            {
                messages.Add(message);
            }
            return string.Join(" ", messages);
        }

        /// <summary>
        /// Interning and clearing both act on the single pool created in the constructor.
        /// </summary>
        public string InternString(string valueToIntern)
        {
            return _stringInternMechanism.Intern(valueToIntern);
        }

        public void ClearStringInternMechanism()
        {
            _stringInternMechanism.Clear();
        }
    }
}
