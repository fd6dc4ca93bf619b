using DebuggerShared.Visualizer.Factory;
using JetBrains.Annotations;
using SolvaVex.Infrastructure.DataValues;

namespace DebuggerShared.Visualizer.ContextMenuProvider.Factory
{
    /// <summary>The context of a command on a value: the value, its name, and the expression that evaluates it.</summary>
    public class ExpressionTextAndValue : ContextData
    {
        public ExpressionTextAndValue(SolvaVexContext solvaVexContext, string displayName, string expressionText, IDataValue value)
            : base(solvaVexContext)
        {
            DisplayName = displayName;
            ExpressionText = expressionText;
            Value = value;
        }

        public string DisplayName { get; }

        public string ExpressionText { get; }

        public IDataValue Value { get; }

        /// <summary>The context of a debugger value (its expression is the value's internal name); null without a value.</summary>
        [CanBeNull]
        public static ExpressionTextAndValue FromDebugValue([CanBeNull] IDataValue value, SolvaVexContext solvaVexContext)
        {
            return value == null ? null : new ExpressionTextAndValue(solvaVexContext, value.DisplayName, value.InternalName, value);
        }
    }
}
