/*
 * Builds type name strings from Roslyn type symbols. Arrays get a bracketed rank suffix, and
 * constructed generics get the metadata name followed by each type argument in brackets with its
 * assembly name. The methods recurse through array element types and type arguments.
 */
using System.Linq;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.Common.Extensions;
using SolvaVex.Infrastructure.Roslyn;

namespace SolvaVex.DebuggerSharedPro.Visualizer.DumpHeapVisualizer
{
  public class WinDbgHelper
  {
    public static string ToWinDbgTypeName(ITypeSymbol type)
    {
      if (type is IArrayTypeSymbol arrayType)
      {
        // Rank 1 gives "[]" and rank 2 gives "[,]", so a two-dimensional array of T is T's name
        // followed by "[,]".
        return $"{ToWinDbgTypeName(arrayType.ElementType)}[{new string(',', arrayType.Rank - 1)}]";
      }
      // Unbound generics and non-generic types fall through to the plain metadata name.
      if (type is INamedTypeSymbol namedType && namedType.TypeArguments.Any() && !type.IsUnboundGenericType())
      {
        // Two arguments give Name[[A, AsmA], [B, AsmB]], each argument formatted recursively.
        return $"{namedType.GetFullyQualifiedMetadataName()}[{GetTypeArgumentNames(namedType.TypeArguments)}]";
      }


      return type.GetFullyQualifiedMetadataName();
    }

    private static string GetTypeArgumentNames(System.Collections.Immutable.ImmutableArray<ITypeSymbol> typeArguments)
    {
      return typeArguments.Select(type => $"[{ToWinDbgTypeName(type)}, {GetModuleName(type)}]").ToDelimitedString(", ");
    }

    private static string GetModuleName(ITypeSymbol type)
    {
      if (type is IArrayTypeSymbol arrayType)
      {
        // An array's assembly is taken from its element type, recursing through nested arrays.
        return GetModuleName(arrayType.ElementType);
      }

      return type.ContainingAssembly.Name;
    }
  }
}
