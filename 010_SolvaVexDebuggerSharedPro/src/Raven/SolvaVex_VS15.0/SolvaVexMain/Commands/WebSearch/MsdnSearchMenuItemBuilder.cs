/*
 * Builds the menu entry for the shared search command passed to the constructor. Its name and icon
 * are fixed, and GetIcon returns the same icon whatever context it is given.
 */
using DebuggerShared.Commands.Menus;
using SolvaVex.DebuggerSharedPro.Commands.Menus;
using System.ComponentModel.Composition;
using DebuggerShared.Visualizer.ContextActions;

namespace SolvaVex.DebuggerSharedPro.Commands.WebSearch
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class MsdnSearchMenuItemBuilder : WebSearchMenuItemBuilder
    {
        [ImportingConstructor]
        public MsdnSearchMenuItemBuilder(MsdnSearchCommand command) : base(command)
        {
        }

        protected override string GetIcon(WebSearchContextData context)
        {
            return Icon;
        }

        public override string Icon => "MSDN16";
        public override string Name => "MSDN";
    }
}
