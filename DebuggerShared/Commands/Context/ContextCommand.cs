using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace DebuggerShared.Commands.Context
{
    /// <summary>A command on a debugger value and the expression that evaluates it.</summary>
    public abstract class ContextCommand : OzCommand<ExpressionTextAndValue>
    {
        /// <summary>
        /// Whether the expression can be evaluated again later (by a breakpoint, a comparison …): it has a text, and its
        /// value is a live debugger value, not a snapshot or a value SolvaVex computed.
        /// </summary>
        protected static bool CanEvaluateExpressionInTheFuture(ExpressionTextAndValue context)
        {
            return !string.IsNullOrWhiteSpace(context.ExpressionText) && context.Value is DebugValue debugValue && !debugValue.IsStale;
        }

        /// <summary>Whether the value is a value, not a type (a static class's members hang under a type node).</summary>
        protected static bool DebugValueDoesNotRepresentType(SolvaVex.Infrastructure.DataValues.IDataValue value)
        {
            return value != null && !value.RepresentsType;
        }
    }
}
