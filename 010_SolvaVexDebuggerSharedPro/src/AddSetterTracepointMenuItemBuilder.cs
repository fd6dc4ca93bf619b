using System.ComponentModel.Composition;
using DebuggerShared.Commands;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace SolvaVex.DebuggerSharedPro.Commands.Context
{
    /// <summary>
    /// Shared MEF part that builds the "Trace" menu item for the setter tracepoint command.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AddSetterTracepointMenuItemBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue>
    {
        /// <summary>
        /// MEF passes in the shared AddSetterTracepointContextCommand.
        /// </summary>
        [ImportingConstructor]
        public AddSetterTracepointMenuItemBuilder(AddSetterTracepointContextCommand command) : base(command)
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
            return "QuickActions_Tracepoint";
        }

        /// <summary>
        /// Returns the text for the MenuItem that should execute the command.
        /// </summary>
        /// <param name="context">The context to check.</param>
        /// <returns>The text for the MenuItem.</returns>
        protected override RichText GetHeader(ExpressionTextAndValue context)
        {
            // Short header that matches the "Break" item of the setter breakpoint builder.
            return MenuItemBuilder.MakeHeader("Trace", false);
        }
    }
}
