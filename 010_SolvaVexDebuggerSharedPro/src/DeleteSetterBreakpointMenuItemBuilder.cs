using System.ComponentModel.Composition;
using DebuggerShared.Commands;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints;

namespace SolvaVex.DebuggerSharedPro.Commands.Context
{
    /// <summary>
    /// Adds a menu item that deletes a setter breakpoint.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DeleteSetterBreakpointMenuItemBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue>
    {
        /// <summary>
        /// MEF passes in the shared DeleteSetterBreakpointContextCommand that this menu item is
        /// bound to.
        /// </summary>
        [ImportingConstructor]
        public DeleteSetterBreakpointMenuItemBuilder(DeleteSetterBreakpointContextCommand command) : base(command)
        {
        }

        /// <summary>
        /// Gets the icon name for the specified context
        /// </summary>
        /// <param name="context">The context</param>
        /// <returns>An icon name</returns>
        protected override string GetIcon(ExpressionTextAndValue context)
        {
            // The same icon is used for every context.
            return "QuickActions_RemoveBreakpoint";
        }

        /// <summary>
        /// Returns the text for the MenuItem that should execute the command.
        /// </summary>
        /// <param name="context">The context to check.</param>
        /// <returns>The text for the MenuItem.</returns>
        protected override RichText GetHeader(ExpressionTextAndValue context)
        {
            // The header is fixed text, whatever the selected value.
            return MenuItemBuilder.MakeHeader("Delete Breakpoint", false);
        }
    }
}
