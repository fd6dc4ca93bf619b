/*
 * Computes code-completion symbol lists for an editor from a target string, a cursor position in
 * it and a Roslyn semantic model. GetAvailableSymbols parses the string, finds the expression to
 * the left of the member access under the cursor and binds it speculatively at the model position.
 * The resulting symbol's type (or namespace) supplies the candidates: members collected up the
 * base-type chain, plus extension methods in scope that reduce onto the type, with constraint
 * types standing in for type parameters. When no such target exists, it falls back to everything
 * visible at the position, filtered by data flow and static context; FilterParameters carries that
 * per-call state to the filters.
 */
using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Linq;
using DebuggerApi;
using SolvaVex.Infrastructure.DataValues;
using DebuggerShared.Conversions;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Roslyn;
using SolvaVex.Infrastructure.Roslyn;
using SolvaVex.Infrastructure.Common.Extension_Methods.System.Linq;
using DebuggerShared.Visualizer;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Shared.Extensions;
// using SolvaVex.DebuggerSharedPro.Infrastructure; (declared, it would hide SolvaVex.Infrastructure from SolvaVex.DebuggerSharedPro.*; nothing here is taken from it)
using SolvaVex.Debugger.DebuggerApi;
using SolvaVex.Debugger.DebuggerApi.Conversions;
using static DebuggerShared.Roslyn.Symbol;
using static DebuggerShared.Roslyn.Node;
using static DebuggerShared.Extension_Methods.DotNet_Extensions.OptionExtensions;
using static DebuggerShared.Extension_Methods.DotNet_Extensions.MatchExtensions;
using static SolvaVex.Infrastructure.Roslyn.RoslynTypeExtensions;

namespace SolvaVex.DebuggerSharedPro.UI.CodeEditor
{
    /// <summary>
    /// Registered for MEF composition under the IEditorIntellisenseHintsService contract.
    /// </summary>
    [Export(typeof(IEditorIntellisenseHintsService))]
    public class EditorIntellisenseHintsService : IEditorIntellisenseHintsService
    {
        /// <summary>
        /// Treats two method symbols as equal when name, parameter types in order, containing
        /// namespace and containing type all match; FindSymbolsForTypeParameterConstraints uses it
        /// to merge extension methods reduced for a type parameter and for each of its constraint
        /// types.
        /// </summary>
        private class ExtensionMethodsComparer : IEqualityComparer<IMethodSymbol>
        {
            public static readonly ExtensionMethodsComparer Instance = new ExtensionMethodsComparer();

            public bool Equals(IMethodSymbol x, IMethodSymbol y)
            {
                // Exactly one null means unequal; after this check, x being null means both are
                // null, which counts as equal.
                if (x == null && y != null || x != null && y == null)
                {
                    return false;
                }

                if (x == null)
                {
                    return true;
                }

                if (x.Name == y.Name)
                {
                    // The length check must come first because Zip stops at the shorter sequence,
                    // so without it a method would match any overload whose parameters begin with
                    // the same types.
                    if (x.Parameters.Length == y.Parameters.Length &&
                        x.Parameters.Select(p => p.Type).Zip(y.Parameters.Select(p => p.Type), (p1, p2) => p1.Equals(p2)).All(isTrue => isTrue))
                    {
                        return x.ContainingNamespace.Equals(y.ContainingNamespace) && x.ContainingType.Equals(y.ContainingType);
                    }
                }

                return false;
            }

            public int GetHashCode(IMethodSymbol obj)
            {
                if (obj == null)
                {
                    return 0;
                }

                // Hashes only name, parameter count, namespace and containing type, all of which
                // Equals also compares, so equal methods always get equal hashes; methods
                // differing only in parameter types fall back to Equals.
                return obj.Name.GetHashCode() ^ obj.Parameters.Length * 397 ^ obj.ContainingNamespace.GetHashCode() * 397 ^
                       obj.ContainingType.GetHashCode() * 397;
            }
        }

        public CompletionData GetAvailableSymbols(IntellisenseSymbolsLookupParams lookupParameters)
        {
            var modelPosition = lookupParameters.PositionInModel;
            var model = lookupParameters.SemanticModel;
            var expressionSyntaxTree = lookupParameters.SemanticModel;

            var targetPosition = ParseDataBuilder.AugmentPositionOfClosedCurlyBrace(modelPosition, expressionSyntaxTree.SyntaxTree);
            var strTarget = lookupParameters.IntellisenseTargetString;
            var positionInString = lookupParameters.PositionInTargetString;

            // Parses the target string alone, so spans of this expression are offsets into the
            // string, not into the model.
            var expressionSyntax = SyntaxFactory.ParseExpression(strTarget);

            // With the cursor at the very start of the string, the code steps one character back
            // in the model and takes the outermost expression around that token (LastOrDefault
            // over AncestorsAndSelf), keeping the parsed string if none exists. positionInString
            // then becomes a model position so it matches that node's spans: for model position
            // 120 the token at 119 is searched and positionInString becomes 119.
            if (positionInString == 0)
            {
                targetPosition -= 1;
                expressionSyntax = (model.SyntaxTree.GetRoot().FindToken(targetPosition).Parent.AncestorsAndSelf().OfType<ExpressionSyntax>().LastOrDefault()) ?? expressionSyntax;

                positionInString = targetPosition;
            }

            IEnumerable<ISymbol> symbolsAvailableForTarget = null;

            // Span.End is exclusive, so a cursor just past the last character fails this test and
            // ends in the general symbol lookup below.
            if (positionInString >= expressionSyntax.SpanStart && positionInString < expressionSyntax.Span.End)
            {
                // the cursor is somewhere within the target; converting to SyntaxNodeOrToken in order to be able to look at the parent
                var nodeOrTokenAtPosition = expressionSyntax.ChildThatContainsPosition(positionInString);
                // Completion inside a string, numeric or character literal yields an empty,
                // non-null list, which also suppresses the general fallback.
                if (IsCSharpLiteral(nodeOrTokenAtPosition))
                {
                    symbolsAvailableForTarget = Enumerable.Empty<ISymbol>();
                }
                else
                {
                    // A null target (no member access around the cursor) leaves the list null, so
                    // the fallback runs.
                    var target = GetTarget(positionInString, expressionSyntax, nodeOrTokenAtPosition);

                    if (target != null)
                    {
                        symbolsAvailableForTarget = GetSymbolsAvailableForExpression(target, model, targetPosition);
                    }
                }
            }

            if (symbolsAvailableForTarget == null)
            {
                symbolsAvailableForTarget = GetGenerallyAvailableSymbols(model, targetPosition);
            }

            // Returns the possibly adjusted position and expression, so callers see model
            // coordinates in the cursor-at-start case.
            return new CompletionData(strTarget, positionInString, expressionSyntax, symbolsAvailableForTarget);
        }

        /// <summary>
        /// Finds what stands before the dot at the cursor. For "x.Length" with the cursor in
        /// Length, the child is the IdentifierName Length, which has no member-access descendants,
        /// so its parent access is used and "x" is returned. Qualified names such as A.B are
        /// returned whole, and null means no target.
        /// </summary>
        private static ExpressionSyntax GetTarget(int positionInString, ExpressionSyntax expressionSyntax, SyntaxNodeOrToken nodeOrTokenAtPosition)
        {
            if (nodeOrTokenAtPosition.Parent is QualifiedNameSyntax qualifiedNameSyntax)
            {
                return qualifiedNameSyntax;
            }

            MemberAccessExpressionSyntax memberAccessExpressionSyntax = null;

            if (nodeOrTokenAtPosition.IsNode)
            {
                // Among member accesses inside the child node, LastOrDefault takes the last one in
                // pre-order whose full span contains the cursor, which is the innermost one, so in
                // "a.b.c" with the cursor in c the left side "a.b" is chosen.
                memberAccessExpressionSyntax = expressionSyntax
                                              .DescendantNodes(nodeOrTokenAtPosition.Span)
                                              .OfType<MemberAccessExpressionSyntax>()
                                              .LastOrDefault(mae => mae.FullSpan.Contains(positionInString));
            }

            if (memberAccessExpressionSyntax == null)
            {
                memberAccessExpressionSyntax = nodeOrTokenAtPosition.Parent as MemberAccessExpressionSyntax;
            }

            var target = memberAccessExpressionSyntax?.Expression;
            return target;
        }

        private static bool IsCSharpLiteral(SyntaxNodeOrToken nodeOrToken)
        {
            var kind = nodeOrToken.Kind();
            return kind == SyntaxKind.StringLiteralToken ||
                   kind == SyntaxKind.NumericLiteralToken ||
                   kind == SyntaxKind.CharacterLiteralToken;
        }

        private static IEnumerable<ISymbol> GetSymbolsAvailableForExpression(ExpressionSyntax expression, SemanticModel semanticModel, int modelPosition)
        {
            // A parenthesized cast such as ((Foo)x) and a literal have no bindable symbol, so
            // their type is resolved instead; an unresolved type gives no suggestions.
            bool isParenthesizedCast = (expression as ParenthesizedExpressionSyntax).MapFromValue(pes => pes.Expression.Kind() == SyntaxKind.CastExpression).ValueOrDefault();
            if (isParenthesizedCast || IsCSharpLiteralExpression(expression))
            {
                var typeInfo = semanticModel.GetSpeculativeTypeInfo(modelPosition, expression);

                if (typeInfo.Type != null)
                {
                    return GetTypeSymbolInstanceSymbols(semanticModel, modelPosition, typeInfo.Type);
                }

                return Enumerable.Empty<ISymbol>();
            }

            var info = semanticModel.GetSpeculativeSymbolInfo(modelPosition, expression);
            // Maps the bound symbol to a type: a constructor (as in new Foo()) gives its
            // containing type, other methods their return type, and variables, properties, fields
            // and events their declared type, each listing instance members. A named type lists
            // its static members and nested types, a namespace its types and child namespaces, and
            // an unbound or other symbol an empty list.
            var symbolsAvailableForExpression =
                info.Symbol
                    .Match().For<IEnumerable<ISymbol>>()
                    .Case<IMethodSymbol>(Is<IMethodSymbol>(ms => ms.IsConstructor()),
                        ms => GetTypeSymbolInstanceSymbols(semanticModel, modelPosition, ms.ContainingType))
                    .Case(Is<IMethodSymbol>(),
                        ms => GetTypeSymbolInstanceSymbols(semanticModel, modelPosition, ms.ReturnType))
                    .Case(Is<IPropertySymbol>(),
                        ms => GetTypeSymbolInstanceSymbols(semanticModel, modelPosition, ms.Type))
                    .Case(Is<IFieldSymbol>(),
                        ms => GetTypeSymbolInstanceSymbols(semanticModel, modelPosition, ms.Type))
                    .Case(Is<IEventSymbol>(),
                        ms => GetTypeSymbolInstanceSymbols(semanticModel, modelPosition, ms.Type))
                    .Case(Is<ILocalSymbol>(),
                        ms => GetTypeSymbolInstanceSymbols(semanticModel, modelPosition, ms.Type))
                    .Case(Is<IParameterSymbol>(),
                        ms => GetTypeSymbolInstanceSymbols(semanticModel, modelPosition, ms.Type))
                    .Case(Is<INamedTypeSymbol>(),
                        nts => GetTypeMembers(nts, staticOrInstance: true))
                    .Case(Is<INamespaceSymbol>(),
                        ns => ns.GetTypeMembers().Cast<ISymbol>().Concat(ns.GetNamespaceMembers()))
                    .ValueOrDefault(Enumerable.Empty<ISymbol>());

            return symbolsAvailableForExpression;
        }

        private static bool IsCSharpLiteralExpression(ExpressionSyntax expression)
        {
            var kind = expression.Kind();
            return kind == SyntaxKind.CharacterLiteralExpression ||
                   kind == SyntaxKind.NumericLiteralExpression ||
                   kind == SyntaxKind.StringLiteralExpression;
        }

        /// <summary>
        /// Type parameters are resolved through their constraints; other types get instance members
        /// plus reducible extension methods. For types passing IsStringOrPrimitiveOrEnum,
        /// non-public members are dropped but extension methods stay, and the result is
        /// materialized once.
        /// </summary>
        private static IEnumerable<ISymbol> GetTypeSymbolInstanceSymbols(SemanticModel semanticModel, int modelPosition, ITypeSymbol type)
        {
            IEnumerable<ISymbol> symbols;
            if (type.TypeKind == TypeKind.TypeParameter)
            {
                symbols = FindSymbolsForTypeParameterConstraints(type, semanticModel, modelPosition);
            }
            else
            {
                symbols = GetSymbolsAvailableForTypeInstances(type, semanticModel, modelPosition);
            }

            if (type.IsStringOrPrimitiveOrEnum())
            {
                symbols = symbols.Where(symbol => symbol.IsExtensionMethod() || symbol.DeclaredAccessibility == Accessibility.Public).ToList();
            }

            return symbols;
        }

        /// <summary>
        /// The type is matched against the type parameters available at the enclosing symbol; if
        /// none matches, nothing is offered.
        /// </summary>
        private static IEnumerable<ISymbol> FindSymbolsForTypeParameterConstraints(ITypeSymbol type, SemanticModel semanticModel, int modelPosition)
        {
            var typeParameter = semanticModel.GetEnclosingSymbol(modelPosition)
                                             .GetAvailableTypeParameters()
                                             .FirstOrDefault(tp => tp.Equals(type));

            if (typeParameter == null)
            {
                return Enumerable.Empty<ISymbol>();
            }

            // Members come from the parameter and from each constraint type; Union drops
            // duplicates found through more than one of them.
            var members = GetTypeMembers(typeParameter, false)
                         .Union(typeParameter.ConstraintTypes.SelectMany(ct => GetTypeMembers(ct, false)));

            // Extension methods reduced separately for the parameter and each constraint are
            // merged by signature and container, so one method applicable through several
            // constraints is listed once.
            var extensions = GetTypeExtensions(typeParameter, semanticModel, modelPosition).Union(
                    typeParameter.ConstraintTypes.SelectMany(ct => GetTypeExtensions(ct, semanticModel, modelPosition)),
                    ExtensionMethodsComparer.Instance);

            return members.Concat(extensions).ToList();
        }

        private static IEnumerable<ISymbol> GetSymbolsAvailableForTypeInstances(ITypeSymbol type, SemanticModel semanticModel, int modelPosition)
        {
            // Concat keeps both sources as they are, with no de-duplication between members and
            // extension methods.
            return GetTypeMembers(type, staticOrInstance: false).Concat(GetTypeExtensions(type, semanticModel, modelPosition));
        }

        /// <summary>
        /// Get type members. If type is given, only static or only instance members are considered -- according to staticOrInstance.
        /// </summary>
        private static IEnumerable<ISymbol> GetTypeMembers(ITypeSymbol type, bool staticOrInstance)
        {
            // Recursion follows BaseType until it is null, and each level's Union removes repeats.
            // CanBeReferencedByName drops constructors and accessors. A member passes when it is a
            // non-type member whose static flag equals staticOrInstance, a constant while statics
            // are requested, or a nested type while statics are requested. Overrides are removed
            // so a virtual member appears once, through its base declaration.
            if (type != null)
            {
                return type.GetMembers()
                           .Where(symbol => symbol.CanBeReferencedByName)
                           .Where(symbol => !(symbol is INamedTypeSymbol) && symbol.IsStatic == staticOrInstance
                                          || (symbol as IFieldSymbol).MapFromValue(fs => fs.IsConst && staticOrInstance).ValueOrDefault() ||
                                          (symbol is INamedTypeSymbol & staticOrInstance) // asking for static nested type
                                   )
                           .Where(member => !member.IsOverride)
                           .Union(GetTypeMembers(type.BaseType, staticOrInstance));
            }

            return Enumerable.Empty<ISymbol>();
        }

        private static IEnumerable<IMethodSymbol> GetTypeExtensions(ITypeSymbol type, SemanticModel semanticModel, int modelPosition)
        {
            // Scans each static type that lookup at the position returns, keeps extension methods
            // that pass IsExtensionMethodCandidateFor and reduces them onto the receiver type; a
            // reduction that yields null is discarded. The query is lazy and runs when enumerated.
            var extensionMethodSymbols = semanticModel.LookupNamespacesAndTypes(modelPosition)
                                                         .OfType<ITypeSymbol>()
                                                         .Where(ts => ts.IsStatic)
                                                         .SelectMany(ts => ts.GetMembers())
                                                         .OfType<IMethodSymbol>()
                                                         .Where(ms => ms.IsExtensionMethod)
                                                         .Where(m => m.IsExtensionMethodCandidateFor(type))
                                                         .Select(m => m.ReduceExtensionMethod(type))
                                                         .Where(m => m != null);
            
            return extensionMethodSymbols;
        }

        private IEnumerable<ISymbol> GetGenerallyAvailableSymbols(SemanticModel semanticModel, int modelPosition)
        {
            // The enclosing type supplies the explicit implementations below, and its namespace
            // drives the namespace filter.
            var enclosingTypeSymbol = semanticModel.GetEnclosingSymbol(modelPosition).GetContainingTypeOrThis();
            var enclosingNamespace = enclosingTypeSymbol.ContainingNamespace;

            var executableFlow = semanticModel.SyntaxTree.GetRoot().GetMostNestedExecutableContext(modelPosition);
            var dataflow = semanticModel.GetDataFlowInCodeContextUpToPosition(executableFlow, modelPosition);

            // "this" counts as accessible when a symbol named this appears among the variables the
            // data flow reports as captured.
            var thisInstanceIsAccessible = dataflow.Captured.Any(s => s.Name == "this");
            // The context is static when its declared symbol is static or when it is an anonymous
            // method; when no declared symbol is found, only the anonymous-method test decides.
            var isInsideStaticContext = semanticModel.GetDeclaredSymbol(executableFlow).ToOption().Map(s => s.IsStatic).ValueOrDefault() || executableFlow.IsAnonymousMethod();

            var parameters = new FilterParameters
            {
                DataFlow = dataflow,
                EnclosingNamespace = enclosingNamespace,
                IsThisInstanceAccessible = thisInstanceIsAccessible,
                IsInsideStaticContext = isInsideStaticContext,
                ExecutableContextParameters = executableFlow.GetExecutableContextParameters().Select(ps => semanticModel.GetDeclaredSymbol(ps)).ToList()
            };

            // Both lookups exclude overrides and append the enclosing type's explicit interface
            // implementations, which name lookup does not return, before the same filter runs.
            var baseFilteredLookupSymbols = semanticModel.LookupBaseMembers(modelPosition).Where(symbol => !symbol.IsOverride)
                                                        .Concat(GetExplicitlyImplementedSymbols(enclosingTypeSymbol))
                                                        .Where(symbol => FilterSymbols(symbol, parameters));

            var lookupFilteredSymbols = semanticModel.LookupSymbols(modelPosition).Where(symbol => !symbol.IsOverride)
                                                     .Concat(GetExplicitlyImplementedSymbols(enclosingTypeSymbol))
                                                     .Where(symbol => FilterSymbols(symbol, parameters));

            // Using union to reduce any possible duplications
            return lookupFilteredSymbols.Union(baseFilteredLookupSymbols);
        }

        private static IEnumerable<ISymbol> GetExplicitlyImplementedSymbols(ITypeSymbol symbol)
        {
            // Accessors of explicitly implemented properties and events are skipped so only the
            // property or event itself is offered; ToArray builds the list once per call.
            return symbol.GetMembers().Where(member => !member.IsPropertyAccessor() && !member.IsEventAccessor() && member.IsExplicitImplementation()).ToArray();
        }

        private bool FilterSymbols(ISymbol symbol, FilterParameters filterParameters)
        {
            // Namespaces, locals, parameters and static-sensitive members each get their own test;
            // types and every other kind always pass.
            return
                symbol.Match().For<bool>()
                      .Case(Is<INamespaceSymbol>(),
                          ns => IsNamespaceForIntellisense(ns, filterParameters.EnclosingNamespace))
                      .Case(Is<ILocalSymbol>(),
                          ls => IsLocalAccessibleByExecutableCodeAtPosition(ls, filterParameters))
                      .Case(Is<IParameterSymbol>(),
                          ps => IsParameterAccessibleByExecutableCodeAtPosition(ps, filterParameters))
                      .Case(Is<IFieldSymbol>(),
                          fs => FilterStaticSymbols(fs, filterParameters))
                      .Case(Is<IMethodSymbol>(),
                          ms => FilterStaticSymbols(ms, filterParameters))
                      .Case(Is<IEventSymbol>(),
                          es => FilterStaticSymbols(es, filterParameters))
                      .Case(Is<IPropertySymbol>(),
                          ps => FilterStaticSymbols(ps, filterParameters))
                      .ValueOrDefault(true);
        }

        /// <summary>
        /// Controls visibility of namespaces to make the elephant in the room more visible.
        /// </summary>
        private static bool IsNamespaceForIntellisense(INamespaceSymbol ns, INamespaceSymbol atNamespace)
        {
            // A namespace is shown when it is not the global one and is top-level, nested in the
            // current namespace, encloses it, or passes IsSiblingOf. At A.B, both A.B.X and A are
            // shown.
            return !ns.IsGlobalNamespace &&
                   (ns.ContainingNamespace.IsGlobalNamespace ||
                    ns.IsDescendantOrSame(atNamespace) ||
                    atNamespace.IsDescendantOrSame(ns) ||
                    atNamespace.IsSiblingOf(ns));
        }

        private static bool IsLocalAccessibleByExecutableCodeAtPosition(ILocalSymbol localSymbol, FilterParameters filterParameters)
        {
            // A local is offered only when it is declared in the analyzed code or its value flows
            // into that code.
            return filterParameters.DataFlow.VariablesDeclared.Contains(localSymbol) ||
                   filterParameters.DataFlow.DataFlowsIn.Contains(localSymbol);
        }

        private static bool IsParameterAccessibleByExecutableCodeAtPosition(IParameterSymbol parameterSymbol, FilterParameters filterParameters)
        {
            // A context parameter is offered even before it is read, because it is listed in
            // ExecutableContextParameters.
            return filterParameters.DataFlow.DataFlowsIn.Contains(parameterSymbol) ||
                   filterParameters.ExecutableContextParameters.Contains(parameterSymbol);
        }

        private static bool FilterStaticSymbols(ISymbol symbol, FilterParameters filterParameters)
        {
            // Outside a static context, everything passes; inside one, instance members pass only
            // when "this" is accessible. In a static method that captures nothing, only static
            // members remain.
            return !filterParameters.IsInsideStaticContext || symbol.IsStatic || filterParameters.IsThisInstanceAccessible;
        }

        /// <summary>
        /// Built once per GetGenerallyAvailableSymbols call and shared by every FilterSymbols call
        /// for that lookup.
        /// </summary>
        private class FilterParameters
        {
            public UsefulDataFlowAnalysis DataFlow { get; set; }
            public INamespaceSymbol EnclosingNamespace { get; set; }
            public bool IsThisInstanceAccessible { get; set; }
            public bool IsInsideStaticContext { get; set; }
            public IList<ISymbol> ExecutableContextParameters { get; set; }
        }
    }
}
