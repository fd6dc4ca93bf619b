/*
 * Carries what one comparison menu entry needs: the expression text, the subject as a Lazy value
 * that is produced only when read, and the candidate to compare against. All three are fixed at
 * construction.
 */
using SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.Factory;

namespace SolvaVex.DebuggerSharedPro.Commands.Compare
{
    public class ComparisonContextData : ContextData
    {
        public ComparisonContextData(SolvaVexContext solvaVexContext, string expression, System.Lazy<Infrastructure.DataValues.IDataValue> subject, ComparisonCandidate candidate) : base(solvaVexContext)
        {
            Expression = expression;
            Subject = subject;
            Candidate = candidate;
        }

        public string Expression { get; private set; }
        public System.Lazy<Infrastructure.DataValues.IDataValue> Subject { get; private set; }
        public ComparisonCandidate Candidate { get; private set; }
    }
}
