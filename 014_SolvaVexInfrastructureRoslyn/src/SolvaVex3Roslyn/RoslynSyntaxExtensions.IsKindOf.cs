using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using System.Collections.Generic;
using System.Linq;
namespace SolvaVex.Infrastructure.Roslyn
{
    public static partial class RoslynSyntaxExtensions
    {
        public static bool IsKindOf(this SyntaxNode node, IEnumerable<SyntaxKind> kinds)
        {
            return kinds.Any(node.IsKind);
        }
    }
}
