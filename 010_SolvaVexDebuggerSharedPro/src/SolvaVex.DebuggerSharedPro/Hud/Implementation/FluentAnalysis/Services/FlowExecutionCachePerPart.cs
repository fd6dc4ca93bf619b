/*
 * Holds per-part lookup tables of DebugValue results. Some tables are keyed by an operation index
 * paired with a lambda index, others by two nested string keys. The class computes nothing itself:
 * each dictionary is created with the instance and its setter is private, so callers fill and read
 * the same objects in place.
 */
namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Services
{
    using System.Collections.Generic;
    using global::DebuggerShared;
    using global::DebuggerShared.Hud.StreamVisualization;
    using Microsoft.CodeAnalysis;

    internal class FlowExecutionCachePerPart
    {
        /// <summary>
        /// Composite key with no Equals or GetHashCode override, so default value-type equality
        /// compares both fields; (2, 0) and (0, 2) are different keys.
        /// </summary>
        internal struct PayloadsByOperationAndLambdaIndexKey
        {
            public int OperationIndex;
            public int LambdaIndex;

            public PayloadsByOperationAndLambdaIndexKey(int operationIndex, int lambdaIndex)
            {
                OperationIndex = operationIndex;
                LambdaIndex = lambdaIndex;
            }
        }

 

        public Dictionary<PayloadsByOperationAndLambdaIndexKey, DebugValue> PayloadsByOperationAndLambdaIndexCache { get; private set; } = new Dictionary<PayloadsByOperationAndLambdaIndexKey, DebugValue>();
   
        public Dictionary<PayloadsByOperationAndLambdaIndexKey, DebugValue> EdgePayloadsByOperationAndLambdaIndexOrderedBySourceCache { get; private set; } = new Dictionary<PayloadsByOperationAndLambdaIndexKey, DebugValue>();

        public Dictionary<PayloadsByOperationAndLambdaIndexKey, DebugValue> EdgePayloadsByOperationAndLambdaIndexOrderedByTargeteCache { get; private set; } = new Dictionary<PayloadsByOperationAndLambdaIndexKey, DebugValue>();

        /// <summary>
        /// The outer string selects an inner table and the inner string selects the value, so a
        /// lookup needs both levels present.
        /// </summary>
        public Dictionary<string, Dictionary<string, DebugValue>> EdgesValueResults { get; private set; } = new Dictionary<string, Dictionary<string, DebugValue>>();
        public Dictionary<string, Dictionary<string, DebugValue>> NodesDebugValueResults { get; private set; } = new Dictionary<string, Dictionary<string, DebugValue>>();
    }
}
