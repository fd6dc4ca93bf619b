using DebuggerShared.Services;
using DebuggerShared.Visualizer;
using EnvDTE;
using EnvDTE90a;

namespace SolvaVex.DebuggerSharedPro.Visualizer.TracePoints
{
    /// <summary>
    /// The preview of a tracepoint on a property's setter: "value" is the value that will be set, so it is named, not
    /// evaluated; any other expression is evaluated by the debugger at the current break (as it stands there; in the setter
    /// it may differ).
    /// </summary>
    public class SetterTracepointPreviewGenerator : TracepointPreviewGeneratorBase
    {
        private const int EvaluationTimeout = 1000;
        private readonly Debugger4 _debugger;
        private readonly DebuggerBreakStateData _breakStateData;
        private readonly SetterBreakpointAdditionalData _setterData;

        public SetterTracepointPreviewGenerator(Debugger4 debugger, DebuggerBreakStateData breakStateData, SetterBreakpointAdditionalData setterData)
        {
            _debugger = debugger;
            _breakStateData = breakStateData;
            _setterData = setterData;
        }

        protected override string GetExpressionPreview(string expression)
        {
            if (expression == "value")
            {
                return $"<new {_setterData.ClassName}.{_setterData.PropertyName}>";
            }
            if (_breakStateData == null || _debugger.CurrentMode != dbgDebugMode.dbgBreakMode)
            {
                return "{" + expression + "}";
            }

            Expression evaluated = _debugger.GetExpression(expression, true, EvaluationTimeout);
            return evaluated.IsValidValue ? evaluated.Value : "{" + expression + "}";
        }
    }
}
