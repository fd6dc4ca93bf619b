using System;
using System.ComponentModel.Composition;
using System.Windows;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Floating;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.Recursion
{
    /// <summary>Makes the recursion annotation of the method the debugger is stopped in: its recursion depth.</summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class RecursionAdornmentFactory : FloatingAdornmentFactory
    {
        private readonly RecursionAnnotationViewModel _viewModel;

        [ImportingConstructor]
        public RecursionAdornmentFactory(RecursionAnnotationViewModel viewModel)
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

        protected override FrameworkElement CreateView() => new RecursionAnnotationView();

        public override ObservableObject CreateViewModel(VisualizationTarget visualizationTarget) => _viewModel;
    }
}
