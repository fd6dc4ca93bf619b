using DebuggerShared.Commands;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.Factory;
using SolvaVex.Infrastructure.Common.Extensions;

namespace SolvaVex.DebuggerSharedPro.Commands.Menus
{
    /// <summary>
    /// Context for web search entries. Query is carried along for the command, while only Message
    /// feeds the header.
    /// </summary>
    public class WebSearchContextData : ContextData
    {
        public WebSearchContextData(SolvaVexContext solvaVexContext) : base(solvaVexContext)
        {
        }

        public string Query { get; set; }
        public string Message { get; set; }
    }

    public abstract class WebSearchMenuItemBuilder : OzCommandMenuItemBuilder<WebSearchContextData>
    {
        public abstract string Icon { get; }
        public abstract string Name { get; }

        protected WebSearchMenuItemBuilder(OzCommand command) : base(command)
        {
        }

        protected override RichText GetHeader(WebSearchContextData context)
        {
            // The header is "Search " followed by Message passed through TrimIfNeeded with a limit
            // of 30. Query does not appear in the header.
            return MakeHeader("Search {0}", false, context.Message.TrimIfNeeded(30));
        }
    }

}
