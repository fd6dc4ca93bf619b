using DebuggerShared.Services;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Tracepoints;
using EnvDTE;
using EnvDTE90a;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.ExtensionMethods;

namespace SolvaVex.DebuggerSharedPro.Visualizer.TracePoints
{
    /// <summary>
    /// The preview of a tracepoint at a line of code: an expression not in scope at the tracepoint is marked so; while the
    /// debugger is stopped in the tracepoint's file an expression shows its current value; otherwise it shows as written.
    /// </summary>
    public class TracepointPreviewGenerator : TracepointPreviewGeneratorBase
    {
        private const int EvaluationTimeout = 1000;
        private readonly Debugger4 _debugger;
        private readonly DebuggerBreakStateData _breakStateData;
        private readonly ITracepointLexicalScopeAnalyzer _lexicalScopeAnalyzer;
        private readonly FileLocation _actualLocation;

        public TracepointPreviewGenerator(IRoslynServices roslyn, Debugger4 debugger, DebuggerBreakStateData breakStateData,
            ITracepointLexicalScopeAnalyzer lexicalScopeAnalyzer, FileLocation actualLocation)
        {
            _debugger = debugger;
            _breakStateData = breakStateData;
            _lexicalScopeAnalyzer = lexicalScopeAnalyzer;
            _actualLocation = actualLocation;
        }

        protected override string GetExpressionPreview(string expression)
        {
            if (!_lexicalScopeAnalyzer.IsExpressionInScope(expression))
            {
                return $"<'{expression}' is not in scope here>";
            }
            if (!IsStoppedInTracepointFile())
            {
                return "{" + expression + "}";
            }

            Expression evaluated = _debugger.GetExpression(expression, true, EvaluationTimeout);
            return evaluated.IsValidValue ? evaluated.Value : "{" + expression + "}";
        }

        private bool IsStoppedInTracepointFile()
        {
            return _breakStateData != null && _actualLocation != null && _debugger.CurrentMode == dbgDebugMode.dbgBreakMode
                && _breakStateData.CodeFileName.IsSameFileName(_actualLocation.FilePath);
        }
    }
}
