/*
 * Identifies a flow-graph node by three integers: operator index, lambda index within that
 * operator, and the item's index inside that lambda. Instances are immutable and compare by value,
 * so equal identifiers match with == and work as dictionary keys.
 */
using DebuggerShared.Visualizer.FluentAnalysis;
using System;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.GraphAnalyzer
{
    public class NodeIdentifier : IEquatable<NodeIdentifier>, ICloneable
    {
        private readonly int _operatorIndex;
        private readonly int _lambdaIndex;
        private readonly int _indexInOperatorLambda;

        public NodeIdentifier(int operatorIndex, int lambdaIndex, int indexInOperatorLambda)
        {
            _operatorIndex = operatorIndex;
            _lambdaIndex = lambdaIndex;
            _indexInOperatorLambda = indexInOperatorLambda;
        }

        public int OperatorIndex => _operatorIndex;
        public int LambdaIndex => _lambdaIndex;
        public int IndexInOperatorLambda => _indexInOperatorLambda;

        public bool Equals(NodeIdentifier other)
        {
            if (other is null)
            {
                return false;
            }

            return _operatorIndex == other._operatorIndex &&
                    _lambdaIndex == other._lambdaIndex &&
                    _indexInOperatorLambda == other._indexInOperatorLambda;
        }

        public override bool Equals(object obj)
        {
            // The exact-type check means an instance of a derived class never equals a plain
            // NodeIdentifier.
            if(obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            return Equals((NodeIdentifier)obj);
        }

        public static bool operator ==(NodeIdentifier first, NodeIdentifier second)
        {
            // Two nulls are equal and one null is unequal, so Equals is only called on a non-null
            // instance.
            if (first is null)
            {
                if (second is null)
                {
                    return true;
                }

                return false;
            }
            if (second is null)
            {
                return false;
            }

            return first.Equals(second);
        }

        public static bool operator !=(NodeIdentifier first, NodeIdentifier second) => !(first == second);

        /// <summary>
        /// Drops the index inside the lambda, keeping only the operator and lambda the node belongs
        /// to.
        /// </summary>
        public LambdaIdentifier ToLambdaIdentifier() => new LambdaIdentifier
        {
            OperationIndex = OperatorIndex,
            LambdaIndex = LambdaIndex
        };

        public override int GetHashCode()
        {
            // Equal identifiers always hash alike, but XOR ignores order, so (1,2,3) and (3,2,1)
            // both hash to 0.
            return _operatorIndex ^ _lambdaIndex ^ _indexInOperatorLambda;
        }

        public object Clone()
        {
            return new NodeIdentifier(_operatorIndex, _lambdaIndex, _indexInOperatorLambda);
        }
    }
}
