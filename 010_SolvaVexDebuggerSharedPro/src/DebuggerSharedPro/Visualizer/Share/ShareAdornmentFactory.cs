/*
 * Supplies the floating share adornment: each call to CreateView builds a new
 * ShareAnnotationResultView, while CreateViewModel hands out the one ShareViewModel received
 * through MEF, so every adornment binds to the same view-model state.
 */
namespace SolvaVex.DebuggerSharedPro.Visualizer.Share
{
    using System;
    using System.ComponentModel.Composition;
    using System.Windows;
    using global::DebuggerShared.Hud;
    using global::DebuggerShared.Hud.Floating;
    using global::DebuggerShared.Services;
    using global::DebuggerShared.Services.ErrorNotification;

    [Export]
    internal class ShareAdornmentFactory : FloatingAdornmentFactory
    {
        private readonly ShareViewModel _shareAnnotationResultViewModel;

        [ImportingConstructor]
        public ShareAdornmentFactory(ShareViewModel shareAnnotationResultViewModel)
        {
            try
            {
                this._shareAnnotationResultViewModel = shareAnnotationResultViewModel;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
            
        }

        protected override FrameworkElement CreateView()
        {
            return new ShareAnnotationResultView();
        }

        public override ObservableObject CreateViewModel(VisualizationTarget visualizationTarget)
        {
            // The visualization target is ignored, so adornments for different targets all show
            // the same content.
            return _shareAnnotationResultViewModel;
        }
    }
}
