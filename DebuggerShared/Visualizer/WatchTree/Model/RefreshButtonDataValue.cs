using System;
using SolvaVex.Infrastructure.DataValues;

namespace DebuggerShared.Visualizer.WatchTree.Model
{
    // Stands where a custom expression's value would be when evaluating it could change the debugged program
    // (the root expression has side effects): the watch tree shows a button, and the value is evaluated once asked for.
    public class RefreshButtonDataValue : BlankDataValue
    {
        private readonly string _displayName;
        private readonly Func<IDataValue> _evaluate;

        public RefreshButtonDataValue(string displayName, Func<IDataValue> evaluate)
        {
            _displayName = displayName;
            _evaluate = evaluate;
        }

        public override string DisplayName => _displayName;

        public override IDataValue ChangeDisplayName(string newName) => new RefreshButtonDataValue(newName, _evaluate);

        /// <summary>The evaluated value where loading is forced; else this button stays.</summary>
        public IDataValue GetValue(bool forceLoad) => forceLoad ? _evaluate() : this;
    }
}
