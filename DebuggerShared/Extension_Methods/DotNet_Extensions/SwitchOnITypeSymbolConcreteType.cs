using System;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.Roslyn;

namespace DebuggerShared.Extension_Methods.DotNet_Extensions
{
    /// <summary>
    /// A switch over the .NET type a type symbol stands for: the first <see cref="Case{T}"/> whose type is the symbol's
    /// gives the result, else <see cref="Default"/>.
    /// </summary>
    public class SwitchOnITypeSymbolConcreteType<TResult>
    {
        private readonly ITypeSymbol _type;
        private bool _matched;
        private TResult _result;

        public SwitchOnITypeSymbolConcreteType(ITypeSymbol type)
        {
            _type = type;
        }

        public SwitchOnITypeSymbolConcreteType<TResult> Case<T>(Func<ITypeSymbol, TResult> caseBlock)
        {
            if (!_matched && _type.Is(typeof(T)))
            {
                _matched = true;
                _result = caseBlock(_type);
            }
            return this;
        }

        public TResult Default(Func<ITypeSymbol, TResult> defaultBlock)
        {
            return _matched ? _result : defaultBlock(_type);
        }
    }
}
