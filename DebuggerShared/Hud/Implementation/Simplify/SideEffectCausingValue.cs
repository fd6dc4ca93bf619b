using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.DataValues;

namespace DebuggerShared.Hud.Implementation.Simplify
{
    /// <summary>
    /// The value of a method call at the current statement, not evaluated because the call could change the debugged
    /// program: the user may have the method evaluated at this break (<see cref="BreakStateAllowedSideEffectsMethodRepository"/>).
    /// </summary>
    public class SideEffectCausingValue : BlankDataValue
    {
        public SideEffectCausingValue(ISymbol symbol, string displayName)
        {
            Symbol = symbol;
            DisplayName = displayName;
        }

        /// <summary>The method the call invokes.</summary>
        public ISymbol Symbol { get; }

        public override string DisplayName { get; }

        public override IDataValue ChangeDisplayName(string newName)
        {
            return new SideEffectCausingValue(Symbol, newName);
        }
    }
}
