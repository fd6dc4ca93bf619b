using System.Collections.Generic;
using System.ComponentModel.Composition;
using SolvaVex.DebuggerSharedPro.Commands.Context;
using SolvaVex.DebuggerSharedPro.Commands.QuickActions.Context;
using SolvaVex.DebuggerSharedPro.Commands.Watch;
using DebuggerShared.Commands.Context;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;

namespace SolvaVex.DebuggerSharedPro.Commands.Menus
{
    /// <summary>
    /// Builds the watch window menus. Builders that take WatchContextData work from the whole
    /// selection. Builders that take ExpressionTextAndValue need the single expression resolved
    /// from it.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class WatchControlMenuFactory : MenuFactory<WatchContextData>
    {
        private readonly AddToWatchMenuItemBuilder _addToWatch;
        private readonly CompareMenuItemBuilder _compare;
        private readonly AddConditionalBreakpointMenuItemBuilder _addConditionalBreakpoint;
        private readonly CreateTracepointMenuItemBuilder _createTracepoint;
        private readonly ShowAllInstancesMenuItemBuilder _showAllInstances;
        private readonly AddCustomExpressionMenuItemBuilder _addCustomExpression;
        private readonly ClearFilterMenuItemBuilder _clearFilter;
        private readonly DeleteCustomExpressionMenuItemBuilder _deleteCustomExpression;
        private readonly DeleteObjectIdMenuItemBuilder _deleteObjectId;
        private readonly EditFilterMenuItemBuilder _editFilter;
        private readonly GoToDefinitionMenuItemBuilder _goToDefinition;
        private readonly HexadecimalDisplayMenuItemBuilder _hexadecimalDisplay;
        private readonly MakeObjectIdMenuItemBuilder _makeObjectId;
        private readonly CopyWatchMenuItemBuilder _copy;
        private readonly WatchCopyExpressionMenuItemBuilder _copyExpression;
        private readonly WatchCopyValuesExpressionMenuItemBuilder _copyValues;
        private readonly WhenSetMenuItemBuilder _whenSet;
        private readonly ExportMenuItemBuilder _exportMenuItemBuilder;
        private readonly ExportToExcelMenuItemBuilder _exportToExcelMenuItemBuilder;


        [ImportingConstructor]
        public WatchControlMenuFactory(AddToWatchMenuItemBuilder addToWatch, CompareMenuItemBuilder compare, AddConditionalBreakpointMenuItemBuilder addConditionalBreakpoint, CreateTracepointMenuItemBuilder createTracepoint, ShowAllInstancesMenuItemBuilder showAllInstances, AddCustomExpressionMenuItemBuilder addCustomExpression, ClearFilterMenuItemBuilder clearFilter, DeleteCustomExpressionMenuItemBuilder deleteCustomExpression, DeleteObjectIdMenuItemBuilder deleteObjectId, EditFilterMenuItemBuilder editFilter, GoToDefinitionMenuItemBuilder goToDefinition, HexadecimalDisplayMenuItemBuilder hexadecimalDisplay, MakeObjectIdMenuItemBuilder makeObjectId, CopyWatchMenuItemBuilder copy, WatchCopyExpressionMenuItemBuilder copyExpression, WatchCopyValuesExpressionMenuItemBuilder copyValues, WhenSetMenuItemBuilder whenSet, ExportMenuItemBuilder exportMenuItemBuilder, ExportToExcelMenuItemBuilder exportToExcelMenuItemBuilder)
        {
            try
            {
                _addToWatch = addToWatch;
                _compare = compare;
                _addConditionalBreakpoint = addConditionalBreakpoint;
                _createTracepoint = createTracepoint;
                _showAllInstances = showAllInstances;
                _addCustomExpression = addCustomExpression;
                _clearFilter = clearFilter;
                _deleteCustomExpression = deleteCustomExpression;
                _deleteObjectId = deleteObjectId;
                _editFilter = editFilter;
                _goToDefinition = goToDefinition;
                _hexadecimalDisplay = hexadecimalDisplay;
                _makeObjectId = makeObjectId;
                _copy = copy;
                _copyExpression = copyExpression;
                _copyValues = copyValues;
                _whenSet = whenSet;
                _exportMenuItemBuilder = exportMenuItemBuilder;
                _exportToExcelMenuItemBuilder = exportToExcelMenuItemBuilder;
            }
            catch (System.Exception e)

            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e, WarnOrErrorLevel.Error);
            }
        }

        public virtual IEnumerable<MenuItemViewModel> GetMenuItems(WatchContextData context)
        {
            // Resolved once, before the first item is yielded, so every expression item in this
            // menu sees the same value.
            var etav = context.GetSingleExpressionTextAndValue();
            yield return _copy.Build(context);
            yield return _copyExpression.Build(context);
            yield return _copyValues.Build(context);
            // When it is null, the whole expression block and both of its separators are left out.
            // The copy items are then followed directly by the custom expression, filter, object
            // id and hexadecimal items.
            if (etav != null)
            {
                yield return _goToDefinition.Build(etav);
                yield return _addToWatch.Build(etav);
                yield return MenuItemViewModel.Seperator;
                yield return _compare.Build(etav);
                yield return _showAllInstances.Build(etav);
                yield return _createTracepoint.Build(etav);
                yield return _exportMenuItemBuilder.Build(etav);
                yield return _exportToExcelMenuItemBuilder.Build(etav);
                yield return _addConditionalBreakpoint.Build(etav);
                // This separator sits inside the block, so a menu without the expression block
                // shows no separator at all.
                yield return MenuItemViewModel.Seperator;
            }

            yield return _addCustomExpression.Build(context);
            yield return _deleteCustomExpression.Build(context);
            yield return _editFilter.Build(context);
            yield return _clearFilter.Build(context);
            yield return _makeObjectId.Build(context);
            yield return _deleteObjectId.Build(context);
            yield return _hexadecimalDisplay.Build(context);
        }

        /// <summary>
        /// The wand menu has no separators. It leads with custom expression and edit filter, which
        /// need no single expression, and it is the only menu here that offers When Set.
        /// </summary>
        public IEnumerable<MenuItemViewModel> GetWandMenuItems(WatchContextData context)
        {
            yield return _addCustomExpression.Build(context);
            yield return _editFilter.Build(context);
            // Resolved only after the first two items have been yielded, so those two are built
            // even if this lookup returns null.
            var etav = context.GetSingleExpressionTextAndValue();
            if (etav != null)
            {
                yield return _goToDefinition.Build(etav);
                yield return _whenSet.Build(etav);
                yield return _compare.Build(etav);
                yield return _exportMenuItemBuilder.Build(etav);
                yield return _exportToExcelMenuItemBuilder.Build(etav);
                yield return _addConditionalBreakpoint.Build(etav);
                yield return _createTracepoint.Build(etav);
                yield return _showAllInstances.Build(etav);
            }
        }

        /// <summary>
        /// The filter menu holds only edit filter and then clear filter.
        /// </summary>
        public IEnumerable<MenuItemViewModel> GetFilterMenu(WatchContextData context)
        {
            yield return _editFilter.Build(context);
            yield return _clearFilter.Build(context);
        }
    }
}
