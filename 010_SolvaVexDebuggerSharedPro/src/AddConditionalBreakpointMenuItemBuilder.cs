using System.ComponentModel.Composition;
using DebuggerShared.Commands;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace SolvaVex.DebuggerSharedPro.Commands.Context
{
    /// <summary>
    /// Add a set of &quot;add new breakpoint&quot; commands.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    // ReSharper disable once UnusedMember.Global
    public class AddConditionalBreakpointMenuItemBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue>
    {
        /// <summary>
        /// MEF passes in the shared AddConditionalBreakpointContextCommand that this menu item is
        /// bound to.
        /// </summary>
        [ImportingConstructor]
        public AddConditionalBreakpointMenuItemBuilder(AddConditionalBreakpointContextCommand command) : base(command)
        {
        }

        /// <summary>
        /// Gets the icon name for the specified context
        /// </summary>
        /// <param name="context">The context</param>
        /// <returns>An icon name</returns>
        protected override string GetIcon(ExpressionTextAndValue context)
        {
            // The same icon is used for every context; it does not depend on the expression.
            return "QuickActionsAddBreakpointCondition";
        }

        /// <summary>
        /// Returns the text for the MenuItem that should execute the command.
        /// </summary>
        /// <param name="context">The context to check.</param>
        /// <returns>The text for the MenuItem.</returns>
        protected override RichText GetHeader(ExpressionTextAndValue context)
        {
            // The header is fixed text. Unlike the add-to-watch item, it does not show the
            // expression.
            return MenuItemBuilder.MakeHeader("Add conditional Breakpoint", false);
        }
    }
}
