/*
 * Builds the quick-action menu entry that traces every call of the selected method, naming it in
 * the header. The entry is grouped under the Set priority, and the injected command decides when
 * it applies.
 */
using System.ComponentModel.Composition;

using DebuggerShared.Commands.Menus;
using DebuggerShared.ContextActions.DeclarationActions;
using DebuggerShared.Visualizer.ContextActions;

namespace SolvaVex.DebuggerSharedPro.Commands.QuickActions.Declaration
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class CreateTracepointOnMethodEntryDeclarationMenuItemBuilder :
        OzCommandMenuItemBuilder<DeclarationContextData>
    {
        [ImportingConstructor]
        public CreateTracepointOnMethodEntryDeclarationMenuItemBuilder(CreateTracepointOnMethodEntryDeclarationCommand command) : base(command)
        {
        }

        protected override string GetIcon(DeclarationContextData context)
        {
            return "WatchMenu_AddToTracepoint";
        }
        
        protected override RichText GetHeader(DeclarationContextData context)
        {
            // The declaration's name fills the {0} placeholder. The underscore makes T the access
            // key.
            return MakeHeader("_Trace every call of {0}", false, context.Name);
        }

        protected override MenuItemPriority GetPriority(DeclarationContextData context)
        {
            return MenuItemPriority.Set;
        }
    }
}
