/*
 * Collects flow-graph items, each a source node, a target node and an edge, under a random Guid
 * created per instance, and lets callers enumerate them; items arrive through the constructor, one
 * edge at a time, or copied from another group.
 */
using System;
using System.Collections.Generic;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.GraphAnalyzer;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    public class FlowGraphGroup : IEnumerable<FlowGraphItem>
    {
        private readonly Guid _id;
        private List<FlowGraphItem> _flowGraphItems;

        public FlowGraphGroup()
        {
            _id = Guid.NewGuid();
            _flowGraphItems = new List<FlowGraphItem>();
        }
        /// <summary>
        /// Chains to the parameterless constructor first, so the Guid and list exist before the
        /// items are appended.
        /// </summary>
        public FlowGraphGroup(IEnumerable<FlowGraphItem> items) : this()
        {
            _flowGraphItems.AddRange(items);
        }

        public Guid Id => _id;

        public void Add()
        {
        }

        public IEnumerator<FlowGraphItem> GetEnumerator()
        {
            return _flowGraphItems.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public void Add(NodeIdentifier sourceNodeIdentifier, NodeIdentifier targetNodeIdentifier, FlowEdge flowEdgeInGroup)
        {
            _flowGraphItems.Add(new FlowGraphItem(sourceNodeIdentifier, targetNodeIdentifier, flowEdgeInGroup));
        }

        internal void AddRange(FlowGraphGroup group)
        {
            // Copies the other group's items by enumerating that group.
            this._flowGraphItems.AddRange(group);
        }
    }
}
