/*
 * Builds the menu entry for its search command with a fixed name and icon. GetIcon ignores the
 * context it receives.
 */
using DebuggerShared.Commands.Menus;
using SolvaVex.DebuggerSharedPro.Commands.Menus;
using System.ComponentModel.Composition;
using DebuggerShared.Visualizer.ContextActions;

namespace SolvaVex.DebuggerSharedPro.Commands.WebSearch
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class GoogleSearchMenuItemBuilder : WebSearchMenuItemBuilder
    {
        /// <summary>
        /// The container passes in the single shared command instance, because that command is
        /// exported with a shared creation policy.
        /// </summary>
        [ImportingConstructor]
        public GoogleSearchMenuItemBuilder(GoogleSearchCommand command) : base(command)
        {
        }

        public override string Icon => "Google16";
        public override string Name => "Google";

        protected override string GetIcon(WebSearchContextData context)
        {
            return Icon;
        }
    }
}
