/*
 * Builds the Foresee menu for a watch context, which holds a single "skip to iteration" item
 * produced by the injected builder. The MEF container creates the one shared instance through the
 * importing constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Services.ErrorNotification;
using SolvaVex.DebuggerSharedPro.Commands.Foresee;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;

namespace SolvaVex.DebuggerSharedPro.Commands.Menus
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ForeseeMenuFactory))]
    public class ForeseeMenuFactory : MenuFactory<WatchContextData>
    {
        private readonly SkipToIterationMenuItemBuilder _skipToIteration;

        [ImportingConstructor]
        public ForeseeMenuFactory(SkipToIterationMenuItemBuilder skipToIteration)
        {
            // A failure is logged without a notification, which leaves _skipToIteration null.
            try
            {
                _skipToIteration = skipToIteration;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }
        
        /// <summary>
        /// Lazy iterator: the builder runs only when the caller enumerates the result.
        /// </summary>
        public IEnumerable<MenuItemViewModel> GetMenuItems(WatchContextData context)
        {
            yield return _skipToIteration.Build(context);
        }
    }
}
