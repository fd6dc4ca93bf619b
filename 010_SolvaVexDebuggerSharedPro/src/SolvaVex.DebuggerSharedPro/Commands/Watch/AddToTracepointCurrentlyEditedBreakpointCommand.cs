/*
 * Inserts a labelled placeholder for the selected watch value into the tracepoint message
 * currently being edited. Enablement defers to the controller's CanAddToCurrentlyEditedTracepoint
 * on top of the base class rules. The inserted text has the shape "label: {expression}", where the
 * expression is the value's internal name with any debugger type-proxy wrapping removed.
 */
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Helpers;
using SolvaVex.DebuggerSharedPro.Services;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using SafeDebuggerShared.Services.Telemetries;

namespace SolvaVex.DebuggerSharedPro.Commands.Watch
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class AddToTracepointCurrentlyEditedBreakpointCommand :
        AddToCurrentlyEditedBreakpointCommandBase<TracepointEditorWindowController>
    {
        [ImportingConstructor]
        public AddToTracepointCurrentlyEditedBreakpointCommand(TracepointEditorWindowController controller) : base(controller)
        {
        }

        protected override bool CanAdd(WatchTreeNode node) => _controller.CanAddToCurrentlyEditedTracepoint();

        protected override void ExecuteImpl(WatchTreeNode node)
        {
            var value = (DebugValue)node.GetValuesShownInNode().Single();
            // The shortened internal name is used as the expression inside the braces. It also
            // serves as the label when the display name is a collection index.
            var optimizedName = DebugCollectionProxyNameConverter.ShortenStringByRemovingDebuggerTypeProxy(value.InternalName);
            // The doubled braces produce literal braces around the expression. For example, a
            // DisplayName of "Total" with a shortened name of "order.Total" yields "Total:
            // {order.Total}".
            var text = $"{(DebuggerNameAndValueStringParser.IsCollectionIndex(value.DisplayName) ? optimizedName : value.DisplayName)}: {{{optimizedName}}}";

            _controller.AddTextToCurrentlyEditedTracepoint(text);
        }
        public override TelemetryAction GetTelemetryAction(WatchContextData context) => TelemetryAction.ConditionalBreakpointAdd;
    }
}
