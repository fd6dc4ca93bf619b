/*
 * Builds web search menu items for a set of queries. The constructor fixes the order of the four
 * injected search builders, and that order becomes the order of the menu items. Each builder
 * receives the whole query collection and returns one item.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Services.ErrorNotification;
using SolvaVex.DebuggerSharedPro.Commands.WebSearch;

namespace SolvaVex.DebuggerSharedPro.Commands.Menus
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class SearchMenuFactory : MenuFactory<WebSearchContextData>
    {
        private readonly List<WebSearchMenuItemBuilder> _menuItemBuilders;

        [ImportingConstructor]
        public SearchMenuFactory(
            GoogleSearchMenuItemBuilder googleSearch,
            StackOverflowSearchMenuItemBuilder stackOverflowSearch,
            MsdnSearchMenuItemBuilder msdnSearch,
            BingSearchMenuItemBuilder bingSearch)
        {
            try
            {
                // The order of this list sets the order of the menu items.
                _menuItemBuilders = new List<WebSearchMenuItemBuilder>
                {
                    googleSearch,
                    stackOverflowSearch,
                    msdnSearch,
                    bingSearch,
                };
            }
            catch (System.Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        /// <summary>
        /// Select is deferred, so every enumeration of the result calls each builder again.
        /// </summary>
        public IEnumerable<MenuItemViewModel> GetMenuItems(IEnumerable<WebSearchContextData> queries) => _menuItemBuilders.Select(x => x.Build(queries));
    }
}
