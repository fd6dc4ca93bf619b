/*
 * Reads execution results. For a fluent part it returns an array of debug values. For a set of
 * flow edges or flow nodes, scoped to the graph identified by the Guid, it returns a single debug
 * value.
 */
using System.Collections.Generic;
using DebuggerShared;
using DebuggerShared.Visualizer.FluentAnalysis;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Services
{
    public interface IFlowExecutionService
    {
        DebugValue[] GetPartExecutionResult(FluentPart fluentPart);

        DebugValue GetResultsByEdges(IEnumerable<FlowEdge> edges, System.Guid graphId);
        DebugValue GetResultsByNodes(IEnumerable<FlowNode> nodes, System.Guid graphId);
    }
}
