/*
 * Builds the interline adornment shown for a fluent exception. The view is a new
 * FluentExceptionView, and the view model wraps the first part in the shared part state whose
 * SelectedIndexThrowException flag is set.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.Identifier;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.FluentExceptions
{
    [Export]
    internal class FluentExceptionAdornmentFactory : InterlineAnnotationAdornmentFactory
    {
        private readonly IFluentPartState _fluentPartState;

        [ImportingConstructor]
        public FluentExceptionAdornmentFactory(IFluentPartState fluentPartState)
        {
            try
            {
                _fluentPartState = fluentPartState;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        protected override FrameworkElement CreateView()
        {
            return new FluentExceptionView();
        }

        public override ObservableObject CreateViewModel(VisualizationTarget visualizationTarget)
        {
            // First throws InvalidOperationException when no part has SelectedIndexThrowException
            // set, so call this only while such a part exists. The visualizationTarget argument is
            // not consulted.
            return new FluentExceptionViewModel(_fluentPartState.Parts.First(p => p.SelectedIndexThrowException));
        }
    }
}
