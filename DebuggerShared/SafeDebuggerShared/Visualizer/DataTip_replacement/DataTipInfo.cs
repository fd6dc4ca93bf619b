using DebuggerShared.Visualizer.Factory;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using SolvaVex.Infrastructure.DataValues;

namespace SafeDebuggerShared.Visualizer.DataTip_replacement
{
    /// <summary>What a data tip shows: the value of the code under the mouse, and where that code is.</summary>
    public class DataTipInfo : ContextData
    {
        public DataTipInfo(SolvaVexContext solvaVexContext, SyntaxTree syntaxTree, TextSpan span, IDataValue value, bool isHistorical, string expressionText)
            : base(solvaVexContext)
        {
            SyntaxTree = syntaxTree;
            Span = span;
            Value = value;
            IsHistorical = isHistorical;
            ExpressionText = expressionText;
        }

        public SyntaxTree SyntaxTree { get; }

        /// <summary>The code the data tip is shown over.</summary>
        public TextSpan Span { get; }

        public IDataValue Value { get; }

        /// <summary>The value comes from Predict's record of the code's run, not from the debugger's current state.</summary>
        public bool IsHistorical { get; }

        public string ExpressionText { get; }
    }
}
