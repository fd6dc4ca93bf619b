/*
 * Tracks the editor caret and turns its position into a context snapshot for quick actions, so the
 * expensive work waits for the caret to rest. Once Start has wired the handlers, each caret move
 * or on-demand debugger mode change records the position and view, raises ContextDestroyed at
 * once, and cancels and reruns a runner set up with a 500 ms delay. When that runner's callback
 * fires, the parse tree and semantic model are consulted and ContextCreated carries the result.
 * Editor open and close events, and ForceUpdate callers, rebuild the context immediately from the
 * last recorded position.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using EnvDTE;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using TextSpan = Microsoft.CodeAnalysis.Text.TextSpan;
using Microsoft.VisualStudio.TextManager.Interop;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.Roslyn;
using SolvaVex.DebuggerSharedPro.Services;
using SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared;
using DebuggerShared.ContextActions;
using DebuggerShared.Misc;
using DebuggerShared.Extension_Methods;
using SolvaVex.Infrastructure.ExtensionMethods;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.QuickActions;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.LiveShare;
using DebuggerShared.Services.EventArgs;
using DebuggerShared.Visualizer.Tracepoints;

namespace SolvaVex.DebuggerSharedPro.ContextActions
{
    [Export]
    [Export(typeof(ICaretContextFinder))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class CaretContextFinder : ICaretContextFinder, IStartable
    {
        private readonly TracepointEditorWindowController _controller;
        private readonly DebugController _debugController;
        private readonly IVsProperties _vsProperties;
        private readonly IRoslynServices _roslyn;
        private readonly CompleteExpressionViewModelRepository _simplifyRepo;
        private DelayedActionRunner _actionRunner;
        /// <summary>
        /// These hold the last caret position and view. Only ScheduleDelayedUpdate writes them; the
        /// timer callback, ForceUpdate and the one-character-left lookup read them. Line and column
        /// are 1-based.
        /// </summary>
        private DebuggerPosition _lastSeenCaretLocation;
        private IVsTextView _lastSeenCaretView;

        [ImportingConstructor]
        public CaretContextFinder(
            DebugController debugController,
            TracepointEditorWindowController controller,
            IVsProperties vsProperties,
            IRoslynServices roslyn,
            CompleteExpressionViewModelRepository simplifyRepo)
        {
            try
            {
                _controller = controller;
                _debugController = debugController;
                _vsProperties = vsProperties;
                _roslyn = roslyn;
                _simplifyRepo = simplifyRepo;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public bool CanWaitForIdle => true;

        /// <summary>
        /// Both events start with an empty handler, so they can be raised without a null check even
        /// when nobody has subscribed.
        /// </summary>
        public event EventHandler<CaretContextChangedEventArgs> ContextCreated = (a, b) => { };
        public event EventHandler<EventArgs> ContextDestroyed = (a, b) => { };

        public void Start()
        {
            VisualStudioEvents.CaretPositionChanged += OnCaretPositionChanged;
            VisualStudioEvents.DebuggerModeChanged += OnDebuggerModeChanged;
            VisualStudioEvents.PreviewDebuggerEnterDesignMode += OnPreviewEnterDesignMode;
            _actionRunner = DelayedActionRunner.Run(TimeSpan.FromMilliseconds(500), OnIntervalPassed);

            // Opening or closing the tracepoint editor rebuilds the context at once, without the
            // delay and without raising ContextDestroyed first.
            _controller.EditorClosed += OnEditorClosed;
            _controller.EditorOpened += OnEditorOpened;
        }

        private void OnPreviewEnterDesignMode(object sender, DebugModeChangedEventArgs e)
        {
            try
            {
                // Preview design mode can happen either because the user clicked on "Stop debugging" in the debugger
                // or because the user pressed the "F5" key while debugging in Edit and Debug (causing it to enter a new debugging session)
                _actionRunner.Cancel();
                // Cancelling first stops a pending update from rebuilding the context after
                // listeners have been told it is gone.
                ContextDestroyed(this, EventArgs.Empty);
            }
            catch (Exception exc)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("caret", exc);
            }
        }

        private void OnEditorClosed(object sender, BreakpointEditorChangedEventArgs<TracepointInfo> breakpointEditorChangedEventArgs)
        {
            ForceUpdate();
        }

        private void OnEditorOpened(object sender, EventArgs eventArgs)
        {
            ForceUpdate();
        }

        private void OnIntervalPassed()
        {
            // in guest mode we need the designmode event, otherwise we enter a stackoverflow
            if (VSLiveShareConfiguration.IsLiveShareGuest)
            {
                return;
            }

            // A null view means no caret move has been recorded yet. The settings flag switches
            // the feature off, so the recorded position is simply left unused.
            if (_lastSeenCaretView == null || !BugAidSettings.Default.IsContextActionsEnabled)
            {
                return;
            }

            UpdateContext(_lastSeenCaretLocation, _lastSeenCaretView);
        }

        public CaretContextData GetContextDataOneCharacterToLeft()
        {
            if (_lastSeenCaretLocation.Column <= 1)
            {
                return null;
            }

            var debuggerPosition = new DebuggerPosition(_lastSeenCaretLocation.Line, _lastSeenCaretLocation.Column - 1);
            // Builds the data synchronously and returns it without raising ContextCreated or
            // touching the runner, so listeners see no change.
            var contextData = UpdateBasedOnCaretPosition(_debugController.GetUpdatedParseData(), debuggerPosition, _lastSeenCaretView);
            return contextData;
        }

        private void OnCaretPositionChanged(object sender, CaretPositionEventArgs e)
        {
            ScheduleDelayedUpdate(e.NewPosition, e.View);
        }

        private void ScheduleDelayedUpdate(DebuggerPosition caretPosition, IVsTextView caretView)
        {
            // Order matters: the pending call is dropped, the new position is stored, listeners
            // are told to hide the old context, and only then is the runner rerun, so the rebuild
            // reads the stored position.
            _actionRunner.Cancel();
            _lastSeenCaretLocation = caretPosition;
            _lastSeenCaretView = caretView;
            ContextDestroyed(this, EventArgs.Empty);
            _actionRunner.Run();
        }
        private void OnDebuggerModeChanged(object sender, DebugModeChangedEventArgs e)
        {
            if (Consts.SolvaVexDebuggerMode != SolvaVexDebuggerMode.OnDemand)
            {
                return;
            }

            var caretView = VisualStudioServices.VsTextManager.GetActiveCodeView();
            if (caretView != null)
            {
                // The start of the active view's selection is used as the caret position, because
                // no caret event supplies one here.
                var caretPosition = caretView.GetSelection().GetBeginLocation();
                ScheduleDelayedUpdate(caretPosition, caretView);
            }
        }

        private void UpdateContext(DebuggerPosition caretPos, IVsTextView view)
        {
            try
            {
                var contextData = UpdateBasedOnCaretPosition(_debugController.GetUpdatedParseData(), caretPos, view);

                // A null result raises nothing, so after a ContextDestroyed the listeners stay
                // cleared. Any exception is logged and swallowed, so timer and event callers never
                // see it.
                if (contextData != null) ContextCreated(this, new CaretContextChangedEventArgs(contextData));
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in UpdateContext", e);
            }
        }

        public void ForceUpdate()
        {
            // Does nothing until a caret move has been recorded, because before then there is no
            // view to parse.
            if (_lastSeenCaretView != null) UpdateContext(_lastSeenCaretLocation, _lastSeenCaretView);
        }

        private CaretContextData UpdateBasedOnCaretPosition(DebuggerBreakParseData parseData, DebuggerPosition caretPos, IVsTextView view)
        {
            var tree = _roslyn.ParseCodeFromView(view);
            var lineAndColumn = new LinePosition(caretPos.Line - 1, caretPos.Column - 1);
            // Returns null when the view yields no tree or the simplify repository reports itself
            // open, so no context is produced in either case.
            if (tree != null && !_simplifyRepo.IsSimplifyOpen())
            {
                var position = tree.GetPosition(lineAndColumn);
                // A zero-width span at the caret locates the node there. If no node is found, the
                // whole lookup returns null.
                if (!tree.GetRoot().TryFindNode(new TextSpan(position, 0), out SyntaxNode node)) return null;
                var ec = CompleteExpressionFinder.GetCompleteExpressionAt(tree, position);
                var contextData = new CaretContextData
                {
                    VisualStudioVersion = _vsProperties.Version,
                    Mode = VisualStudioServices.DteDebugger.CurrentMode,
                    CaretLocation = caretPos,
                    CurrentFileFullPath = view.GetFullPath(),
                    CurrentFileSyntaxTree = tree,
                    NodeUnderCaret = node,
                    ExpressionUnderCaret = ec,
                    SemanticModel = _roslyn.GetSemanticModel(tree),
                    ExpressionText = ExpressionUnderCaretObtainHelper.GetExpressionText(tree, position, ec)
                };

                if (node != null)
                {
                    contextData.IsInsideExecutableBlock = IsInsideExecutableBlock(node);
                }

                // The debugger-state fields are filled only when the caret's file matches the
                // current break's syntax tree; otherwise they keep their defaults.
                if (parseData != null && tree.FilePath.IsSameFileName(parseData.SyntaxTree.FilePath))
                {
                    // True only when a next statement exists and the caret lies inside its code
                    // range.
                    contextData.CaretOnCurrentInstruction = parseData.NextStatementToExecute != null && caretPos.IsInside(parseData.NextStatementToExecute.GetCodeRange());
                    contextData.CaretInDebuggedContext = parseData.IsInsideDebuggedContext(caretPos);
                    contextData.DebuggerPosition = parseData.DebuggerPosition;
                    contextData.SymbolsAvailableAtDebuggerPosition = parseData.SymbolsAvailableAtDebuggerPosition;
                }

                // Without a semantic model, the symbol fields stay unset.
                if (contextData.SemanticModel != null)
                {
                    if (contextData.ExpressionUnderCaret != null)
                    {
                        contextData.SymbolUnderCaret = contextData.SemanticModel.GetSymbolInfo(contextData.ExpressionUnderCaret).Symbol;
                        contextData.SymbolTypeUnderCaret = contextData.SemanticModel.GetTypeInfo(contextData.ExpressionUnderCaret).Type;
                    }

                    // A declarator or parameter under the caret overrides the symbol taken from
                    // the expression, because these checks run afterwards and use the declared
                    // symbol instead.
                    var varDeclarator = node as VariableDeclaratorSyntax;
                    if (varDeclarator != null)
                    {
                        contextData.SymbolUnderCaret = contextData.SemanticModel.GetDeclaredSymbol(varDeclarator);
                        contextData.SymbolTypeUnderCaret = contextData.SymbolUnderCaret.GetTypeSymbol();
                    }

                    var parameterSyntax = node as ParameterSyntax;
                    if (parameterSyntax != null)
                    {
                        contextData.SymbolUnderCaret = contextData.SemanticModel.GetDeclaredSymbol(parameterSyntax);
                        contextData.SymbolTypeUnderCaret = contextData.SymbolUnderCaret.GetTypeSymbol();
                    }
                }

                contextData.TextSelection = CodeFormattingHelper.GetWhitespaceNormalizedCode(ExpressionUnderCaretObtainHelper.GetSelection(view));
                return contextData;
            }

            return null;
        }

        /// <summary>
        /// Walks from the node up through every ancestor and returns true at the first one that
        /// counts as an executable context.
        /// </summary>
        private static bool IsInsideExecutableBlock(SyntaxNode node)
        {
            return node.AncestorsAndSelf().Any(n => n.IsExecutableContext());
        }
    }
}
