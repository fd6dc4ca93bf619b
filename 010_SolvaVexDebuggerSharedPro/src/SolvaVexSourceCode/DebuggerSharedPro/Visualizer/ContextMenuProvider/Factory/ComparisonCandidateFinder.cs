/*
 * Collects the variables and saved values that a value could be compared with at the current break
 * position. GetCandidates merges three sources: parameters and locals in scope, fields of the
 * enclosing type, and values saved in settings. Every source passes its candidates through
 * AreTypesComparable, and locals and fields are also dropped by name through the except list. Each
 * candidate carries a Lazy value, so nothing is evaluated in the debugger or deserialized until
 * that value is read.
 */
using DebuggerShared.QuickActions;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.WatchTree.UI;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.DataValues;
using SafeDebuggerShared.Visualizer.Controller;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using SolvaVex.DebuggerSharedPro.ExtensionMethods.Helpers.JsonSerializedDebugValues;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.Infrastructure.Roslyn;
using System.Collections.Immutable;
using System.Windows;
using System.Windows.Threading;
using DebuggerShared;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace SolvaVex.DebuggerSharedPro.Visualizer.ContextMenuProvider.Factory
{
	[Export, PartCreationPolicy(CreationPolicy.Shared)]
	public class ComparisonCandidateFinder
	{
		/// <summary>
		/// Used only by saved-value candidates, to fetch fresh parse data for resolving saved type
		/// names and for deserializing.
		/// </summary>
		private readonly DebugController _debugController;

		[ImportingConstructor]
		public ComparisonCandidateFinder([Import]DebugController debugController)
		{
			try
			{
				_debugController = debugController;
			}
			catch (Exception e)
			{
				global::DebuggerShared.Services.ErrorNotification.ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
			}
		}

		public IEnumerable<ComparisonCandidate> GetCandidates(DebuggerBreakParseData parseData, ITypeSymbol compareToType, IEnumerable<string> except)
		{
			if (parseData == null || compareToType == null) return Enumerable.Empty<ComparisonCandidate>();

			// The most nested executable context at the debugger position decides which parameters
			// are offered and where field lookup starts.
			var codeContext = parseData.SemanticModel.SyntaxTree.GetRoot().GetMostNestedExecutableContext(parseData.DebuggerPosition);
			return new[]
			{
				GetLocals(parseData.SemanticModel, codeContext,parseData.DebuggerPosition , compareToType, except, parseData.SymbolsAvailableAtDebuggerPosition  ),
				GetFields(parseData.SemanticModel, codeContext, compareToType, except),
				GetSavedValues(compareToType)
			}.Concat();
		}

		private ComparisonCandidate CreateCandidateFromSettings(SavedValueUniques savedValueUniques)
		{
			// Deferred until first read; parse data is fetched again at that moment and the saved
			// value is deserialized in the debugger.
			var evaluate = new Lazy<IDataValue>(() => new JsonSerializationEngine(_debugController.GetUpdatedParseData().SemanticPosition).DeserializeInDebugger(savedValueUniques.FilePath, savedValueUniques.Name, null)
			);
			var parseData = _debugController.GetUpdatedParseData();
			if (parseData != null)
			{
				string expressionToParse = savedValueUniques.Type;
				// The saved type name is parsed and bound speculatively at the debugger position,
				// so it resolves only if that type is visible there. Without parse data the type
				// stays null, and GetSavedValues then drops the candidate because
				// AreTypesComparable rejects null.
				var type = parseData.SemanticModel.GetSpeculativeTypeInfo(parseData.DebuggerPosition, SyntaxFactory.ParseTypeName(expressionToParse), SpeculativeBindingOption.BindAsTypeOrNamespace).Type;
				return new ComparisonCandidate(ComparisonCandidateType.Saved, savedValueUniques.Name, type, evaluate);
			}
			else
			{
				return new ComparisonCandidate(ComparisonCandidateType.Saved, savedValueUniques.Name, null, evaluate);
			}
		}
		public static IEnumerable<ComparisonCandidate> GetLocals(SemanticModel semanticModel, SyntaxNode codeContext, int position, ITypeSymbol type, IEnumerable<string> except, ImmutableArray<ISymbol> availableSymbols)
		{
			// Merges the context's parameters with the locals visible at the position. ToList
			// makes the result eager, so the semantic model is queried now.
			return CreateCandidates(ComparisonCandidateType.Local, type, (except), 
				// Parameters
				codeContext.GetExecutableContextParameters().Select(p => semanticModel.GetDeclaredSymbol(p)),
				// Locals
				semanticModel.GetLocalVariablesInContext(position, availableSymbols)).ToList();
		}

		/// <summary>
		/// A common base class deriving from these WPF types does not make two values comparable.
		/// </summary>
		private static Type[] _doNotCompareTypes = {
			typeof (FrameworkElement),
			typeof (DispatcherObject),
		};

		private static IEnumerable<ComparisonCandidate> CreateCandidates(ComparisonCandidateType candidateType, ITypeSymbol compareToType, IEnumerable<string> except, params IEnumerable<ISymbol>[] symbolEnumerables)
		{
			// Distinct drops a symbol reported by more than one source, so each symbol yields at
			// most one candidate.
			var allSymbols =
				symbolEnumerables.SelectMany(s => s)
					.Distinct()
					.ToArray();

			foreach (var symbol in allSymbols)
			{
				// Only locals, fields and parameters become candidates. Other symbol kinds map to
				// null and are skipped, as are symbols that CreateCandidate rejects.
				var candidate = new SwitchOnType<ISymbol, ComparisonCandidate>(symbol)
					.Case<ILocalSymbol>(s => CreateCandidate(candidateType, s.Name, s.Type, compareToType, except))
					.Case<IFieldSymbol>(s => CreateCandidate(candidateType, s.Name, s.Type, compareToType, except))
					.Case<IParameterSymbol>(s => CreateCandidate(candidateType, s.Name, s.Type, compareToType, except))
					.Default(s => null);
				if (candidate != null)
					yield return candidate;
			}
		}

		private static ComparisonCandidate CreateCandidate(ComparisonCandidateType candidateType, string name, ITypeSymbol type, ITypeSymbol compareToType, IEnumerable<string> except)
		{
			var errorTypeSymbol = type as IErrorTypeSymbol;
			if (errorTypeSymbol != null)  // If we're in an async method, VS may show the awaiter's result instead of the task in the watches
			{
				// An error type is replaced by its first candidate symbol. With no candidates the
				// type is unknown, so the variable is skipped.
				if (errorTypeSymbol.CandidateSymbols.Any())
				{
					type = errorTypeSymbol.CandidateSymbols.First() as ITypeSymbol;
				}
				else
				{
					return null;
				}
			}
			if (except.Contains(name) || !AreTypesComparable(type, compareToType)) return null;
			return new ComparisonCandidate(candidateType, name, type, GetEvaluateFunc(name));
		}

		private static Lazy<IDataValue> GetEvaluateFunc(string expressionText)
		{
			// When the Lazy is first read, the bare variable name is evaluated as an expression in
			// the current debug frame.
			return new Lazy<IDataValue>(() => VisualStudioServices.DteDebugger.EvaluateWithSideEffects(expressionText));
		}

		private IEnumerable<ComparisonCandidate> GetSavedValues(ITypeSymbol variableType)
		{
			// Every saved value is turned into a candidate first, then kept only if its resolved
			// type is comparable with the variable's type.
			return
				ElviRioSettings.Default.SavedValues.Select(CreateCandidateFromSettings).ToList()
					.Where(candidate => AreTypesComparable(variableType, candidate.TypeSymbol))
					.ToList();
		}

		public static bool AreTypesComparable(params ITypeSymbol[] types)
		{
			// Any null type, such as an unresolved saved type, makes the set incomparable. Strings
			// compare only with strings: string with string passes this step, string with int
			// returns false.
			if (types.Any(t => t == null)) return false;
			Func<ITypeSymbol, bool> isStringOrChar = t => t.SpecialType == SpecialType.System_String;
			if (types.Any(isStringOrChar)) return types.All(isStringOrChar);

			var unpackedIEnumerables = types.Select(t => t.GetTypesOfItemsInIEnumerable()).ToArray();

			// Item types replace the types only when every type is an IEnumerable. For example,
			// List<Person> and Person[] are compared as Person and Person, but List<Person>
			// against Person uses the types as given.
			var unpackedComparedTypes = unpackedIEnumerables.All(t => t != null) ? unpackedIEnumerables : types;

			var commonBaseClass = unpackedComparedTypes.GetCommonBaseClass();
			var commonInterfaces = unpackedComparedTypes.GetCommonInterfaces();
			// Comparable when the common base class is neither listed in RoslynConsts.BaseClrTypes
			// nor one of _doNotCompareTypes, or when a shared interface exposes properties.
			return (!RoslynConsts.BaseClrTypes.Contains(commonBaseClass.SpecialType) && _doNotCompareTypes.All(t => !commonBaseClass.Is(t))) || commonInterfaces.Any(i => i.HasAnyProperties());
		}

		public static IEnumerable<ComparisonCandidate> GetFields(SemanticModel semanticModel, SyntaxNode codeContext, ITypeSymbol compareToType, IEnumerable<string> except)
		{
			// Fields come from the type containing the nearest named method, even when the break
			// is inside an anonymous function. With no such method there are no fields.
			var nonAnonymousMethodContext = semanticModel.SyntaxTree.GetRoot().GetMostNestedNonAnonymousExecutableContext(codeContext.SpanStart);
			if (nonAnonymousMethodContext == null)
			{
				return Enumerable.Empty<ComparisonCandidate>();
			}
			var contextSymbol = semanticModel.GetDeclaredSymbol(nonAnonymousMethodContext);
			var fieldSymbols = contextSymbol.ContainingType.GetMembers().OfType<IFieldSymbol>().Where(f => !f.IsImplicitlyDeclared);

			// Only static fields remain when the method is static, or when the context is an
			// anonymous function whose body contains a this keyword.
			if (contextSymbol.IsStatic || codeContext.IsAnonymousMethod() && codeContext.DescendantNodes().Any(d => d.IsKind(SyntaxKind.ThisKeyword)))
			{
				fieldSymbols = fieldSymbols.Where(s => s.IsStatic);
			}

			return CreateCandidates(ComparisonCandidateType.Field, compareToType, except, fieldSymbols);
		}
	}
}
