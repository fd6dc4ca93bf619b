/*
 * Resolves type names, given as C# strings, to Roslyn type symbols bound at a fixed position in a
 * semantic model. The single-string lookup first tries speculative binding at that position. If
 * that yields an error type, it searches the types in scope there, then queries a lazily built
 * compilation shared by all instances. The pair lookup builds on it to resolve a concrete and a
 * declared type together. Instance state is fixed at construction.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Linq;
// ReSharper disable ConvertIfStatementToSwitchStatement

namespace SolvaVex.Infrastructure.Roslyn.FindingTypes
{
    public class DebuggerTypeStringAnalyzer : IDebuggerTypeStringAnalyzer
    {
        private readonly SemanticModel _model;
        private readonly int _debuggerPosition;

        public DebuggerTypeStringAnalyzer(SemanticModel model, int debuggerPosition)
        {
            _model = model;
            _debuggerPosition = debuggerPosition;
        }

        public virtual TypeInfo GetTypeInfo(string typeInCSharp)
        {
            var parseTypeName = SyntaxFactory.ParseTypeName(typeInCSharp);

            // Binds the parsed name as if it were written at the debugger position, so the usings
            // and enclosing scopes in effect there apply.
            var typeInfo = _model.GetSpeculativeTypeInfo(_debuggerPosition, parseTypeName, SpeculativeBindingOption.BindAsTypeOrNamespace);

            // inner classes will be resolved via the semantic model
            if (typeInfo.Type.IsErrorType())
            {
                // A null name asks for every namespace and type in scope at the position.
                var lookupNamespacesAndTypes = _model.LookupNamespacesAndTypes(_debuggerPosition, name: null);

                // Metadata names join nested types with '+', e.g. Outer+Inner, so replacing it
                // with '.' lets the C# form Outer.Inner match. The first match wins.
                var fromInnerTypes = lookupNamespacesAndTypes.OfType<ITypeSymbol>()
                    .FirstOrDefault(t => t.GetFullyQualifiedMetadataName().Replace("+", ".") == typeInCSharp);

                if (fromInnerTypes != null && !fromInnerTypes.IsErrorType())
                {
                    return new TypeInfo
                    {
                        Symbol = fromInnerTypes,
                        Syntax = parseTypeName
                    };
                }
            }

            // This point is reached whether or not speculative binding succeeded, so a
            // metadata-name hit in the shared compilation takes precedence over the semantic
            // model's result.
            var fromCompilation = _compilationWithMscorlib.Value.GetTypeByMetadataName(typeInCSharp);

            if (fromCompilation != null)
            {
                return new TypeInfo
                {
                    Symbol = fromCompilation,
                    Syntax = SyntaxFactory.ParseTypeName(typeInCSharp)
                };
            }

            // Final fallback is the speculative result, which may be an error type when nothing
            // resolved.
            return new TypeInfo
            {
                Symbol = typeInfo.Type,
                Syntax = parseTypeName
            };
        }


        /// <summary>
        /// Resolves both strings. When the concrete string names a method as Type.Method, the
        /// concrete field is set to the declared TypeInfo, so both reference the same object.
        /// </summary>
        public DebugTypeInfo GetTypeInfo(string concreteType, string declaredType)
        {
            var typeInfo = new DebugTypeInfo(GetTypeInfo(concreteType), GetTypeInfo(declaredType));

                if (IsFullNameOfAMethod(concreteType))
#pragma warning disable 618
                    typeInfo.ConcreteType = typeInfo.DeclaredType;
#pragma warning restore 618

            return typeInfo;
        }

        private bool IsFullNameOfAMethod(string typeString)
        {
            // Splits at the last dot, so "Ns.Foo.Bar" gives class part "Ns.Foo" and member "Bar";
            // a string without a dot is never treated as a method name.
            var lastIndexOf = typeString.LastIndexOf('.');
            if (lastIndexOf == -1) return false;
            var classPart = typeString.Substring(0, lastIndexOf);
            var memberPart = typeString.Substring(lastIndexOf + 1);

            var containingClass = GetTypeInfo(classPart).Symbol;

            // Only the first member named memberPart is checked, and an unresolved class yields
            // null and therefore false.
            return containingClass?.GetMembers().FirstOrDefault(m => m.Name == memberPart) is IMethodSymbol;
        }

        /// <summary>
        /// Built on the first compilation fallback and shared by every instance; Lazy's default
        /// mode makes that creation thread-safe.
        /// </summary>
        static Lazy<Compilation> _compilationWithMscorlib = new Lazy<Compilation>(() => RoslynTypeExtensions.GetCompilationWithMscorlibAndSystemCore());

    }
}
