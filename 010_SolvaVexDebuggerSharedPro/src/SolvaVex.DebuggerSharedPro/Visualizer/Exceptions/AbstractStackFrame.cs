using System.Collections.Generic;
using Microsoft.CodeAnalysis;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Exceptions
{
    /// <summary>
    /// A call stack frame as the call stack documents show it: its type and method (or property), its parameters,
    /// and the members of the type it can be. <see cref="DebuggerShared.Visualizer.Exceptions.StackTraceElement"/> is the
    /// frame of an exception's stack trace.
    /// </summary>
    public abstract class AbstractStackFrame
    {
        public abstract bool ParsedSuccessfuly { get; }

        public abstract string MethodSignature { get; }

        public abstract string MethodType { get; }

        public abstract string MethodOrPropertyName { get; }

        public abstract bool IsProperty { get; }

        public abstract string GetAllParamsIncludingParanthesis();

        public abstract IList<ISymbol> MatchSymbolsToFrame(IEnumerable<ISymbol> symbols);
    }
}
