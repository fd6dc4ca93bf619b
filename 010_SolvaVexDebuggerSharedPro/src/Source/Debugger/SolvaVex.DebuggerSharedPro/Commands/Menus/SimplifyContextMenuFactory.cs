using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SolvaVex.DebuggerSharedPro.Commands.Context;
using SolvaVex.DebuggerSharedPro.Commands.QuickActions.Context;
using DebuggerShared.Commands.Context;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace SolvaVex.DebuggerSharedPro.Commands.Menus
{
    /// <summary>
    /// Exported only under the ISimplifyContextMenuFactory contract, so importers must ask for the
    /// interface rather than this class.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ISimplifyContextMenuFactory))]
    internal class SimplifyContextMenuFactory : MenuFactory<ExpressionTextAndValue>, ISimplifyContextMenuFactory
    {
        private readonly AddToWatchMenuItemBuilder _addToWatch;
        private readonly CompareMenuItemBuilder _compare;
        private readonly CopyMenuItemBuilder _copy;
        private readonly CopyExpressionMenuItemBuilder _copyExpression;
        private readonly CopyValueMenuItemBuilder _copyValue;
        private readonly AddConditionalBreakpointMenuItemBuilder _addConditionalBreakpoint;
        private readonly CreateTracepointMenuItemBuilder _createTracepoint;
        private readonly ShowAllInstancesMenuItemBuilder _showAllInstances;

        [ImportingConstructor]
        public SimplifyContextMenuFactory(AddToWatchMenuItemBuilder addToWatch, CompareMenuItemBuilder compare, CopyMenuItemBuilder copy, CopyExpressionMenuItemBuilder copyExpression, CopyValueMenuItemBuilder copyValue, AddConditionalBreakpointMenuItemBuilder addConditionalBreakpoint, CreateTracepointMenuItemBuilder createTracepoint, ShowAllInstancesMenuItemBuilder showAllInstances)
        {
            try
            {
                _addToWatch = addToWatch;
                _compare = compare;
                _copy = copy;
                _copyExpression = copyExpression;
                _copyValue = copyValue;
                _addConditionalBreakpoint = addConditionalBreakpoint;
                _createTracepoint = createTracepoint;
                _showAllInstances = showAllInstances;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e, WarnOrErrorLevel.Error);
            }
        }

        /// <summary>
        /// The items come from an iterator, so each builder runs only when the menu is enumerated.
        /// Enumerating the sequence twice calls every Build twice.
        /// </summary>
        public virtual IEnumerable<MenuItemViewModel> GetContextMenuItems(ExpressionTextAndValue context)
        {

            yield return _copy.Build(context);
            yield return _copyExpression.Build(context);
            yield return _copyValue.Build(context);
            yield return _addToWatch.Build(context);
            // Separates the copy and add-to-watch items from the compare, instance, tracepoint and
            // breakpoint actions.
            yield return MenuItemViewModel.Seperator;
            yield return _compare.Build(context);
            yield return _showAllInstances.Build(context);
            yield return _createTracepoint.Build(context);
            yield return _addConditionalBreakpoint.Build(context);
        }

        /// <summary>
        /// The wand menu carries only the breakpoint, tracepoint and instance actions, in the
        /// reverse of their context-menu order.
        /// </summary>
        public virtual IEnumerable<MenuItemViewModel> GetWandMenuItems(ExpressionTextAndValue context)
        {
            yield return _addConditionalBreakpoint.Build(context);
            yield return _createTracepoint.Build(context);
            yield return _showAllInstances.Build(context);
        }
    }
}
