/*
 * Opens a web search for the context's query. It is a shared, exported command that is enabled
 * only when the query has non-whitespace text, and it reports a fixed telemetry action.
 */
using System;
using DebuggerShared.Commands;
using SafeDebuggerShared.Services.Telemetries;
using SolvaVex.DebuggerSharedPro.Commands.Menus;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace SolvaVex.DebuggerSharedPro.Commands.WebSearch
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class GoogleSearchCommand : OzCommand<WebSearchContextData>
    {
        public override TelemetryAction GetTelemetryAction(WebSearchContextData context)
        {
            return TelemetryAction.Click_sidekick_google;
        }

        private const string url = "https://www.google.com/search?q={0}";

        protected override bool CanExecuteImpl(WebSearchContextData context)
        {
            return !string.IsNullOrWhiteSpace(context.Query);
        }

        protected override void ExecuteImpl(WebSearchContextData context)
        {
            // A null query becomes empty before escaping, and escaping keeps the query as one
            // component, so "x+y z" becomes "x%2By%20z" in the address.
            global::DebuggerShared.Helpers.WebAddressOpener.Open(string.Format(url, Uri.EscapeDataString(context.Query ?? string.Empty)));
        }
    }
}
