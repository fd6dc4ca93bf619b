using System;
using JetBrains.Annotations;

namespace DebuggerShared.Services
{
    /// <summary>A SolvaVex breakpoint as its manager keeps it: where it is set, where it actually stands, and its own state.</summary>
    public abstract class BreakpointInfoBase
    {
        protected BreakpointInfoBase([NotNull] BreakpointIdentifier identifier)
        {
            Identifier = identifier ?? throw new ArgumentNullException(nameof(identifier));
        }

        public BreakpointIdentifier Identifier { get; private set; }

        public BreakpointLocation Location { get; set; }

        [CanBeNull]
        public FileLocation ActualLocation { get; set; }

        public BreakpointInfoAdditionalDataBase AdditionalData { get; set; }

        public bool Enabled { get; set; }

        /// <summary>A copy that can be edited without touching this one (its additional data is copied too).</summary>
        protected T CloneInfo<T>() where T : BreakpointInfoBase
        {
            var clone = (T)MemberwiseClone();
            clone.AdditionalData = (BreakpointInfoAdditionalDataBase)AdditionalData?.CloneData();
            return clone;
        }

        public override string ToString() => $"{Identifier} at {Location}";
    }
}
