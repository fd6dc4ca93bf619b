/*
 * Provides the "View messages" quick action, which opens the tracepoints visualizer. The builder
 * supplies the icon and header. The command is a non-generic OzCommand that ignores its parameter,
 * reports itself as executable for any input, and calls TracepointsVisualizerEngine.Show.
 */
using System.ComponentModel.Composition;
using SolvaVex.DebuggerSharedPro.UI;
using SolvaVex.DebuggerSharedPro.Visualizer.TracePoints;
using DebuggerShared.Commands;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextActions;

namespace SolvaVex.DebuggerSharedPro.Commands.QuickActions.Tracepoint
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ShowTracepointMessagesMenuItemBuilder : OzCommandMenuItemBuilder<TracepointContext>
    {
        [ImportingConstructor]
        public ShowTracepointMessagesMenuItemBuilder(ShowTracepointMessagesCommand command) : base(command)
        {
        }

        protected override string GetIcon(TracepointContext context)
        {
            return "QuickActions_ViewTracepoints";
        }

        protected override RichText GetHeader(TracepointContext context)
        {
            return "_View messages";
        }
    }

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ShowTracepointMessagesCommand : OzCommand
    {
        private readonly StatusBarIndicatorModel _model;
        private readonly TracepointsVisualizerEngine _visualizerEngine;

        /// <summary>
        /// Both parts come from MEF. Any exception during assignment is logged without showing an
        /// error UI.
        /// </summary>
        [ImportingConstructor]
        public ShowTracepointMessagesCommand(StatusBarIndicatorModel model, TracepointsVisualizerEngine visualizerEngine)
        {
            try
            {
                _model = model;
                _visualizerEngine = visualizerEngine;
            }
            catch (System.Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e, WarnOrErrorLevel.Error);
            }
        }

        /// <summary>
        /// Any parameter, including null, enables the command; no tracepoint state is checked.
        /// </summary>
        public override bool CanExecute(object unused)
        {
            return true;
        }

        public override void Execute(object unused)
        {
            // Show is called without any tracepoint or context argument.
            _visualizerEngine.Show();
        }
    }
}
