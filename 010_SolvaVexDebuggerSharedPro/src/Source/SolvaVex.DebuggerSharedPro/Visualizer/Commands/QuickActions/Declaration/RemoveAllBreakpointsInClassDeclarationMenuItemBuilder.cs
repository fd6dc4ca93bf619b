/*
 * Builds the quick-action menu entry for removing all breakpoints inside a class declaration. The
 * header and icon are fixed, and availability comes from the injected command.
 */
using System.ComponentModel.Composition;

using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions.DeclarationActions;
using DebuggerShared.Visualizer.ContextActions;

namespace SolvaVex.DebuggerSharedPro.Commands.QuickActions.Declaration
{


    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class RemoveAllBreakpointsInClassDeclarationMenuItemBuilder :
        OzCommandMenuItemBuilder<DeclarationContextData>
    {
        [ImportingConstructor]
        public RemoveAllBreakpointsInClassDeclarationMenuItemBuilder(RemoveAllBreakpointsInClassDeclarationCommand command)
            : base(command)
        {
        }

        protected override string GetIcon(DeclarationContextData context)
        {
            return "QuickActions_RemoveBreakpoint";
        }
        protected override RichText GetHeader(DeclarationContextData context)
        {
            // The underscore makes R the menu item's access key.
            return "_Remove all Breakpoints in class";
        }

    }


}
