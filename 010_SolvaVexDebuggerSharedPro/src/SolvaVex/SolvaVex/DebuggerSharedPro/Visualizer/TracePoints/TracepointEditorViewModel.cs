/*
 * View model for the tracepoint editor window. It holds the message expression being edited, shows
 * a live rich-text preview of it, and writes the result back through the window controller.
 * UpdateViewedBreakpoint loads a breakpoint, choosing either a setter-specific preview generator
 * or the general one, and loads the raw message. Every change to Expression then passes through a
 * throttled reactive pipeline that runs GetMessagePreview on the dispatcher and stores the result
 * in MessagePreview. OnClosed clears the generator, so previews come back empty until another
 * breakpoint is loaded.
 */
#region

using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Package;
using DebuggerShared.Package.DesignMode;
using DebuggerShared.Services;
using DebuggerShared.UI;
using DebuggerShared.UI.AddSetterBreakpoints;
using DebuggerShared.UI.BreakpointsExecptionSettings.Models;
using DebuggerShared.UI.Localization;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.Expressions;
using DebuggerShared.Visualizer.StatementPreview;
using DebuggerShared.Visualizer.Tracepoints;
using SolvaVex.DebuggerSharedPro.Expressions;
using SolvaVex.DebuggerSharedPro.Package;
using SolvaVex.DebuggerSharedPro.Services;
using SolvaVex.DebuggerSharedPro.UI;
using SolvaVex.DebuggerSharedPro.UI.CodeEditor;
using SolvaVex.DebuggerSharedPro.Visualizer.TracePoints.Editor;
using EnvDTE90a;
using SolvaVex.Infrastructure.Common;
using SafeDebuggerShared.Services;
using SafeDebuggerShared.Services.Telemetries;
using SafeDebuggerShared.UI;
using SafeDebuggerSharedData.Debugging;
using DebuggerShared.Services.ErrorNotification;
using Task = System.Threading.Tasks.Task;

#endregion

namespace SolvaVex.DebuggerSharedPro.Visualizer.TracePoints
{
    /// <summary>
    /// With the Shared creation policy the container hands out one instance, so state such as
    /// _previewGenerator and _expression carries over between editing sessions unless it is reset.
    /// </summary>
    [Export(typeof(TracepointEditorViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TracepointEditorViewModel : BreakpointViewModelBase<TracepointInfo>
    {
        private readonly TracepointEditorWindowController _controller;
        private readonly TracepointLexicalScopeAnalyzer _lexicalScopeAnalyzer;
        private readonly Debugger4                      _debugger;
        private          string                         _expression;
        private          FileLocation                   _actualLocation;
        /// <summary>
        /// This is null before the first UpdateViewedBreakpoint and after OnClosed. While it is
        /// null, GetMessagePreview returns empty text.
        /// </summary>
        private          TracepointPreviewGeneratorBase _previewGenerator;
        private          RichText                       _messagePreview;
        private          bool                           _isErrorInCondition;
        private          string                         _conditionErrorText;
        private readonly IRoslynServices _roslyn;

        /// <summary>
        /// A preview is computed only after Expression has been unchanged for this long. Typing
        /// "a", "ab" and "abc" within 150 ms produces a single preview, for "abc".
        /// </summary>
        private static readonly TimeSpan MessagePreviewUpdateDelay = TimeSpan.FromMilliseconds(150);
        /// <summary>
        /// The property name is computed once from the lambda, so the setter's notification and the
        /// pipeline's Where filter compare the same string.
        /// </summary>
        private static readonly string ExpressionPopertyName =
            global::DebuggerShared.Extension_Methods.DotNet_Extensions.GetString.Of(() => default(TracepointEditorViewModel).Expression);

        #region Construction

        [ImportingConstructor]
        public TracepointEditorViewModel(TracepointEditorWindowController controller,
            BreakpointLocator breakpointLocator,
            TracepointLexicalScopeAnalyzer lexicalScopeAnalyzer,
            BreakpointOnPropertyHelper helper, IRoslynServices roslyn, Package.INavigationEngine navigationEngine) : base(helper, breakpointLocator, navigationEngine)
        {
            // Exceptions from wiring or service lookup are logged without showing a notification
            // and are not rethrown, so the constructor still returns.
            try
            {
                _controller = controller;
                _breakpointLocator = breakpointLocator;
                _lexicalScopeAnalyzer = lexicalScopeAnalyzer;
                _roslyn = roslyn;
                try
                {
                    _controller.CurrentlyEditedBreakpointChanged += OnCurrentlyEditedBreakpointChanged;
                    _debugger                                    =  VisualStudioServices.DteDebugger;

                    // The pipeline keeps only Expression notifications and reads the current value
                    // from the sender. It throttles the values, then switches to the dispatcher
                    // before building the preview and assigning MessagePreview. An exception
                    // reaches LogException through OnError, which in Rx ends this subscription.
                    Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                            h => PropertyChanged += h, h => PropertyChanged -= h)
                        .Where(pattern => pattern.EventArgs.PropertyName == ExpressionPopertyName)
                        .Select(pattern => ((TracepointEditorViewModel)pattern.Sender).Expression)
                        .Throttle(MessagePreviewUpdateDelay)
                        .ObserveOnDispatcher()
                        .Select(GetMessagePreview)
                        .Subscribe(messagePreview => MessagePreview = messagePreview,
                            ErrorNotificationLogger.LogException);
                }
                catch (Exception e)
                {
                    ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(e.Message, e);
                }
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }
        #endregion


        public string Expression
        {
            get { return _expression; }

            set
            {
                // Assigning the same text raises nothing, so no preview is recomputed.
                if (value == _expression)
                    return;
                _expression = value;
                RaisePropertyChanged(ExpressionPopertyName);
            }
        }

        public bool CanShowIntelliSense
        {
            get { return VisualizerShared.DebugController.CanEvaluateExpressionsNow(); }
        }

        public RichText MessagePreview
        {
            get { return _messagePreview; }
            set
            {
                // When the new preview equals the old one, no notification is raised.
                if (!Equals(_messagePreview, value))
                {
                    _messagePreview = value;
                    RaisePropertyChanged(global::DebuggerShared.Extension_Methods.DotNet_Extensions.GetString.Of(() => MessagePreview));
                }
            }
        }

        private RichText GetMessagePreview(string expression)
        {
            // The string converts to an empty RichText, which is returned when no generator is
            // set.
            RichText expressionMessage = string.Empty;

            if (_previewGenerator != null)
            {
                expressionMessage = _previewGenerator.GetPreviewText(expression);

                // Each fragment is marked so the preview text is not read for access-key
                // mnemonics.
                foreach (var richTextFragment in expressionMessage.Fragments)
                {
                    richTextFragment.SuppressMnemonicsSupport = true;
                }
            }

            return expressionMessage;
        }

        public bool IsErrorInCondition
        {
            get { return _isErrorInCondition; }
            // There is no equality check here, so every assignment raises the notification, even
            // with an unchanged value.
            set
            {
                _isErrorInCondition = value;
                RaisePropertyChanged("IsErrorInCondition");
            }
        }

        public string ConditionErrorText
        {
            get { return _conditionErrorText; }
            set
            {
                _conditionErrorText = value;
                RaisePropertyChanged("ConditionErrorText");
            }
        }

        /// <summary>
        /// The breakpoint's additional data is cast to TracepointAdditionalData, and its ClassName
        /// goes to the confirmation. If the confirmation returns false, nothing is updated, yet the
        /// window still closes with true.
        /// </summary>
        protected override void UpdateBreakpointAndClose()
        {
            CompositeTelemetryService.Instance.TrackAction(TelemetryAction.TracepointEditorUpdateAndClose);
            var infoBreakpoint       = _controller.CurrentlyEditedBreakpoint;
            var additionalData       = (TracepointAdditionalData)infoBreakpoint.AdditionalData;
            var breakpointCollection = additionalData.ClassName;

            if (ConfirmCreatingSetterBreakpointIfNonUserCode(infoBreakpoint, breakpointCollection))
            {
                UpdateBreakpoint(additionalData);
            }

            OnClosed(true);
        }

        private void UpdateBreakpoint(TracepointAdditionalData additionalData)
        {

            additionalData.BreakpointTargetType = SelectedTargetType;
            // This is true only when the target is InheritedTypes and the kind has the
            // UserBreakpoint flag. For example, WholeClass gives false.
            additionalData.RemoveOnEnterDesignMode = SelectedTargetType == BreakpointTargetType.InheritedTypes &&
                                                     additionalData.BreakpointKind.HasFlag(
                                                         BreakpointInfoKind.UserBreakpoint);
            // The current Expression becomes the tracepoint's new message.
            _controller.UpdateCurrentlyEditedTracepoint(Expression, additionalData);
        }

        public EditorContentType EditorSpecification
        { 
            get { return TracepointEditorCSharpType.Instance; }
        }

        public override void UpdateViewedBreakpoint(TracepointInfo infoBreakpoint)
        {
            var actualLocation = infoBreakpoint.ActualLocation;
            var infoData = infoBreakpoint.AdditionalData as TracepointAdditionalData;
            _actualLocation = actualLocation;
            // Setter breakpoints copy their target and class details into the view and use a
            // generator built from the tracepoint data. Other breakpoints use a generator that
            // works from the actual source location.
            IsASetterBreakpoint = infoData.CanHaveObjectId;
            var debuggerBreakStateData = VisualizerShared.DebugController.BreakStateData;
            if (IsASetterBreakpoint)
            {
                IsSpecificInstanceSelectionEnabled = infoData.CanHaveObjectId && infoData.ObjectId != null;
                // OnlyClassMembers is shown as WholeClass, and every other target type is kept as
                // it is. On save, UpdateBreakpoint writes SelectedTargetType back, so an unchanged
                // OnlyClassMembers is stored as WholeClass.
                SelectedTargetType = infoData.BreakpointTargetType == BreakpointTargetType.OnlyClassMembers
                    ? BreakpointTargetType.WholeClass
                    : infoData.BreakpointTargetType;
                ClassName = infoData.ClassName;
                PropertyName = infoData.PropertyName;

                _previewGenerator = new SetterTracepointPreviewGenerator(_debugger, debuggerBreakStateData, infoData);
            }
            else
            {
                _previewGenerator = new TracepointPreviewGenerator(_roslyn, _debugger, debuggerBreakStateData, _lexicalScopeAnalyzer, _actualLocation);
            }

            // The field is written directly and the notification raised by hand, skipping the
            // setter's equality check. A message equal to the previous one therefore still reaches
            // the pipeline and is previewed with the new generator.
            _expression = infoBreakpoint.RawMessage;
            RaisePropertyChanged(ExpressionPopertyName);
            // Bindings re-read MessagePreview now, which still holds the previous preview until
            // the throttled one arrives.
            RaisePropertyChanged(global::DebuggerShared.Extension_Methods.DotNet_Extensions.GetString.Of(() => MessagePreview));
        }

        public override BreakpointInfoBase CurrentlyEditedBreakpoint
        {
            get { return _controller.CurrentlyEditedBreakpoint; }
        }

        protected override void OnCancel()
        {
            // A tracepoint created just for this editor is deleted on cancel, so cancelling leaves
            // no new tracepoint behind.
            if (_controller.IsNewlyCreated)
                _controller.DeleteBreakpoint(_controller.CurrentlyEditedBreakpoint);

            base.OnCancel();
        }

        protected override void OnClosed(bool? result)
        {
            base.OnClosed(result);
            // The generator is cleared after the base close runs, so any preview requested later
            // is empty.
            _previewGenerator = null;
            
        }
    }
}
