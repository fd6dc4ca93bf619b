/*
 * Holds the observable state of one call in a fluent or LINQ query chain and provides lookups and
 * neighbour navigation over the parts of an IFluentPartState. Each FluentPart keeps its syntax
 * nodes, visualization targets, UI flags and an evaluation result. UpdateLocation records where
 * evaluation landed and raises LocationChanged. UpdateTimeOut and UpdateError clear that location
 * first and then overwrite Evaluation. The extension methods find a part by syntax node or
 * visualization target, and step between parts whose OperationIndex differs by one.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Linq;
using DebuggerShared.Services;
using DebuggerShared.Hud;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.GraphAnalyzer;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model
{
    public class FluentPart : ObservableObject
    {
        /// <summary>
        /// Raised at the end of UpdateLocation, after all three location properties are assigned,
        /// so handlers read a consistent set. UpdateTimeOut and UpdateError also raise it, with
        /// every location value null.
        /// </summary>
        public event EventHandler LocationChanged;
        /// <summary>
        /// The operation index and the three flags are fixed here. The syntax nodes can still be
        /// replaced later through their public setters.
        /// </summary>
        public FluentPart(int operationIndex, InvocationExpressionSyntax buildGraphNode, 
            InvocationExpressionSyntax entireLinqQuery, SyntaxNode originalLinqQuery,
            bool isTransformedSyntax,
            bool invocationThrowException,
            bool isIQueryableSyntax)
        {
            OperationIndex = operationIndex;
            BuildGraphNode = buildGraphNode;
            EntireLinqQuery = entireLinqQuery;
            OriginalLinqQuery = originalLinqQuery;
            InvocationThrowException = invocationThrowException;
            IsTransformedSyntax = isTransformedSyntax;
            IsIQueryableSyntax = isIQueryableSyntax;
        }

        /// <summary>
        /// Position of this call in its chain. The navigation extensions treat parts whose indexes
        /// differ by exactly one as neighbours, so the next part after index 2 is index 3.
        /// </summary>
        public int OperationIndex { get; }
        public string OperationName { get; internal set; }
        public InvocationExpressionSyntax BuildGraphNode { get; set; }
        public InvocationExpressionSyntax EntireLinqQuery { get; set; }
        public SyntaxNode OriginalLinqQuery { get; set; }
        public VisualizationTarget OriginalPartVisualizationTargetWithEndTextSpan { get; internal set; }
        public VisualizationTarget PartVisualizationTargetWithEndTextSpan { get; internal set; }
        public VisualizationTarget InvocationNameAndParametersVisualizationTarget { get; internal set; }
        public VisualizationTarget InvocationNameVisualizationTarget { get; internal set; }
        public VisualizationTarget QueryClauseVisualizationTarget { get; internal set; }
        public VisualizationTarget ExceptionVisualizationTarget { get; set; }
        /// <summary>
        /// Only the constructor sets these flags.
        /// </summary>
        public bool InvocationThrowException { get; private set; }
        public bool IsTransformedSyntax { get; private set; }
        public bool IsIQueryableSyntax { get; private set; }
        private bool _isHighlighted;

        public bool IsSelected
        {
            get => _isSelected;
            set { Set(ref _isSelected, value, () => IsSelected); }
        }

        public bool IsHighlighted
        {
            get => _isHighlighted;
            set {Set(ref _isHighlighted, value, () => IsHighlighted); }
        }

        /// <summary>
        /// Backs IsHighlightedFromHoveredToPinned, despite the field's name.
        /// </summary>
        private bool _isHighlightedFromSelectedToPinned;
        public bool IsHighlightedFromHoveredToPinned
        {
            get => _isHighlightedFromSelectedToPinned;
            set { Set(ref _isHighlightedFromSelectedToPinned, value, () => IsHighlightedFromHoveredToPinned); }
        }

        /// <summary>
        /// Backs IsPartFromSelectedToPinned.
        /// </summary>
        private bool _isSelectedFromSelectedToPinned;
        public bool IsPartFromSelectedToPinned
        {
            get => _isSelectedFromSelectedToPinned;
            set { Set(ref _isSelectedFromSelectedToPinned, value, () => IsPartFromSelectedToPinned); }
        }

        private bool _isPinned;
        public bool IsPinned
        {
            get => _isPinned;
            set { Set(ref _isPinned, value, () => IsPinned); }
        }

        private int? _destinationCount;
        private bool _isSelected;
        public int? DestinationCount
        {
            get => _destinationCount;
            set { Set(ref _destinationCount, value, () => DestinationCount); }
        }

        /// <summary>
        /// Starts as Empty and stays so until one of the Update methods runs.
        /// </summary>
        private FluentPartEvaluation _evaluation = FluentPartEvaluation.Empty;

        public FluentPartEvaluation Evaluation
        {
            get => _evaluation;
            set { Set(ref _evaluation, value, () => Evaluation); }
        }

        private bool _selectedIndexThrowException;
        public bool SelectedIndexThrowException
        {
            get => _selectedIndexThrowException;
            set { Set(ref _selectedIndexThrowException, value, () => SelectedIndexThrowException); }
        }

        private string _exceptionFullName;
        private string _exceptionMessage;
        private bool _canNavigateBack;
        private NodeIdentifier _selectedNodeIdentifier;
        private int? _sourceIndex;
        private int? _destinationIndex;
        private FluentPartReachability _reachability;

        public string ExceptionFullName
        {
            get => _exceptionFullName;
            set { Set(ref _exceptionFullName, value, () => ExceptionFullName); }
        }

        public string ExceptionMessage
        {
            get => _exceptionMessage;
            set { Set(ref _exceptionMessage, value, () => ExceptionMessage); }
        }



        /// <summary>
        /// Goes through UpdateLocation to clear the location. LocationChanged therefore fires while
        /// Evaluation is briefly Calculated, and TimeOut replaces it only afterwards, so handlers
        /// of that event do not yet see TimeOut.
        /// </summary>
        public void UpdateTimeOut()
        {
            UpdateLocation(null, null, null);
            Evaluation = FluentPartEvaluation.TimeOut;
        }


        /// <summary>
        /// Same sequence as UpdateTimeOut: the location is cleared and LocationChanged fires first,
        /// then Evaluation becomes an Error carrying the given message.
        /// </summary>
        public void UpdateError(string errorMessage)
        {
            UpdateLocation(null, null, null);
            Evaluation = new FluentPartEvaluation(FluentPartEvaluationType.Error, errorMessage);
        }

        /// <summary>
        /// Marks the part as Calculated before storing the indexes, then notifies listeners last.
        /// Passing all nulls, as the timeout and error paths do, leaves the part with no location.
        /// </summary>
        public void UpdateLocation(int? sourceIndex, NodeIdentifier selectedNodeIdentifier, int? destinationIndex)
        {
            Evaluation = new FluentPartEvaluation(FluentPartEvaluationType.Calculated, null);
            SourceIndex = sourceIndex;
            SelectedNodeIdentifier = selectedNodeIdentifier;
            DestinationIndex = destinationIndex;
            LocationChanged?.Invoke(this, EventArgs.Empty);
        }

        public NodeIdentifier SelectedNodeIdentifier
        {
            get => _selectedNodeIdentifier;
            // The private setters mean only UpdateLocation changes these three values, which keeps
            // them in step with LocationChanged.
            private set => Set(ref _selectedNodeIdentifier, value, () => SelectedNodeIdentifier);
        }

        public int? SourceIndex
        {
            get => _sourceIndex;
            private set => Set(ref _sourceIndex, value, () => SourceIndex);
        }

        public int? DestinationIndex
        {
            get => _destinationIndex;
            private set => Set(ref _destinationIndex, value, () => DestinationIndex);
        }

        public FluentPartReachability Reachability
        {
            get => _reachability;
            set => Set(ref _reachability, value, () => Reachability);
        }

        public bool CanNavigateBack
        {
            get => _canNavigateBack;
            set { Set(ref _canNavigateBack, value, () => CanNavigateBack); }
        }

        /// <summary>
        /// Returns a clone so callers can keep the position without sharing the live identifier.
        /// The result is null when no node is selected, and `as` also yields null if Clone returns
        /// some other type.
        /// </summary>
        public NodeIdentifier CopyPosition()
        {
            return (SelectedNodeIdentifier?.Clone() as NodeIdentifier);
        }

        /// <summary>
        /// Passes an empty property name, which under the INotifyPropertyChanged convention signals
        /// that every property may have changed, so bound views re-read all values.
        /// </summary>
        public void Refresh()
        {
            RaisePropertyChanged(string.Empty);
        }
    }

    public static class FluentPartNavigationExtensions
    {
        /// <summary>
        /// Searches all Parts, not just the selected invocation, comparing each part's original
        /// target node with extensionNode. Returns the first match, or null when none matches.
        /// </summary>
        public static FluentPart GetPart(this IFluentPartState fluentPartState, SyntaxNode extensionNode)
        {
            return fluentPartState.Parts.FirstOrDefault(p => p.OriginalPartVisualizationTargetWithEndTextSpan.SyntaxNodeOrToken.AsNode().Equals(extensionNode));
        }

        /// <summary>
        /// Matches on equality of the original visualization target itself rather than its syntax
        /// node.
        /// </summary>
        public static FluentPart GetPart(this IFluentPartState fluentPartState, VisualizationTarget visualizationTarget)
        {
            return fluentPartState.Parts.FirstOrDefault(p => p.OriginalPartVisualizationTargetWithEndTextSpan.Equals(visualizationTarget));
        }

        /// <summary>
        /// Falls back to the selected part when none is given and returns null if there is still
        /// none. Otherwise it looks in SelectedInvocationParts for index plus one: selected index 3
        /// finds 4, and the last part in the chain yields null.
        /// </summary>
        public static FluentPart GetNextPart(this IFluentPartState fluentPartState, FluentPart part = null)
        {
            if (part == null)
                part = fluentPartState.SelectedPart;

            if (part == null)
                return null;

            return fluentPartState.SelectedInvocationParts.FirstOrDefault(p => p.OperationIndex == (part.OperationIndex + 1));
        }

        /// <summary>
        /// True when fluentPart directly follows the selection. With selected index 2 and
        /// fluentPart index 3, the check is 2 == 3 - 1.
        /// </summary>
        public static bool IsNextPart(this IFluentPartState fluentPartState, FluentPart fluentPart)
        {
            if (fluentPartState.SelectedPart == null)
            {
                return false;
            }
            return fluentPartState.SelectedPart.OperationIndex == (fluentPart.OperationIndex - 1);
        }
        /// <summary>
        /// Mirror of IsNextPart: selected index 4 and fluentPart index 3 gives 4 == 3 + 1, so
        /// fluentPart comes just before the selection.
        /// </summary>
        public static bool IsPreviousPart(this IFluentPartState fluentPartState, FluentPart fluentPart)
        {
            if (fluentPartState.SelectedPart == null)
            {
                return false;
            }

            return fluentPartState.SelectedPart.OperationIndex == (fluentPart.OperationIndex + 1);
        }

        /// <summary>
        /// Mirror of GetNextPart using index minus one. A part at index 0 looks for -1 and gets
        /// null.
        /// </summary>
        public static FluentPart GetPreviousPart(this IFluentPartState fluentPartState, FluentPart part = null)
        {
            if (part == null)
                part = fluentPartState.SelectedPart;

            if (part == null)
                return null;

            return fluentPartState.SelectedInvocationParts.FirstOrDefault(p => p.OperationIndex == (part.OperationIndex - 1));
        }
    }
}
