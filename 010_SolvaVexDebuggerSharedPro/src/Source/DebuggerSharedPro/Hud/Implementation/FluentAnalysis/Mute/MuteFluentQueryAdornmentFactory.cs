/*
 * Supplies the floating adornment for the mute control. Create adjusts the tag produced by the
 * base factory, CreateView returns a new MuteFluentQueryView, and CreateViewModel returns one view
 * model shared by every adornment. That view model is built lazily from the orchestrator, part
 * state, open-results command and results viewer dispatcher received through MEF, so all mute
 * controls act on the same state.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Floating;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using SolvaVex.DebuggerSharedPro.Commands.FluentAnalysis;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Services;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Mute
{
    [Export]
    internal class MuteFluentQueryAdornmentFactory : FloatingAdornmentFactory
    {
        private readonly IFluentExpressionOrchestrator _fluentOrchestrator;
        private readonly IFluentPartState _partState;
        private readonly OpenFluentExpressionResultsCommand _openFluentExpressionResultsCommand;
        private readonly IFluentPartResultsViewerDispatcher _fluentPartResultsViewerDispatcher;
        /// <summary>
        /// Created on the first read of ViewModelInstance and reused after that. Nothing here
        /// resets it.
        /// </summary>
        private MuteFluentQueryViewModel _viewModelInstance;


        [ImportingConstructor]
        public MuteFluentQueryAdornmentFactory(IFluentExpressionOrchestrator fluentOrchestrator,
            IFluentPartState partState,
            OpenFluentExpressionResultsCommand openFluentExpressionResultsCommand,
            IFluentPartResultsViewerDispatcher fluentPartResultsViewerDispatcher)
        {

            try
            {
                _fluentOrchestrator = fluentOrchestrator;
                _partState = partState;
                _openFluentExpressionResultsCommand = openFluentExpressionResultsCommand;
                _fluentPartResultsViewerDispatcher = fluentPartResultsViewerDispatcher;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }


        public override FloatingAdornmentTag Create(double offset, VisualizationTarget target, FloatingPositioning floatingPositioning)
        {
            FloatingAdornmentTag adornmentTag = base.Create(offset, target, floatingPositioning);
            // These anchor and collision settings replace whatever the base factory chose, so
            // every mute tag uses AlwaysInTarget and Show.
            adornmentTag.AnchorTarget = AnchorTarget.AlwaysInTarget;
            adornmentTag.ColisionBehavior = ColisionBehavior.Show;
            return adornmentTag;
        }

        public MuteFluentQueryViewModel ViewModelInstance
        {
            get
            {
                // Construction waits until the first adornment asks for a view model.
                if (_viewModelInstance == null)
                {
                    _viewModelInstance = new MuteFluentQueryViewModel(_fluentOrchestrator, _partState,
                        _openFluentExpressionResultsCommand,
                        _fluentPartResultsViewerDispatcher);

                }

                return _viewModelInstance;
            }

        }

        protected override FrameworkElement CreateView()
        {
            return new MuteFluentQueryView();
        }

        /// <summary>
        /// Turns off the base factory's view caching for this adornment, while the view model stays
        /// shared.
        /// </summary>
        protected override bool CacheAdornmentViews { get; } = false;

        public override ObservableObject CreateViewModel(VisualizationTarget visualizationTarget)
        {
            // The target is ignored: every adornment binds to the same instance.
            return ViewModelInstance;
        }
    }
}
