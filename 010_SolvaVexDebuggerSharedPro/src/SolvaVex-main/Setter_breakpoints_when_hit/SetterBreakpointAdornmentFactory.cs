/*
 * Produces the annotation shown when a setter breakpoint is hit. It pairs a new notification view
 * with the resolved notification view model. That view model is reset and given the property name
 * of the breakpoint that the handler reports as just hit.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using DebuggerShared.Hud;
using DebuggerShared.Helpers;
using DebuggerShared.Hud.Adornments;
using DebuggerShared.Hud.Implementation.Identifier;
using DebuggerShared.Package.VisualizerShared;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.SetterBreakpointHit
{
    [Export]
    internal class SetterBreakpointAdornmentFactory : global::DebuggerShared.Hud.InterLine.InterlineAnnotationAdornmentFactory
    {
        private readonly SetterBreakpointHitHandler _setterBreakpointHitHandler;
        [ImportingConstructor]
        public SetterBreakpointAdornmentFactory(SetterBreakpointHitHandler setterBreakpointHitHandler)
        {
            // A failure here is logged without an error notification and is not rethrown.
            try
            {
                _setterBreakpointHitHandler = setterBreakpointHitHandler;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        protected override FrameworkElement CreateView() => new SetterBreakpointHitNotificationView();

        public override ObservableObject CreateViewModel(VisualizationTarget visualizationTarget)
        {
            var viewModel = GetViewModel();
            // Clearing IsDeleted re-raises both tooltip notifications and re-enables the delete
            // command's condition, so a view model that was marked deleted earlier starts fresh.
            viewModel.IsDeleted = false;
            viewModel.PropertyName = _setterBreakpointHitHandler.GetSetterBreakpointJustHitAdditionalData().PropertyName;
            return viewModel;
        }

        private static SetterBreakpointHitNotificationViewModel GetViewModel()
            => ViewModelLocator.ResolveViewModel<SetterBreakpointHitNotificationViewModel>();
    }
}
