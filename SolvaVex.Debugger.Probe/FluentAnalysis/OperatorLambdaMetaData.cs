namespace P_F_A
{
    /// <summary>
    /// What the rewritten query passes to each wrapped operator: its index in the query and its name.
    /// </summary>
    public class OperatorLambdaMetaData
    {
        public OperatorLambdaMetaData(int operatorIndex, string operatorName)
        {
            OperatorIndex = operatorIndex;
            OperatorName = operatorName;
        }

        public int OperatorIndex { get; }
        public string OperatorName { get; }
    }
}
