using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Commands;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace SolvaVex.DebuggerSharedPro.Commands.Context
{
    /// <summary>
    /// Add a set of &quot;add to watch&quot; commands.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AddToWatchMenuItemBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue>
    {
        /// <summary>
        /// MEF passes in the shared AddToWatchContextCommand.
        /// </summary>
        [ImportingConstructor]
        public AddToWatchMenuItemBuilder(AddToWatchContextCommand command) : base(command) {}

        /// <summary>
        /// Gets the icon name for the specified context
        /// </summary>
        /// <param name="context">The context</param>
        /// <returns>An icon name</returns>
        protected override string GetIcon(ExpressionTextAndValue context)
        {
            // The same icon is used for every context.
            return "Glasses";
        }

        /// <summary>
        /// Returns the text for the MenuItem that should execute the command.
        /// </summary>
        /// <param name="context">The context to check.</param>
        /// <returns>The text for the MenuItem.</returns>
        protected override RichText GetHeader(ExpressionTextAndValue context)
        {
            // The shortened expression fills {0}, e.g. "Add to watch: order.Items", so the header
            // changes with each expression.
            return MenuItemBuilder.MakeHeader("Add to watch: {0}", false, context.ExpressionText.ShortenStringByRemovingDebuggerTypeProxy());
        }
    }
}
