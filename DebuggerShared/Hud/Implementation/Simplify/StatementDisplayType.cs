namespace DebuggerShared.Hud.Implementation.Simplify
{
    /// <summary>What the editor shows over the statement the debugger is stopped at.</summary>
    public enum StatementDisplayType
    {
        /// <summary>The statement is highlighted and its values are shown.</summary>
        Highlight,

        /// <summary>The values are shown; Visual Studio's own current-statement marker stays.</summary>
        Evaluation,

        /// <summary>Predict runs the method ahead: the predicted values are shown.</summary>
        Prediction,

        /// <summary>The LINQ analysis of the statement's query is shown.</summary>
        Fluent
    }
}
