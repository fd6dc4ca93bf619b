/*
 * Supplies the inter-line adornment that shows a fluent expression part in the code editor. The
 * factory builds a new WPF view for each adornment. When the shared part state holds a part for
 * the visualization target, it also builds a view model wired to the orchestrator, the part state
 * and the select, next and previous commands. The tagger provider registers under the key
 * "FluentExpression" for primary-document code views and emits InterLineAdornmentTag tags.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using DebuggerShared;
using DebuggerShared.Hud;
using DebuggerShared.Hud.Implementation.Identifier;
using DebuggerShared.Hud.Implementation.Settings;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Hud.Interfaces;
using DebuggerShared.Hud.Parts;
using DebuggerShared.Services.Commands;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.FluentAnalysis;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Projection;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Services;
using SolvaVex.DebuggerSharedPro.Commands.FluentAnalysis;
using TextBoundsStuct = Microsoft.VisualStudio.Text.Formatting.TextBounds;
using TextViewLineStuct = Microsoft.VisualStudio.Text.Formatting.ITextViewLine;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Parts
{
    [Export]
    internal class FluentExpressionPartAdornmentFactory : InterlineAnnotationAdornmentFactory
    {
        /// <summary>
        /// All five dependencies come from MEF and are passed unchanged into each view model built
        /// by CreateViewModel.
        /// </summary>
        private readonly IFluentExpressionOrchestrator _fluentOrchestrator;
        private readonly IFluentPartState _partState;
        private readonly SelectPartCommand _fluentPartCommand;
        private readonly ShowNextPartAnnotationCommand _showNextPartAnnotationCommand;
        private readonly ShowPreviousPartAnnotationCommand _showPreviousPartAnnotationCommand;

        [ImportingConstructor]
        public FluentExpressionPartAdornmentFactory(IFluentExpressionOrchestrator fluentOrchestrator,
            IFluentPartState partState, SelectPartCommand fluentPartCommand,
            ShowNextPartAnnotationCommand showNextPartAnnotationCommand,
            ShowPreviousPartAnnotationCommand showPreviousPartAnnotationCommand)
        {
            // A failure is only logged, without showing any UI, so composition of the export goes
            // on; any field not yet assigned then stays null.
            try
            {
                _fluentOrchestrator = fluentOrchestrator;
                _partState = partState;
                _fluentPartCommand = fluentPartCommand;
                _showNextPartAnnotationCommand = showNextPartAnnotationCommand;
                _showPreviousPartAnnotationCommand = showPreviousPartAnnotationCommand;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        /// <summary>
        /// Returns a new view on every call; nothing here reuses views.
        /// </summary>
        protected override FrameworkElement CreateView()
        {
            return new FluentExpressionPartView();
        }

        /// <summary>
        /// Tells the base factory not to cache adornment views, which pairs with CreateView handing
        /// out a new instance each time.
        /// </summary>
        protected override bool CacheAdornmentViews => false;

        public override global::DebuggerShared.Services.ObservableObject CreateViewModel(VisualizationTarget visualizationTarget)
        {
            // The part state maps the target to its part; when there is none, null is returned and
            // no view model is built for that target.
            var part = _partState.GetPart(visualizationTarget);
            if (part == null)
            {
                return null;
            }
                
            return new FluentExpressionPartViewModel(part, _fluentOrchestrator, _partState, _fluentPartCommand, _showNextPartAnnotationCommand, _showPreviousPartAnnotationCommand);
        }
    }

    /// <summary>
    /// Exported both as a view tagger provider and as itself, for code content in primary document
    /// views only.
    /// </summary>
    [TextViewRole(PredefinedTextViewRoles.PrimaryDocument)]
    [Export((typeof(IViewTaggerProvider)))]
    [ContentType("code"), TagType(typeof(InterLineAdornmentTag))]
    [Export]
    internal class FluentExpressionPartAdornmentTaggerProvider : InterLineHudTaggerProvider
    {
        /// <summary>
        /// Key handed to the base tagger provider to identify this kind of inter-line HUD.
        /// </summary>
        private const string Key = "FluentExpression";

        [ImportingConstructor]
        public FluentExpressionPartAdornmentTaggerProvider() : base(Key)
        { }
    }
}
