/*
 * Mutable holder pairing a resolved type symbol with the type syntax parsed from the same string.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.Infrastructure.Roslyn.FindingTypes
{
    public class TypeInfo
    {
        public ITypeSymbol Symbol { get; set; }
        public TypeSyntax Syntax { get; set; }
    }
}
