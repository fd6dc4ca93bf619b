using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace SolvaVex.DebuggerSharedPro.Commands.Context {
    /// <summary>
    ///     <see cref="System.Windows.Controls.MenuItem" /> builder for the <see cref="DeleteSetterTracepointContextCommand" />
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DeleteSetterTracepointMenuItemBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue> {
        #region Constructors and Destructors

        /// <summary>
        ///     Default constructor
        /// </summary>
        /// <param name="command">
        ///     the command to use
        /// </param>
        [ImportingConstructor]
        public DeleteSetterTracepointMenuItemBuilder(DeleteSetterTracepointContextCommand command) : base(command) { }
        #endregion

        /// <summary>
        ///     Returns the image source of the menu item
        /// </summary>
        /// <param name="context">The context of the command invocation</param>
        /// <returns>The menu item image URI</returns>
        protected override string GetIcon(ExpressionTextAndValue context) {
            // The same icon key is returned for every context, so the icon never depends on the
            // selected expression.
            return "QuickActions_RemoveTracepoint";
        }

        /// <summary>
        ///     Returns menu item header
        /// </summary>
        /// <param name="context">The context of the command invocation</param>
        /// <returns>The menu item header text</returns>
        protected override RichText GetHeader(ExpressionTextAndValue context) {
            // The header is fixed text and does not change with the context or with the state of
            // the tracepoint.
            return MenuItemBuilder.MakeHeader("Delete Breakpoint");
        }
    }
}
