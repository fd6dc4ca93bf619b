namespace DebuggerShared.Visualizer.FluentAnalysis
{
    /// <summary>
    /// What one operator of the query is (how its results are shown and connected), what it consumed, and the exception it
    /// threw, if any.
    /// </summary>
    public class OperationBehavior
    {
        public int OperationIndex { get; set; }
        public string OperatorName { get; set; }
        public P_F_A.ExtensionRepresentationType Representation { get; set; }
        public OperationConnectionType OperationConnection { get; set; }
        public int NumberOfLambdas { get; set; }

        /// <summary>The operator whose produced items this one consumed (-1 for a source).</summary>
        public int ConsumedOperationIndex { get; set; } = -1;

        public bool ExceptionThrown { get; set; }
        public int ExceptionNodeIndex { get; set; } = -1;
        public string ExceptionFullName { get; set; }

        /// <summary>
        /// How the results window shows the operator, from what the probe recorded of it (the values
        /// FlowExecutionService reads for it): a source, and an operator that ends the query in one value (Count, Any …),
        /// as the items it consumed; another terminating operator (ToList, First …) and a user's own operator as consumed
        /// and produced items; Take, Skip and Distinct as consumed and produced items in their order; an operator with a
        /// lambda as consumed items, what its lambda gave for each, and produced items.
        /// </summary>
        public P_F_A.ExtensionRepresentationType ResultsRepresentation
        {
            get
            {
                switch (Representation)
                {
                    case P_F_A.ExtensionRepresentationType.Source:
                        return P_F_A.ExtensionRepresentationType.ConsumedSourceOnly;
                    case P_F_A.ExtensionRepresentationType.TerminationOperator:
                        return OperationConnection == OperationConnectionType.LeftToRightItemToGroup
                            ? P_F_A.ExtensionRepresentationType.ConsumedSourceOnly
                            : P_F_A.ExtensionRepresentationType.ConsumedSourceHollow;
                    case P_F_A.ExtensionRepresentationType.Independent:
                        return P_F_A.ExtensionRepresentationType.ConsumedSourceProduceEmpty;
                    case P_F_A.ExtensionRepresentationType.Countinuation:
                        return P_F_A.ExtensionRepresentationType.ConsumedSourceProducedWithOrder;
                    case P_F_A.ExtensionRepresentationType.Projection:
                        return P_F_A.ExtensionRepresentationType.ConsumedProjectionProduced;
                    default:
                        return Representation;
                }
            }
        }

        /// <summary>Whether a produced item leads back to the items it was made of (not for a source, nor an operator whose results do not follow from what it consumed).</summary>
        public bool CanNavigateBack => OperationConnection != OperationConnectionType.Independent;

        /// <summary>Whether a data tip shows first what the operator consumed: for a source, and where it ends the query.</summary>
        public bool PreferDisplayConsumedItems =>
            Representation == P_F_A.ExtensionRepresentationType.Source ||
            Representation == P_F_A.ExtensionRepresentationType.TerminationOperator;
    }
}
