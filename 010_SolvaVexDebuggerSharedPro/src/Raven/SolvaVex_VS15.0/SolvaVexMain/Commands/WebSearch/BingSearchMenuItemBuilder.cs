/*
 * Builds the menu entry for the shared search command that the container supplies. Its name and
 * icon are fixed, and GetIcon ignores the context and returns the same icon for every query.
 */
using DebuggerShared.Commands.Menus;
using SolvaVex.DebuggerSharedPro.Commands.Menus;

using System.ComponentModel.Composition;

namespace SolvaVex.DebuggerSharedPro.Commands.WebSearch
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class BingSearchMenuItemBuilder : WebSearchMenuItemBuilder
    {
        [ImportingConstructor]
        public BingSearchMenuItemBuilder(BingSearchCommand command) : base(command)
        {
        }

        protected override string GetIcon(WebSearchContextData context)
        {
            return Icon;
        }

        public override string Icon => "b16";

        public override string Name => "Bing";
    }
}
