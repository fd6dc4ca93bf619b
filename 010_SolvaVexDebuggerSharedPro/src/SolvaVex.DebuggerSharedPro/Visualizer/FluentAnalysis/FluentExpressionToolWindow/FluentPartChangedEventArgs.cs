using System;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExpressionToolWindow
{
    /// <summary>The results window shows another operator: how it got there, and what it shows now and showed before.</summary>
    public class FluentPartChangedEventArgs : EventArgs
    {
        public FluentPartChangedEventArgs(FluentResultNavigationType navigationType,
            FluentExpressionResultDisplayType displayType, FluentExpressionResultDisplayType previousDisplayType)
        {
            NavigationType = navigationType;
            DisplayType = displayType;
            PreviousDisplayType = previousDisplayType;
        }

        public FluentResultNavigationType NavigationType { get; }

        public FluentExpressionResultDisplayType DisplayType { get; }

        public FluentExpressionResultDisplayType PreviousDisplayType { get; }
    }
}
