/*
 * Builds the quick-action menu entry for viewing the details of the current exception in the
 * visualizer. The icon, header and Set priority group are all fixed, and the injected command
 * decides whether the entry is enabled.
 */
using System.ComponentModel.Composition;

using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.Themes;

using SolvaVex.DebuggerSharedPro.ContextActions.Exceptions;
using SolvaVex.DebuggerSharedPro.Visualizer.Themes;

namespace SolvaVex.DebuggerSharedPro.Commands.QuickActions.Exceptions
{

    
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ShowExceptionTrailQuickActionMenuItemBuilder :
        OzCommandMenuItemBuilder<ExceptionContextData>
    {
        [ImportingConstructor]
        public ShowExceptionTrailQuickActionMenuItemBuilder(ShowExceptionTrailQuickActionCommand command)
            : base(command) { }

        protected override string GetIcon(ExceptionContextData context)
        {
            return "ExceptionTrail";
        }

        protected override RichText GetHeader(ExceptionContextData context)
        {
            // The underscore makes x the access key.
            return new RichText(new RichTextFragment("View e_xception details"));
        }

        protected override MenuItemPriority GetPriority(ExceptionContextData context)
        {
            return MenuItemPriority.Set;
        }
    }
}
