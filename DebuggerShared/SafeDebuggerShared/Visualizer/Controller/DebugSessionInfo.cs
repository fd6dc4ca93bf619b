using System;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using EnvDTE;

namespace SafeDebuggerShared.Visualizer.Controller
{
    /// <summary>What the debugged program runs on, read from it once per debug session.</summary>
    public class DebugSessionInfo
    {
        private DebugSessionInfo(string targetFrameworkName)
        {
            Framework = Tuple.Create(targetFrameworkName);
        }

        /// <summary>The program's target framework as the runtime names it (".NETCoreApp,Version=v2.1"), or null where it is not known.</summary>
        public Tuple<string> Framework { get; }

        /// <summary>Asks the debugged program, stopped in the debugger, for its target framework.</summary>
        public static DebugSessionInfo ReadFromDebugger()
        {
            string name = null;
            if (VisualStudioServices.DteDebugger.CurrentMode == dbgDebugMode.dbgBreakMode)
            {
                Expression expression = VisualStudioServices.DteDebugger.GetExpression("System.AppContext.TargetFrameworkName, nse", false,
                    VsSDKExpressionEvaluator.EvaluationTimeoutMilliseconds);
                if (expression != null && expression.IsValidValue && expression.Value.StartsWith("\""))
                {
                    name = expression.Value.Trim('"');
                }
            }
            return new DebugSessionInfo(name);
        }
    }
}
