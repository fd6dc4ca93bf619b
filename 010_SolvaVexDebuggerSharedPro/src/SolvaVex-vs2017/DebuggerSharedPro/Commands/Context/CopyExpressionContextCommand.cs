using System.ComponentModel.Composition;
using DebuggerShared.Commands.Context;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SafeDebuggerShared.Services.Telemetries;
using SolvaVex.DebuggerSharedPro.Services;

namespace SolvaVex.DebuggerSharedPro.Commands.Context
{
    /// <summary>Puts the expression of a value shown over the code on the clipboard.</summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CopyExpressionContextCommand : ContextCommand
    {
        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context) => TelemetryAction.CopyExpression;

        protected override bool CanExecuteImpl(ExpressionTextAndValue context) => context.ExpressionText != null;

        protected override void ExecuteImpl(ExpressionTextAndValue context) => SafeClipboard.TrySetText(context.ExpressionText);
    }
}
