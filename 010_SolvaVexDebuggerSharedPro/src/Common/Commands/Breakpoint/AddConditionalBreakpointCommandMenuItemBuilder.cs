/*
 * Builds the menu item for AddConditionalBreakpointCommand, with a fixed icon name and a header
 * that shows the context's expression text followed by its condition.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Commands;

namespace SolvaVex.DebuggerSharedPro.Commands.Breakpoint
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class AddConditionalBreakpointCommandMenuItemBuilder : OzCommandMenuItemBuilder<AddConditionalBreakpointContextData>
    {
        [ImportingConstructor]
        public AddConditionalBreakpointCommandMenuItemBuilder(AddConditionalBreakpointCommand command) : base(command)
        {
        }

        protected override string GetIcon(AddConditionalBreakpointContextData context)
        {
            return "QuickActionsAddBreakpointCondition";
        }

        protected override RichText GetHeader(AddConditionalBreakpointContextData context)
        {
            // The "{0}" placeholder after the expression text is filled with Condition, so
            // "x.Count" and " > 5" give a header reading "x.Count > 5".
            return MenuItemBuilder.MakeHeader(context.ExpressionText + "{0}", false, new[] { context.Condition });
        }
    }
}
