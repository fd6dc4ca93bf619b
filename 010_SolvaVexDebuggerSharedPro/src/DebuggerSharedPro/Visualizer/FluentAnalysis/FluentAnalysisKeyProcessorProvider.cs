/*
 * Attaches an Escape-key handler to code editor views through MEF. The exported provider imports
 * the orchestrator, the results viewer dispatcher and the part state, and hands them to a new key
 * processor for each text view. On key up, while the part state is active, Escape hides a visible
 * results viewer, or mutes the orchestrator if no viewer is visible. Exceptions in construction
 * and key handling are logged without showing the error UI.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.DebuggerSharedPro.Commands.FluentAnalysis;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Services;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis
{
    /// <summary>
    /// The Order attributes place this processor ahead of the processors named
    /// VisualStudioKeyProcessor and CodeLensKeyProcessorProvider.
    /// </summary>
    [Export(typeof(IKeyProcessorProvider))]
    [ContentType("code")]
    [TextViewRole("DOCUMENT")]
    [Name("FluentAnalysisKeyProcessor")]
    [Order(Before = "VisualStudioKeyProcessor")]
    [Order(Before = "CodeLensKeyProcessorProvider")]
    internal class FluentAnalysisKeyProcessorProvider : IKeyProcessorProvider
    {
        readonly IFluentExpressionOrchestrator _fluentExpressionOrchestrator;
        readonly IFluentPartResultsViewerDispatcher _fluentPartResultsViewerDispatcher;
        private readonly IFluentPartState _fluentPartState;

        [ImportingConstructor]
        public FluentAnalysisKeyProcessorProvider(IFluentExpressionOrchestrator fluentExpressionOrchestrator, IFluentPartResultsViewerDispatcher fluentPartResultsViewerDispatcher, IFluentPartState fluentPartState)
        {
            try
            {
                _fluentExpressionOrchestrator = fluentExpressionOrchestrator;
                _fluentPartResultsViewerDispatcher = fluentPartResultsViewerDispatcher;
                _fluentPartState = fluentPartState;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        /// <summary>
        /// Called for each text view; on failure it logs the error and returns null instead of a
        /// processor.
        /// </summary>
        public KeyProcessor GetAssociatedProcessor(IWpfTextView wpfTextView)
        {
            try
            {
                return new FluentAnalysisKeyProcessor(wpfTextView, _fluentExpressionOrchestrator, _fluentPartState, _fluentPartResultsViewerDispatcher);
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(e.Message, e); 
                return null;
            }
        }
    }

    internal class FluentAnalysisKeyProcessor : KeyProcessor
    {
        private readonly IWpfTextView _wpfTextView;
        private readonly IFluentExpressionOrchestrator _fluentExpressionOrchestrator;
        private readonly IFluentPartState _fluentPartState;
        private readonly IFluentPartResultsViewerDispatcher _fluentPartResultsViewerDispatcher;

        public FluentAnalysisKeyProcessor(IWpfTextView wpfTextView, IFluentExpressionOrchestrator fluentExpressionOrchestrator, IFluentPartState fluentPartState, IFluentPartResultsViewerDispatcher fluentPartResultsViewerDispatcher)
        {
            _wpfTextView = wpfTextView;
            _fluentExpressionOrchestrator = fluentExpressionOrchestrator;
            _fluentPartState = fluentPartState;
            _fluentPartResultsViewerDispatcher = fluentPartResultsViewerDispatcher;
        }

        /// <summary>
        /// True so that KeyUp still arrives after an earlier processor has marked the event
        /// handled.
        /// </summary>
        public override bool IsInterestedInHandledEvents => true;

        public override void KeyUp(KeyEventArgs args)
        {
            try
            {
                HandleKeyEvent(args);
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("", e);
            }
        }

        void HandleKeyEvent(KeyEventArgs args)
        {
            // A null state or an inactive part both cause the key to be ignored.
            if (!(_fluentPartState?.Active ?? false))
                return;

            if (args.Key == Key.Escape)
            {
                // Escape works in two steps: a visible results viewer is hidden first, and only a
                // press with no viewer shown mutes the orchestrator.
                if (_fluentPartResultsViewerDispatcher.IsVisible)
                    _fluentPartResultsViewerDispatcher.HideResult();
                else
                    _fluentExpressionOrchestrator.Mute();
            }
        }
    }
}
