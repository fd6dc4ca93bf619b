/*
 * Finds the common base class and the common interfaces of a set of Roslyn type symbols. It folds
 * the set pairwise with LINQ Aggregate and compares symbols with SymbolEqualityComparer.Comparer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.CodeAnalysis;
// using SolvaVex.Infrastructure.Common.GuiInvoke; (no source holds this namespace, and nothing of it is used here)
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.Infrastructure.Roslyn;
using SymbolEqualityComparer = SolvaVex.Infrastructure.Roslyn.SymbolEqualityComparer; // Roslyn 3.x has its own SymbolEqualityComparer

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model
{
	[Export, PartCreationPolicy(CreationPolicy.Shared)]
	public class CommonAncestry
	{
		public static ITypeSymbol GetCommonBaseClass(IEnumerable<ITypeSymbol> typesToCheck)
		{
			// An empty input, or one holding only nulls, yields ObjectSymbol. A single type is
			// returned unchanged, because Aggregate never calls the fold for one element.
			if (typesToCheck.WhereNotNull().IsEmpty())
				return RoslynConsts.ObjectSymbol;

			return typesToCheck.Aggregate(GetMostDerivedCommonBaseClass);
		}

		private static ITypeSymbol GetMostDerivedCommonBaseClass(ITypeSymbol a, ITypeSymbol b)
		{
			if (a == null || b == null)
				return RoslynConsts.ObjectSymbol;

			// Intersect keeps the order of a's hierarchy, so the first entry of a's hierarchy that
			// also appears in b's is taken. A result whose SpecialType is in BaseClrTypes falls
			// back to ObjectSymbol.
			var result = a.GetInheritanceHierarchy().Intersect(b.GetInheritanceHierarchy(), SymbolEqualityComparer.Comparer).FirstOrDefault() as ITypeSymbol;
			if (result != null && !RoslynConsts.BaseClrTypes.Contains(result.SpecialType))
				return result;
			return RoslynConsts.ObjectSymbol;
		}

		public static IEnumerable<INamedTypeSymbol> GetCommonInterfaces(IEnumerable<ITypeSymbol> typesToCheck)
		{
			if (typesToCheck.IsEmpty())
				return Enumerable.Empty<INamedTypeSymbol>();

			// Keeps only the interfaces present in every type's AllInterfaces.
			return typesToCheck
				.Select(t => t.AllInterfaces.Cast<INamedTypeSymbol>())
				.Aggregate((array, symbols) => array.Intersect(symbols, SymbolEqualityComparer.Comparer).Cast<INamedTypeSymbol>());
		}
	}
}
