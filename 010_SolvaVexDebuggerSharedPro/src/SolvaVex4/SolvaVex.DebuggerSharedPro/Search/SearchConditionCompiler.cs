/*
 * Holds the outcome of a search condition: a success flag, the rich-text errors and, when there is
 * one, the resulting data value. The two shorter constructors chain into the full one. They wrap a
 * single error in a one-element array and leave DataValue null.
 */
using SolvaVex.Infrastructure.DataValues;

namespace SolvaVex.DebuggerShared.Pro.Search
{
    public class ConditionSearchResult
    {
        public ConditionSearchResult(bool success, global::DebuggerShared.Visualizer.ContextActions.RichText error) : this(success, new[] { error })
        {
        }

        public ConditionSearchResult(bool success, global::DebuggerShared.Visualizer.ContextActions.RichText[] errors) : this(success, errors, null)
        {
        }

        public ConditionSearchResult(bool success, global::DebuggerShared.Visualizer.ContextActions.RichText[] errors, IDataValue dataValue)
        {
            Success = success;
            Errors = errors;
            DataValue = dataValue;
        }

        public bool Success { get; private set; }
        public global::DebuggerShared.Visualizer.ContextActions.RichText[] Errors { get; private set; }
        public IDataValue DataValue { get; private set; }
    }
}
