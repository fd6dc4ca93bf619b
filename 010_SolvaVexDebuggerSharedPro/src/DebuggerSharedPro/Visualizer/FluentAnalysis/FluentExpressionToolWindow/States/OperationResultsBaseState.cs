/*
 * Base for the fluent results window states. Each state holds the results view model, shows the
 * selected part's results, and maps a selected part or clicked node to selected and highlighted
 * nodes in the watch trees. The public entry points (SetSelection, the tree-search-ended handlers,
 * SetConsumedSelection and SetProducedSelection) funnel into the abstract
 * SetConsumedSelectionInternal or SetProducedSelectionInternal. When a subclass reports through
 * ShouldDifferedSelection that it is not ready, the request is stored as a pending action instead,
 * which a caller can later run through SetSelectionDifferedExecution. Only the latest stored
 * request is kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Extension_Methods;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.GraphAnalyzer;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.Infrastructure.Roslyn;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExpressionToolWindow.States
{
    internal abstract class OperationResultsBaseState
    {
        private readonly FluentExpressionResultsViewModel _expressionResultsViewModel;

        /// <summary>
        /// Pending selection, a no-op when none is waiting; each new consumed or produced request
        /// overwrites it, so only the latest one survives.
        /// </summary>
        private Action _setSelectionDifferedExecution = () => { };

        /// <summary>
        /// Returns whichever action is stored at the moment of reading, and the stored action is
        /// swapped on every request, so it should be read when it is about to be run.
        /// </summary>
        public Action SetSelectionDifferedExecution => this._setSelectionDifferedExecution;

        /// <summary>
        /// One-item array holding MissingDataValue.Instance, assigned to watch controls that have
        /// nothing to show.
        /// </summary>
        protected readonly IDataValue[] EmptyDataValueForeWatchControl =
            { MissingDataValue.Instance };

        protected OperationResultsBaseState(FluentExpressionResultsViewModel expressionResultsViewModel)
        {
            if (null == expressionResultsViewModel)
            {
                throw new ArgumentNullException(nameof(expressionResultsViewModel));
            }

            this._expressionResultsViewModel = expressionResultsViewModel;
        }

        protected FluentExpressionResultsViewModel ExpressionResultsViewModel => this._expressionResultsViewModel;

        public abstract void ShowResults();

        /// <summary>
        ///     This function being called from all views/states when a user selected some part in the FT
        /// </summary>
        public virtual void UpdateSelectionBySelectedPart()
        {
            // A destination index takes priority; the source tree is used only when the part has
            // no destination index, and with neither nothing is selected.
            if (ExpressionResultsViewModel.SelectedPart.DestinationIndex.HasValue)
            {
                this.SelectNode(ExpressionResultsViewModel.DestinationTreeViewModel,
                                ExpressionResultsViewModel.SelectedPart.DestinationIndex.Value);
            }
            else
            {
                if (ExpressionResultsViewModel.SelectedPart.SourceIndex.HasValue)
                {
                    this.SelectNode(ExpressionResultsViewModel.SourceTreeViewModel,
                                    ExpressionResultsViewModel.SelectedPart.SourceIndex.Value);
                }
            }
        }

        public abstract void ClearData();

        public abstract void OnProjectedNodeSelected(object node);

        /// <summary>
        /// Hook for the projection tree; the base version does nothing, so
        /// UpdateAfterProjectionTreeSearchEnded has no effect unless a subclass overrides it.
        /// </summary>
        protected virtual void UpdateProjectionNodeSelected(int? projectionIndex)
        {
        }

        internal abstract NavigationVisualizationInfo GetConsumedNavigationInfo();

        public abstract void OnSourceNodeSelected(object node);

        internal void SetProducedSelection(int producedIndex, NavigationVisualizationInfo navigationInfo = null)
        {
            // When the subclass is not ready, the selection is wrapped and stored rather than run.
            if (ShouldDifferedSelection())
            {
                this._setSelectionDifferedExecution = () =>
                {
                    // Checked again at run time: if still not ready, the action returns and stays
                    // stored, so it can be invoked again later.
                    if (ShouldDifferedSelection())
                    {
                        return;
                    }

                    // Cleared before running so the stored selection executes only once.
                    this._setSelectionDifferedExecution = () => { };

                    SetProducedSelectionInternal(producedIndex, navigationInfo);
                };
            }
            else
            {
                // An immediate selection also discards any older pending one, so that one cannot
                // later override this selection.
                this._setSelectionDifferedExecution = () => { };
                SetProducedSelectionInternal(producedIndex, navigationInfo);
            }
        }

        internal abstract NavigationVisualizationInfo GetProducedNavigationInfo();

        public abstract void OnDestinationNodeSelected(object node);

        protected int? GetNodeIndex(object node)
        {
            // Null means no usable node, which callers treat as no selection.
            if (null == ExpressionResultsViewModel.SelectedPart)
            {
                return null;
            }

            var epxNode = node as ExpressionTreeNode;
            if (null == epxNode)
            {
                return null;
            }

            return epxNode.IndexWithinRoot;
        }

        protected void HighlightNodes(WatchTree.Model.WatchTree watchTree, params int[] indexes)
        {
            if (watchTree?.Root?.Children == null)
            {
                return;
            }

            // Matches by position among the root's direct children, not by node identity; with
            // three children and indexes {1}, child 1 is highlighted and children 0 and 2 are
            // unhighlighted, and with no indexes every child loses its highlight.
            int i = 0;
            foreach (var epxNode in watchTree.Root.Children)
            {
                if (indexes.Contains(i))
                {
                    // The flag is written only when it actually changes.
                    if (epxNode.IsHighlighted == false)
                    {
                        epxNode.IsHighlighted = true;
                    }
                }
                else if (epxNode.IsHighlighted)
                {
                    epxNode.IsHighlighted = false;
                }

                i++;
            }
        }

        protected void SelectNode(WatchTree.Model.WatchTree watchTree, int? index)
        {
            if (watchTree?.Root?.Children == null)
            {
                return;
            }

            if (index.HasValue)
            {
                // Picks the child at that position; an index outside the child range matches
                // nothing and selects nothing, without throwing.
                watchTree.Root.Children.Where((item, i) => i == index.Value)
                         .ForEach(epxNode =>
                         {
                             epxNode.Select();
                         });
            }
            else
            {
                // A null index clears the tree's selection instead.
                watchTree.RaiseClearSelection();
            }
        }

        internal void SetSelection(FluentPart fluentPart)
        {
            if (null == fluentPart)
            {
                return;
            }

            // Order of preference: the destination index as a produced selection, then the source
            // index as a consumed one, then the graph analyzer's first produced node for the
            // operation, and failing that its first consumed node; if none exists nothing is
            // selected.
            if (fluentPart.DestinationIndex.HasValue)
            {
                SetProducedSelection(fluentPart.DestinationIndex.Value);
            }
            else if (fluentPart.SourceIndex.HasValue)
            {
                SetConsumedSelection(fluentPart.SourceIndex.Value);
            }
            else
            {
                var producedIdentifier =
                    ExpressionResultsViewModel.GraphAnalyzer.GetFirstProducedNodeIdentifier(fluentPart.OperationIndex);

                if (null != producedIdentifier)
                {
                    // Returns so the consumed lookup is skipped once a produced node is found.
                    SetProducedSelection(producedIdentifier.IndexInOperatorLambda);
                    return;
                }

                var consumedIdentifier =
                    ExpressionResultsViewModel.GraphAnalyzer.GetFirstConsumedNodeIdentifier(fluentPart.OperationIndex);
                if (null != consumedIdentifier)
                {
                    SetConsumedSelection(consumedIdentifier.IndexInOperatorLambda);
                }
            }
        }

        internal void SetConsumedSelection(int consumedIndex, NavigationVisualizationInfo navigationInfo = null)
        {
            // Same deferral scheme as SetProducedSelection, sharing the one pending slot, so a
            // consumed request replaces a pending produced one and the other way round.
            if (ShouldDifferedSelection())
            {
                _setSelectionDifferedExecution = () =>
                {
                    if (ShouldDifferedSelection())
                    {
                        return;
                    }

                    _setSelectionDifferedExecution = () => { };
                    SetConsumedSelectionInternal(consumedIndex, navigationInfo);
                };
            }
            else
            {
                _setSelectionDifferedExecution = () => { };
                SetConsumedSelectionInternal(consumedIndex, navigationInfo);
            }
        }

        protected abstract void SetConsumedSelectionInternal(int consumedIndex,
                                                             NavigationVisualizationInfo navigationInfo = null);

        protected abstract void SetProducedSelectionInternal(int producedIndex,
                                                             NavigationVisualizationInfo navigationInfo = null);

        protected SpecializedDataValue GetSpecializedDataValue(IDataValue valueShownInColumn)
        {
            // Masked only when the value has members and its first member's concrete type is bool;
            // a value with no members, or whose first member is a string, gets Unspecialized.
            bool isMaskedValue = valueShownInColumn.HasDataMembers &&
                                 valueShownInColumn.DataMembers[0].GetConcreteType().Is(typeof(bool));
            var specializedDataValue = isMaskedValue ? SpecializedDataValue.Masked : SpecializedDataValue.Unspecialized;
            return specializedDataValue;
        }

        protected abstract bool ShouldDifferedSelection();

        public void UpdateAfterSourceTreeSearchEnded()
        {
            // Reapplies the part's consumed selection after a source-tree search; with no source
            // index it falls back to SetSelection, which does nothing for a null part.
            if (ExpressionResultsViewModel?.SelectedPart?.SourceIndex != null)
            {
                var sourceIndex = ExpressionResultsViewModel.SelectedPart.SourceIndex.Value;
                SetConsumedSelection(sourceIndex);
            }
            else
            {
                SetSelection(ExpressionResultsViewModel?.SelectedPart);
            }
        }

        public void UpdateAfterProjectionTreeSearchEnded()
        {
            if (ExpressionResultsViewModel?.SelectedPart?.SelectedNodeIdentifier != null)
            {
                // The projection index is the selected node identifier's position in the operator
                // lambda.
                var projectionIndex = ExpressionResultsViewModel.SelectedPart.SelectedNodeIdentifier.IndexInOperatorLambda;
                UpdateProjectionNodeSelected(projectionIndex);
            }
            else
            {
                SetSelection(ExpressionResultsViewModel?.SelectedPart);
            }
        }

        public void UpdateAfterDestinationTreeSearchEnded()
        {
            // The destination index is reapplied as a produced selection; otherwise the general
            // SetSelection order decides.
            if (ExpressionResultsViewModel?.SelectedPart?.DestinationIndex != null)
            {
                var destinationIndex = ExpressionResultsViewModel.SelectedPart.DestinationIndex.Value;
                SetProducedSelection(destinationIndex);
            }
            else
            {
                SetSelection(ExpressionResultsViewModel?.SelectedPart);
            }
        }
    }

    /// <summary>
    /// Carries the node identifiers to expand for a selection; the selection methods pass it on
    /// unchanged to the subclass setters.
    /// </summary>
    public class NavigationVisualizationInfo
    {
        internal IEnumerable<NodeUniqueIdentifier> ExpandedNodeIdentifiers { get; set; }
    }
}
