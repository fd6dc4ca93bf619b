/*
 * Opens a Stack Overflow search for the context's query in the browser. The command is enabled
 * only when the query has visible characters. The query is URL-escaped before it is placed in the
 * search address template.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using DebuggerShared.Commands;
using SolvaVex.DebuggerSharedPro.Commands.Menus;
using SafeDebuggerShared.Services.Telemetries;

namespace SolvaVex.DebuggerSharedPro.Commands.WebSearch
{
    [Export,PartCreationPolicy(CreationPolicy.Shared)]
    public class StackOverflowSearchCommand : OzCommand<WebSearchContextData>
    {
        private const string url = "https://stackoverflow.com/search?q={0}";
        public override TelemetryAction GetTelemetryAction(WebSearchContextData context) => TelemetryAction.StackOverflowSearch;
        protected override bool CanExecuteImpl(WebSearchContextData context) => !string.IsNullOrWhiteSpace(context.Query);
        /// <summary>
        /// EscapeDataString percent-encodes the query, so a query of "null reference" is sent as
        /// "null%20reference". This keeps spaces and reserved characters from breaking the address.
        /// </summary>
        protected override void ExecuteImpl(WebSearchContextData context) => global::DebuggerShared.Helpers.WebAddressOpener.Open(string.Format(url, System.Uri.EscapeDataString(context.Query)));
    }
}
