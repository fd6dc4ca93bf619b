/*
 * Presents one exception from a chain to the view. It exposes the type name, the unescaped
 * message, a stack-trace FlowDocument, web-search menu entries and the exception value for a watch
 * control. The throw and catch locations are fixed at construction as the first and last
 * call-stack frames that have a source file, and navigation requests rebuild the document before
 * jumping there. On the first debugger mode change it goes stale and switches the watch control to
 * a snapshot, which CacheExceptionDetails must already have taken.
 */
using DebuggerShared;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Services;
using DebuggerShared.Services.EventArgs;
using DebuggerShared.Themes;
using DebuggerShared.Visualizer.Exceptions;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.FamilyIcons;
using SolvaVex.Infrastructure.ExtensionMethods;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using SolvaVex.Infrastructure.Common;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Extension_Methods.Visual_Studio;
using DebuggerShared.Services.Exceptions;
using DebuggerShared.Visualizer.Extension_Methods;
using SolvaVex.DebuggerSharedPro.Commands.Menus;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Exceptions.ViewModels
{
    using System.Windows.Documents;

    /// <summary>
    /// Instances come only from CreateExceptionViewModel, because the constructor is private.
    /// </summary>
    public class ExceptionViewModel : ObservableObject
    {
        private readonly ISolvaVexExceptionDetails _exceptionModel;
        private readonly ExceptionFrameNavigator _exceptionFrameNavigator;
        private DebugValue _exceptionSnapshot;
        private readonly StackTraceFlowDocumentBuilder _documentBuilder;
        private readonly SearchMenuFactory _searchMenuFactory;
        /// <summary>
        /// Null when no frame has a source file, which disables navigation to that location.
        /// </summary>
        private readonly StackTraceElement _locationWhereExceptionWasThrown;
        private readonly StackTraceElement _locationWhereExceptionWasCaught;
        private FlowDocument _flowDocument;
        /// <summary>
        /// The live debugger value is read only on first access.
        /// </summary>
        private Lazy<DebugValue> _exception;
        /// <summary>
        /// Set once and never cleared. After this, the watch control shows the snapshot instead of
        /// the live value.
        /// </summary>
        private bool _isStale;

        private ExceptionViewModel(ISolvaVexExceptionDetails exceptionModel,
            ExceptionFrameNavigator exceptionFrameNavigator,
            StackTraceFlowDocumentBuilder documentBuilder, SearchMenuFactory searchMenuFactory)
        {
            _exceptionModel = exceptionModel;
            _locationWhereExceptionWasThrown = _exceptionModel.CallStack.FirstOrDefault(f => f.HasSourceFile);
            _locationWhereExceptionWasCaught = _exceptionModel.CallStack.LastOrDefault(f => f.HasSourceFile);
            _exceptionFrameNavigator = exceptionFrameNavigator;
            _documentBuilder = documentBuilder;
            _searchMenuFactory = searchMenuFactory;
            _exception = new Lazy<DebugValue>(() => (DebugValue) _exceptionModel.ExceptionValue);
            // The subscription lasts only until the first mode change, when GoStale removes it.
            VisualStudioEvents.DebuggerModeChanged += OnDebuggerModeChanged;
        }

        /// <summary>
        /// Rebuilding is needed because existing Runs keep the brushes that were current when they
        /// were built.
        /// </summary>
        public void UpdateExceptionWindowToMatchCurrentTheme()
        {
            Document = _documentBuilder.Build(_exceptionModel.CallStack);
        }

        public ISolvaVexExceptionDetails ExceptionModel => _exceptionModel;

        /// <summary>
        /// The result holds a single entry. If the model goes stale before CacheExceptionDetails
        /// has run, that entry is null.
        /// </summary>
        public IEnumerable<SolvaVex.Infrastructure.DataValues.IDataValue> ValuesToShowInWatchControl => new[] {_isStale ? _exceptionSnapshot : _exception.Value};

        /// <summary>
        /// The empty setters make these read-only values accept two-way bindings without changing
        /// anything.
        /// </summary>
        public string ExceptionType
        {
            get { return _exceptionModel.ExceptionFullName; }
            set { }
        }

        public string ExceptionShortName
        {
            get { return _exceptionModel.ExceptionShortName; }
            set { }
        }

        public string Message
        {
            // Escape sequences in the text are decoded. For example, a literal backslash followed
            // by n becomes a real line break.
            get { return NormalizeValue(_exceptionModel.ExceptionMessage); }
            set { }
        }


        public FlowDocument Document
        {
            // The document is built on first read and cached until a theme update or a navigation
            // replaces it.
            get { return _flowDocument ?? (_flowDocument = _documentBuilder.Build(_exceptionModel.CallStack)); }
            set
            {
                _flowDocument = value;
                RaisePropertyChanged(() => Document);
            } 
        }

        public IEnumerable<Control> SearchActionItems
        {
            // Each menu entry becomes a control with a 14 by 14 icon.
            get { return _searchMenuFactory.GetMenuItems(GetQueries(_exceptionModel)).Select(vm => vm.CreateControl(14, 14)); }
        }

        /// <summary>
        /// Two search queries are offered, one on the full exception type name and one on the
        /// message text.
        /// </summary>
        private static IEnumerable<WebSearchContextData> GetQueries(ISolvaVexExceptionDetails model)
        {
            return new[]
            {
                new WebSearchContextData(SolvaVexContext.Exceptions)
                {
                    Query = model.ExceptionFullName,
                    Message = model.ExceptionFullName
                },
                new WebSearchContextData(SolvaVexContext.Exceptions)
                {
                    Query = model.ExceptionMessage,
                    Message = model.ExceptionMessage
                }
            };
        }


        /// <summary>
        /// The members are enumerated first so that the snapshot copy includes them. This must run
        /// before the debugger mode changes for the stale view to have data.
        /// </summary>
        public void CacheExceptionDetails()
        {
            _exception.Value.DataMembers.Consume();
            _exceptionSnapshot = (DebugValue) _exception.Value.MakeSnapshotCopy(_exception.Value.DisplayName);
        }

        private void OnDebuggerModeChanged(object sender, DebugModeChangedEventArgs debugModeChangedEventArgs)
        {
            GoStale();
        }

        /// <summary>
        /// Stale mode takes effect only once. Raising the change makes the watch control switch to
        /// the snapshot.
        /// </summary>
        private void GoStale()
        {
            _isStale = true;
            RaisePropertyChanged(() => ValuesToShowInWatchControl);
            VisualStudioEvents.DebuggerModeChanged -= OnDebuggerModeChanged;
        }

        /// <summary>
        /// When the chosen location is null, nothing happens: the document is not rebuilt and no
        /// navigation occurs.
        /// </summary>
        public void NavigateToFrame(FrameToNavigateTo requestedFrame)
        {
            var frames = _exceptionModel.CallStack;
            var pathToNavigateTo = requestedFrame == FrameToNavigateTo.Thrown
                ? _locationWhereExceptionWasThrown
                : _locationWhereExceptionWasCaught;

            if (pathToNavigateTo != null)
            {
                Document = _documentBuilder.Build(frames, pathToNavigateTo);
                _exceptionFrameNavigator.NavigateToFrame(pathToNavigateTo);
            }
            // no need for an else to the if above - if the frame is gone we don't need to update the document
        }

        public StackTraceElement GetPathToNavigateTo(FrameToNavigateTo requestedFrame)
        {
            return requestedFrame == FrameToNavigateTo.Thrown
                ? _locationWhereExceptionWasThrown
                : _locationWhereExceptionWasCaught;
        }

        private static string NormalizeValue(string p)
        {
            return Regex.Unescape(p);
        }

        public override string ToString()
        {
            return _exceptionModel.ExceptionShortName;
        }

        /// <summary>
        /// Each view model gets its own navigator and document builder instead of the shared MEF
        /// builder.
        /// </summary>
        public static ExceptionViewModel CreateExceptionViewModel(ISolvaVexExceptionDetails model, IRoslynServices roslynServices, IThemingManager themingManager, SearchMenuFactory searchMenuFactory)
        {
            var exceptionFrameNavigator = new ExceptionFrameNavigator(new NavigateToFileCommandHandler());
            var documentBuilder = new StackTraceFlowDocumentBuilder(exceptionFrameNavigator, roslynServices, themingManager);
            return new ExceptionViewModel(model, exceptionFrameNavigator, documentBuilder, searchMenuFactory);
        }
    }
}
