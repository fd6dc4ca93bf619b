using System;

namespace DebuggerShared.Extension_Methods.Helpers
{
    /// <summary>
    /// A flag with a default value that a <c>using</c> block turns over for its length: <see cref="ToggleIfDefault"/>
    /// turns it from its default and gives it back on dispose; a nested call while it is already turned changes nothing.
    /// </summary>
    public class DisposableBooleanFlag
    {
        private readonly bool _defaultValue;

        public DisposableBooleanFlag(bool defaultValue)
        {
            _defaultValue = defaultValue;
            Value = defaultValue;
        }

        public bool Value { get; private set; }

        public IDisposable ToggleIfDefault()
        {
            if (Value != _defaultValue)
                return new Restore(null);
            Value = !_defaultValue;
            return new Restore(this);
        }

        public static implicit operator bool(DisposableBooleanFlag flag) => flag.Value;

        public static implicit operator DisposableBooleanFlag(bool defaultValue) => new DisposableBooleanFlag(defaultValue);

        private sealed class Restore : IDisposable
        {
            private DisposableBooleanFlag _flag;

            public Restore(DisposableBooleanFlag flag)
            {
                _flag = flag;
            }

            public void Dispose()
            {
                if (_flag != null)
                    _flag.Value = _flag._defaultValue;
                _flag = null;
            }
        }
    }
}
