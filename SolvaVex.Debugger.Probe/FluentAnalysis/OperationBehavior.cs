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
    }
}
