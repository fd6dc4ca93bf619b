/*
 * Builds the quick-action menu entry for the command that adds breakpoints to every method and
 * accessor body of a type. The header and icon are fixed, and enabling is left to the command
 * injected through MEF.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions.DeclarationActions;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using DebuggerShared.Visualizer.ContextActions;
using SolvaVex.Infrastructure.Common;

namespace SolvaVex.DebuggerSharedPro.Commands.QuickActions.Declaration
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class AddBreakpointToEveryMethodDeclarationMenuItemBuilder :
        OzCommandMenuItemBuilder<DeclarationContextData>
    {
        [ImportingConstructor]
        public AddBreakpointToEveryMethodDeclarationMenuItemBuilder(AddBreakpointToEveryMethodDeclarationCommand command) : base(command)
        {
        }

        protected override RichText GetHeader(DeclarationContextData context)
        {
            // The underscore marks the following letter as the menu item's access key.
            return "Add _Breakpoint to every member in class";
        }

        protected override string GetIcon(DeclarationContextData context)
        {
            return "QuickActionsAddBreakpoint";
        }

    }
}
