/*
 * Supplies the Stack Overflow entry for the web-search menu. It pairs the injected
 * StackOverflowSearchCommand with a display name and icon key, and the WebSearchMenuItemBuilder
 * base does the rest.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using SolvaVex.DebuggerSharedPro.Commands.Menus;

namespace SolvaVex.DebuggerSharedPro.Commands.WebSearch
{
    [Export,PartCreationPolicy(CreationPolicy.Shared)]
    public class StackOverflowSearchMenuItemBuilder : WebSearchMenuItemBuilder
    {
        [ImportingConstructor]
        public StackOverflowSearchMenuItemBuilder(StackOverflowSearchCommand command) : base(command)
        {
        }

        public override string Icon => nameof(Icons.StackOverflow16);

        public override string Name => "StackOverflow";

        /// <summary>
        /// This returns the same key as the public Icon property, so the two cannot drift apart.
        /// </summary>
        protected override string GetIcon(WebSearchContextData context) => Icon;
    }
}
