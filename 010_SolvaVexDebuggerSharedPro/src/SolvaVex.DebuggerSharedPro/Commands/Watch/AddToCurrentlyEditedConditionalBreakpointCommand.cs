/*
 * Appends a predicate built from the selected watch value to the conditional breakpoint currently
 * open in the editor. Enablement requires that the controller accepts additions and that the value
 * does not represent a type. The text comes from
 * AddConditionalBreakpointContextCommand.CreatePredicateForValue, and the controller inserts it
 * into the editor.
 */
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.DebuggerSharedPro.Commands.Context;
using SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using SafeDebuggerShared.Services.Telemetries;

namespace SolvaVex.DebuggerSharedPro.Commands.Watch
{
    [Export]
    public class AddToCurrentlyEditedConditionalBreakpointCommand :
        AddToCurrentlyEditedBreakpointCommandBase<ConditionalBreakpointEditorWindowController>
    {
        [ImportingConstructor]
        public AddToCurrentlyEditedConditionalBreakpointCommand(ConditionalBreakpointEditorWindowController controller) : base(controller)
        {
        }

        protected override bool CanAdd(WatchTreeNode node)
        {
            var value = node.GetValuesShownInNode().Single();
            // This check is added on top of the base class rules, so a value that stands for a
            // type is never offered here.
            return _controller.CanAddToCurrentlyEditedBreakpoint() && !value.RepresentsType;
        }

        protected override void ExecuteImpl(WatchTreeNode node)
        {
            // The node's single shown value is wrapped together with the tree's context before the
            // predicate is generated. The resulting text is passed to the controller unchanged.
            var text = AddConditionalBreakpointContextCommand.CreatePredicateForValue(ExpressionTextAndValue.FromDebugValue(node.GetValuesShownInNode().Single(), node.Tree.Context));

            _controller.AddTextToCurrentlyEditedBreakpoint(text);
        }

        public override TelemetryAction GetTelemetryAction(WatchContextData context) => TelemetryAction.ConditionalBreakpointAdd;
    }
}
