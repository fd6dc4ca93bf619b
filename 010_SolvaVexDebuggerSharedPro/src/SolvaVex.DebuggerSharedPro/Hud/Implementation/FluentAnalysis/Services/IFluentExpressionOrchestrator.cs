/*
 * Coordinates fluent-expression analysis state. Update takes the parse data produced on a break.
 * The selected part and the highlight are then managed through their own calls. Source, node and
 * destination indexes are tracked per part or for the selected part. Annotations are controlled
 * through Mute, UpdateAnnotations and ClearAll.
 */
using DebuggerShared.Visualizer;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.GraphAnalyzer;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Services
{
    internal interface IFluentExpressionOrchestrator
    {
        bool UpdatingSelectedPart { get; }

        void Update(DebuggerBreakParseData parseData);
        void UpdateSelectedPart(FluentPart partToSelect);

        void UpdateSelectedPartIfNecessary(FluentPart associatedViewModelPart);

        void HighlightPart(FluentPart partToHighlight);

        void UpdateDestinationIndex(FluentPart fluentPart, int producedIndex);
        void UpdateDestinationIndexForSelectedPart(int producedIndex);

        void UpdateSelectedIndexesForSelectedPart(int? sourceIndex, NodeIdentifier selectedNodeIdentifier, int? destinationIndex);
        void UpdateSelectedIndexes(FluentPart fluentPart, int? sourceIndex, NodeIdentifier selectedNodeIdentifier, int? destinationIndex);

        /// <summary>
        /// Variant of UpdateSelectedIndexes that takes an extra forceUpdate flag. Each index is
        /// nullable, so a caller may pass no value for the source or destination side.
        /// </summary>
        void UpdateSelectedIndexesInternal(FluentPart fluentPart, int? sourceIndex, NodeIdentifier selectedNodeIdentifier, int? destinationIndex, bool forceUpdate);

        void Mute();
        void UpdateAnnotations();

        void ClearAll();
    }
}
