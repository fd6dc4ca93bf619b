// The visibility a symbol has from outside its assembly, as ISymbolExtensions.GetResultantVisibility
// reports it (the project's own copy of Roslyn's internal enum, where 010's exporter reads it).
namespace Microsoft.CodeAnalysis.Shared.Utilities
{
    public enum SymbolVisibility
    {
        Public,
        Protected,
        Internal,
        Private
    }
}
