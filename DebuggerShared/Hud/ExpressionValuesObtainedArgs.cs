using System;
using System.Collections.Generic;
using SolvaVex.StatementVisualization;

namespace DebuggerShared.Hud
{
    /// <summary>The values an <see cref="ExpressionValuesObtainer"/> got, one per expression, in the order asked.</summary>
    public class ExpressionValuesObtainedArgs : EventArgs
    {
        public ExpressionValuesObtainedArgs(IReadOnlyList<ExpressionWithValue> expressionWithValues)
        {
            ExpressionWithValues = expressionWithValues;
        }

        public IReadOnlyList<ExpressionWithValue> ExpressionWithValues { get; }
    }
}
