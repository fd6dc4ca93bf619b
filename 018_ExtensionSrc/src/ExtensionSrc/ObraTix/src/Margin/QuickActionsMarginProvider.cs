/*
 * MEF margin provider that the editor calls for C# views with the Debuggable role, placing the
 * margin in the left selection container before line numbers. For each view it creates one
 * QuickActionMargin and one MarginController and caches both in the view's property bag under
 * fixed keys. Repeated CreateMargin calls for the same view therefore reuse them. Other classes
 * reach the controller through the static GetController, which returns null for views this
 * provider never handled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Helpers.License;
using DebuggerShared.QuickActions;
using DebuggerShared.Visualizer.ContextActions;
using JetBrains.Annotations;
using Microsoft.VisualStudio.Text.Editor;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.VisualStudio.Utilities;

namespace Visualizer2010.Margin
{
    [Export(typeof(IWpfTextViewMarginProvider))]
    [Name(MarginKey)]
    [Order(Before = "LineNumber")]
    [MarginContainer("LeftSelection")]
    [ContentType("csharp")]
    [TextViewRole(PredefinedTextViewRoles.Debuggable)]
    public class QuickActionMarginProvider : IWpfTextViewMarginProvider
    {
        /// <summary>
        /// MarginKey is both the MEF margin name and the property-bag key for the margin instance.
        /// </summary>
        private const string MarginKey = "QuickActionMargin";
        private const string ControllerKey = "QuickActionMarginController";

        private readonly ITrialData _trialData;

        private readonly ContextActionsVisualizationController _visualizationController;

        private readonly IEnumerable<ILineUpdater> _lineUpdaters;

        [ImportingConstructor]
        public QuickActionMarginProvider(ITrialData trialData,
            ContextActionsVisualizationController visualizationController, [ImportMany] IEnumerable<ILineUpdater> lineUpdaters)
        {
            try
            {
                _trialData = trialData;
                _visualizationController = visualizationController;
                _lineUpdaters = lineUpdaters;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        #region IWpfTextViewMarginProvider Members

        public IWpfTextViewMargin CreateMargin(IWpfTextViewHost wpfTextViewHost, IWpfTextViewMargin marginContainer)
        {
            try
            {
                IWpfTextView textView = wpfTextViewHost.TextView;

                QuickActionMargin margin = textView.Properties.GetOrCreateSingletonProperty(MarginKey, () => new QuickActionMargin(textView, _lineUpdaters));
                // The controller is not returned but is stored so GetController can find it; it is
                // created after the margin because it takes the margin instance.
                textView.Properties.GetOrCreateSingletonProperty(ControllerKey, () =>
                    new MarginController(textView, margin, _trialData, _visualizationController));

                return margin;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to create margin", e);
                // The failure is logged without UI, then rethrown so the editor sees it instead of
                // receiving a null margin.
                throw;
            }
        }
     
    [CanBeNull]
        public static MarginController GetController(ITextView view)
        {
            MarginController controller;
            // TryGetProperty leaves controller null when the key is absent.
            view.Properties.TryGetProperty(ControllerKey, out controller);
            return controller;
        }

        #endregion
    }
}
