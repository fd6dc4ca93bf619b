/*
 * Carries the values for adding a conditional breakpoint: expression text and condition, which the
 * command joins into one breakpoint condition, plus a Roslyn symbol.
 */
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared;
using Microsoft.CodeAnalysis;
using SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints;
using SafeDebuggerShared.Services.ErrorNotification;
using System.ComponentModel.Composition;


namespace SolvaVex.DebuggerSharedPro.Commands.Breakpoint
{
    public class AddConditionalBreakpointContextData : ContextData
    {

        public AddConditionalBreakpointContextData(SolvaVexContext solvaVexContext) : base(solvaVexContext)
        {
            
        }
        public string ExpressionText { get; set; }
        public string Condition { get; set; }

        public ISymbol Symbol { get; set; }
    }
}
