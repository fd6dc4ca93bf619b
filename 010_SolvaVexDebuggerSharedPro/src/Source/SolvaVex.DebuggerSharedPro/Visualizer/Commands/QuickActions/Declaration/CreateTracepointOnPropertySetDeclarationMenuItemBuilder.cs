/*
 * Builds the quick-action menu entry that traces every assignment to a property. The header is
 * formatted with the property's identifier taken straight from the syntax node. The icon matches
 * the method-entry tracepoint item, and the entry sits in the Set priority group. Enabling comes
 * from the injected property-set command.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions.DeclarationActions;
using DebuggerShared.Visualizer.ContextActions;
using Microsoft.CodeAnalysis.CSharp.Syntax;

using SolvaVex.DebuggerSharedPro.ContextActions.DeclarationActions;
using DebuggerShared.Roslyn;

namespace SolvaVex.DebuggerSharedPro.Commands.QuickActions.Declaration
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CreateTracepointOnPropertySetDeclarationMenuItemBuilder : OzCommandMenuItemBuilder<DeclarationContextData>
    {
        [ImportingConstructor]
        public CreateTracepointOnPropertySetDeclarationMenuItemBuilder(CreateTracepointOnPropertySetDeclarationCommand command) : base(command)
        {
        }
        protected override string GetIcon(DeclarationContextData context)
        {
            return "WatchMenu_AddToTracepoint";
        }

        protected override RichText GetHeader(DeclarationContextData context)
        {
            // The cast assumes a property declaration, the only kind the paired command's
            // CanExecuteImpl accepts.
            var d = (PropertyDeclarationSyntax)context.Declaration;
            // Uses the identifier text rather than context.Name, so the header shows the
            // property's declared name.
            return MakeHeader("_Trace every set of {0}", false, d.Identifier.Text);
        }
        protected override MenuItemPriority GetPriority(DeclarationContextData context)
        {
            return MenuItemPriority.Set;
        }
    }
}
