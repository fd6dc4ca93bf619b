/*
 * Builds "compare with" menu items for an expression. The debug controller supplies the current
 * parse data, and the candidate finder returns the values of the frame that match the subject's
 * symbol type, leaving out the given exceptions. Each candidate gets one menu item. All items
 * share a single lazily evaluated subject value, so the debuggee is queried for it at most once
 * and only if an item asks for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolvaVex.DebuggerSharedPro.Commands.Compare;
using DebuggerShared.Visualizer.Factory;
using SolvaVex.Infrastructure.DataValues;
using DebuggerShared.Services.ErrorNotification;
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;
using Microsoft.CodeAnalysis;
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Menus;
using SafeDebuggerShared.Visualizer.Controller;

namespace SolvaVex.DebuggerSharedPro.Commands.Menus
{
    /// <summary>
    /// Carries what the comparison menu needs: the expression text, a deferred getter for its
    /// value, its type symbol, and the names to exclude from candidates.
    /// </summary>
    public class CompareContextData : ContextData
    {
        public CompareContextData(SolvaVexContext solvaVexContext) : base(solvaVexContext)
        {
        }

        public string ExpressionText { get; set; }

        /// <summary>
        /// Deferred so building the menu does not evaluate the expression; it is wrapped in a Lazy
        /// in GetMenuItems.
        /// </summary>
        public Func<IDataValue> GetValue { get; set; }

        public ITypeSymbol SymbolType { get; set; }
        public IEnumerable<string> Exceptions { get; set; }
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ComparisonMenuFactory : MenuFactory<CompareContextData>
    {
        private readonly DebugController _debugController;
        private readonly ComparisonCandidateFinder _comparisonCandidateFinder;
        private readonly ComparisonCandidateMenuItemBuilder _comparisonCandidate;

        [ImportingConstructor]
        public ComparisonMenuFactory(
            DebugController debugController,
            ComparisonCandidateFinder comparisonCandidateFinder,
            ComparisonCandidateMenuItemBuilder comparisonCandidate)
        {
            // Exceptions here are logged without the error notification UI, so composition goes on
            // and the fields keep their default null values.
            try
            {
                _debugController = debugController;
                _comparisonCandidate = comparisonCandidate;
                _comparisonCandidateFinder = comparisonCandidateFinder;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        // Missing from the sources (its callers name it): a "compare with" item for each value of the frame it can be compared with.
        public IEnumerable<MenuItemViewModel> GetMenuItems(CompareContextData context)
        {
            // Parse data is fetched before the null check on context, so it is requested even when
            // no menu is built.
            var parseData = _debugController.GetUpdatedParseData();
            if (context == null || parseData == null)
                return Enumerable.Empty<MenuItemViewModel>();
            // One Lazy shared by every candidate item: with three candidates, GetValue runs at
            // most once, on the first item that reads it.
            var subject = new Lazy<IDataValue>(context.GetValue);
            // ToList builds every item now, while parseData is current, instead of on later
            // enumeration.
            return _comparisonCandidateFinder.GetCandidates(parseData, context.SymbolType, context.Exceptions)
                .Select(candidate => _comparisonCandidate.Build(new ComparisonContextData(context.SolvaVexContext, context.ExpressionText, subject, candidate)))
                .ToList();
        }
    }
}
