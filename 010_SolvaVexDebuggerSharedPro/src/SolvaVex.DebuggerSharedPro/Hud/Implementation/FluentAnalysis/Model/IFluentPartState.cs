using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.GraphAnalyzer;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.QueryRewriters;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model
{
    /// <summary>
    /// Shared state of a fluent analysis: its parts, the selected and pinned parts, and node maps
    /// back to the original query.
    /// </summary>
    public interface IFluentPartState
    {
        /// <summary>
        /// Raised when the selected fluent part change its value
        /// </summary>
        event EventHandler<FluentPartChangedEventArgs> SelectedPartChanged;

        /// <summary>
        /// Raised when the "active" state changes
        /// </summary>
        event EventHandler ActiveStateChanged;

        /// <summary>
        /// State indicating whether the states are actively used or not. Used to prevent updates to the "Selected Part" state in a way that will
        /// affect the active analysis
        /// </summary>
        bool Active { get;  }

        /// <summary>
        /// Currently selected fluent part
        /// </summary>
        FluentPart SelectedPart { get; }

        /// <summary>
        /// Returns the analyzer for the selected part and creates it if none exists yet.
        /// </summary>
        FlowGraphAnalyzer GetOrCeateSelectedLinqGraphAnalyzer();
        /// <summary>
        /// Works like the selected-part variant, but for any given part.
        /// </summary>
        FlowGraphAnalyzer GetOrCeateSpecificLinqGraphAnalyzer(FluentPart part);
        FlowGraphAnalyzer SelectedLinqGraphAnalyzer { get; }

        /// <summary>
        /// Invocation syntax nodes which originate from the currently selected fluent part
        /// </summary>
        IEnumerable<FluentPart> SelectedInvocationParts { get; }

        /// <summary>
        /// List of all parts in the current analysis
        /// </summary>
        IEnumerable<FluentPart> Parts { get; }

        /// <summary>
        /// Node lookups through this model must use nodes from its own syntax tree.
        /// </summary>
        SemanticModel SemanticModel { get; }

        /// <summary>
        /// Not a query-syntax-friendly node, but surely does include the LINQ statement in lambda expression
        /// </summary>
        Dictionary<SyntaxNode, NodeInfo> FluentToOriginalQueryMap { get; }
        /// <summary>
        /// Not a query-syntax-friendly node, but surely does include the LINQ statement in lambda expression
        /// </summary>
        Dictionary<SyntaxNode, NodeInfo> FluentLambdaToOriginalNodeMap { get; }

        /// <summary>
        /// Raised when the pinned part value changes
        /// </summary>
        event EventHandler<FluentPartChangedEventArgs> PinnedPartChanged;

        /// <summary>
        /// Gets or sets the pinned part
        /// </summary>
        FluentPart PinnedPart { get; set; }
    }
}
