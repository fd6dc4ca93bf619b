/*
 * Event arguments that carry the previous and the new FluentPart of a change. Both are fixed at
 * construction and exposed read-only, and either may be null because the constructor does not
 * check them.
 */
namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis
{
    using System;
    using Model;

    // ReSharper disable once ClassNeverInstantiated.Global
    // ReSharper disable once UnusedAutoPropertyAccessor.Global - event args
    public class FluentPartChangedEventArgs : EventArgs
    {
        public FluentPartChangedEventArgs(FluentPart oldValue, FluentPart newValue)
        {
            _oldValue = oldValue;
            _newValue = newValue;
        }

        public FluentPart OldValue => _oldValue;
        public FluentPart NewValue => _newValue;

        private readonly FluentPart _oldValue;
        private readonly FluentPart _newValue;
    }
}
