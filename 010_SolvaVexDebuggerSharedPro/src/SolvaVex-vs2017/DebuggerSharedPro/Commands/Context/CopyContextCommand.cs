using System.ComponentModel.Composition;
using DebuggerShared.Commands.Context;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SafeDebuggerShared.Services.Telemetries;
using SolvaVex.DebuggerSharedPro.Services;

namespace SolvaVex.DebuggerSharedPro.Commands.Context
{
    /// <summary>Puts the expression and its value, tab-separated, as the watch's Copy gives them of a value shown over the code on the clipboard.</summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CopyContextCommand : ContextCommand
    {
        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context) => TelemetryAction.CopyWatchItem;

        protected override bool CanExecuteImpl(ExpressionTextAndValue context) => context.ExpressionText != null && context.Value != null;

        protected override void ExecuteImpl(ExpressionTextAndValue context) => SafeClipboard.TrySetText(string.Join("\t", context.ExpressionText, context.Value.PrettyPrint(true)));
    }
}
