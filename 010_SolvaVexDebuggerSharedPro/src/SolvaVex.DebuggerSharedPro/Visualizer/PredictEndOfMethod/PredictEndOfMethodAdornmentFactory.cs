using System;
using System.ComponentModel.Composition;
using System.Windows;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Floating;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;

namespace SolvaVex.DebuggerSharedPro.Visualizer.PredictEndOfMethod
{
    /// <summary>Makes the Predict bar shown by the end of the predicted method: Predict's and the glance mode's switches and errors.</summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class PredictEndOfMethodAdornmentFactory : FloatingAdornmentFactory
    {
        private readonly PredictEndOfMethodViewModel _viewModel;

        [ImportingConstructor]
        public PredictEndOfMethodAdornmentFactory(PredictEndOfMethodViewModel viewModel)
        {
            try
            {
                _viewModel = viewModel;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        protected override FrameworkElement CreateView() => new PredictEndOfMethodView();

        public override ObservableObject CreateViewModel(VisualizationTarget visualizationTarget) => _viewModel;
    }
}
