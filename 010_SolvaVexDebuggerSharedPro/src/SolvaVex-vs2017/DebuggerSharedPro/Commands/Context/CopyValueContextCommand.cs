using System.ComponentModel.Composition;
using DebuggerShared.Commands.Context;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SafeDebuggerShared.Services.Telemetries;
using SolvaVex.DebuggerSharedPro.Services;

namespace SolvaVex.DebuggerSharedPro.Commands.Context
{
    /// <summary>Puts the value, on one line of a value shown over the code on the clipboard.</summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CopyValueContextCommand : ContextCommand
    {
        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context) => TelemetryAction.CopyValue;

        protected override bool CanExecuteImpl(ExpressionTextAndValue context) => context.Value != null;

        protected override void ExecuteImpl(ExpressionTextAndValue context) => SafeClipboard.TrySetText(context.Value.PrettyPrint(true));
    }
}
