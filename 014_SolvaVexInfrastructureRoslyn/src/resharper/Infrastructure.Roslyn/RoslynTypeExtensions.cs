/*
 * Extension helpers over Roslyn type symbols that classify types (nullable, enum, primitive,
 * string, decimal, generic, enumerable), match symbols against reflection `Type` objects by
 * metadata name, and build fully qualified `global::` names and `TypeSyntax` for generated code.
 * Two lazily built values are shared: a list of `System.Linq.Enumerable` methods whose return type
 * is a generic `IEnumerable`, read from a small throwaway compilation, and one `SyntaxGenerator`
 * reused by `CreateMetadataOnlySyntaxTree`. That method turns a symbol and its base types' members
 * into a public partial class, renders it to text and re-parses it. Several helpers read Roslyn
 * implementation members through reflection or dynamic access.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using JetBrains.Annotations;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Editing;
using Microsoft.CodeAnalysis.Text;
using SolvaVex.Infrastructure.ExtensionMethods;
using ReflectionMagic;

namespace SolvaVex.Infrastructure.Roslyn
{
    public static class RoslynTypeExtensions
    {
        /// <summary>
        /// The references come from the assemblies that define `object` and `Enumerable` in the
        /// running process, so symbols resolved here describe the host runtime's framework rather
        /// than any project being analysed.
        /// </summary>
        public static CSharpCompilation GetCompilationWithMscorlibAndSystemCore()
        {
            // A minimal program with an empty `Main` gives the compilation one valid syntax tree;
            // only the referenced metadata is used afterwards.
            var source = "namespace n{ class c{static void Main(){}}}";
            var path = "";
            var st = SyntaxFactory.ParseSyntaxTree(source, path: path);
            var mscorlib = MetadataReference.CreateFromFile(typeof(object).Assembly.Location);
            var systemCore = MetadataReference.CreateFromFile(typeof(Enumerable).Assembly.Location);

            return CSharpCompilation.Create("temp__", new[] {st}, new[] {mscorlib, systemCore});
        }

        /// <summary>
        /// The listed symbols belong to the throwaway compilation, so a method from another
        /// compilation is matched through `_methodSymbolComparer` rather than default symbol
        /// equality.
        /// </summary>
        public static bool IsLinqMethodsThatReturnIEnumerable(this IMethodSymbol method)
        {
            return LinqMethodsThatReturnIEnumerable.Value.Contains(method, _methodSymbolComparer);
        }

        private static readonly MethodSymbolComparer _methodSymbolComparer = new MethodSymbolComparer();

        /// <summary>
        /// Built on the first `.Value` read and reused afterwards, so the throwaway compilation is
        /// created at most once per successful initialisation.
        /// </summary>
        public static Lazy<List<IMethodSymbol>> LinqMethodsThatReturnIEnumerable = new Lazy<List<IMethodSymbol>>(
            PopulateLinqMethodsThatReturnIEnumerable);

        /// <summary>
        /// A single C# generator over an ad hoc workspace, created on first use and shared by every
        /// `CreateMetadataOnlySyntaxTree` call.
        /// </summary>
        private static readonly Lazy<SyntaxGenerator> _generator = new Lazy<SyntaxGenerator>(
            () => SyntaxGenerator.GetGenerator(new AdhocWorkspace(), LanguageNames.CSharp));

        /// <summary>
        /// Keeps each `Enumerable` method whose return type is `IEnumerable&lt;T&gt;` or implements
        /// it. `Where`, `Select`, `OrderBy` (returning `IOrderedEnumerable&lt;T&gt;`) and `ToList`
        /// (returning `List&lt;T&gt;`) qualify, while `Count` and `First` do not.
        /// </summary>
        private static List<IMethodSymbol> PopulateLinqMethodsThatReturnIEnumerable()
        {
            return (((Compilation) GetCompilationWithMscorlibAndSystemCore())
                .GetTypeByMetadataName("System.Linq.Enumerable"))
                .GetMembers().ToList().OfType<IMethodSymbol>()
                .Where(symbol => symbol.ReturnType.IsOrImplementGenericIEnumerable())
                .ToList();
        }

        /// <summary>
        /// Recursive over type arguments at any depth. `List&lt;Dictionary&lt;int, T&gt;&gt;` is
        /// true because `T` is a type parameter, and `List&lt;int&gt;` is false. A non-named type
        /// such as an array gives false.
        /// </summary>
        public static bool IsUnboundGenericType(this ITypeSymbol symbol)
        {
            if (symbol.TypeKind == TypeKind.TypeParameter) return true;
            var ns = symbol as INamedTypeSymbol;
            if (ns == null)
                return false;

            return ns.TypeArguments.Any(IsUnboundGenericType);
        }

        public static bool IsNullableType([CanBeNull] this ITypeSymbol type)
        {
            // Comparing the original definition lets any constructed form such as `int?`
            // (`Nullable<int>`) match `Nullable<T>`.
            return type != null && type.OriginalDefinition.SpecialType == SpecialType.System_Nullable_T;
        }


        /// <summary>
        /// Returns null, not the type itself, when the input is not nullable. `int?` gives `int`.
        /// </summary>
        public static ITypeSymbol GetUnderlyingTypeIfNullable([CanBeNull] this ITypeSymbol type)
        {
            if (type == null || !type.IsNullableType())
                return null;

            return (type as INamedTypeSymbol).TypeArguments[0];
        }

        /// <summary>
        /// Returns the open definition rather than a type argument. `List&lt;int&gt;` gives
        /// `List&lt;T&gt;`; a non-generic type gives null.
        /// </summary>
        public static ITypeSymbol GetUnderlyingTypeIfGeneric([CanBeNull] this ITypeSymbol type)
        {
            if (type is INamedTypeSymbol namedType && namedType.IsGenericType)
                return namedType.OriginalDefinition;

            return null;
        }

        public static bool IsEnum([CanBeNull] this ITypeSymbol type)
        {
            return type != null && type.TypeKind == TypeKind.Enum;
        }

        public static bool IsNullableEnum([CanBeNull] this ITypeSymbol type)
        {
            return IsNullableType(type) && IsEnum(GetUnderlyingTypeIfNullable(type));
        }

        public static bool IsLazyType([CanBeNull]  this ITypeSymbol type)
        {
            // Checks by name only: a type named `Lazy` (`Name` omits generic arity, so `Lazy<T>`
            // qualifies) whose namespace is `System` directly under the global namespace.
            return type.ContainingNamespace != null && type.ContainingNamespace.ContainingNamespace != null &&
                   type.ContainingNamespace.ContainingNamespace.IsGlobalNamespace &&
                   type.ContainingNamespace.Name == "System" && type.Name == "Lazy";
        }

        public static bool IsOrImplementGenericIEnumerable([CanBeNull] this ITypeSymbol type)
        {
            // True for `IEnumerable<T>` itself or for any type with it among `AllInterfaces`.
            // `List<int>` and `string` (which implements `IEnumerable<char>`) pass, while a type
            // with only non-generic `IEnumerable` does not.
            if (type.OriginalDefinition.SpecialType == SpecialType.System_Collections_Generic_IEnumerable_T)
                return true;
            return type.AllInterfaces.Any(implemented =>
                implemented.OriginalDefinition.SpecialType == SpecialType.System_Collections_Generic_IEnumerable_T);
        }

        public static bool IsGenericIEnumerable([CanBeNull] this ITypeSymbol type)
        {
            // Only the interface itself counts here; implementing types return false.
            if (type.OriginalDefinition.SpecialType == SpecialType.System_Collections_Generic_IEnumerable_T)
                return true;
            return false;
        }

        public static bool IsIEnumerable([CanBeNull] this ITypeSymbol type)
        {
            // Matches only the non-generic `System.Collections.IEnumerable` itself, not types
            // implementing it.
            return type.OriginalDefinition.SpecialType == SpecialType.System_Collections_IEnumerable;
        }

        public static bool IsNumeric(this ITypeSymbol type)
        {
            return RoslynConsts.NumericTypes.Contains(type.OriginalDefinition.SpecialType);
        }

        [NotNull]
        public static IEnumerable<ITypeSymbol> GetInheritanceHierarchy([NotNull] this ITypeSymbol type)
        {
            // The do-while always yields the starting type before walking `BaseType` upward, so an
            // interface, whose `BaseType` is null, yields just itself. Nothing runs until the
            // sequence is enumerated.
            do
            {
                yield return type;
                type = type.BaseType;
            } while (type != null);
        }

        /// <summary>
        /// Resolves the element type. `IEnumerable&lt;T&gt;` itself gives `T`, and a type
        /// implementing exactly one constructed `IEnumerable&lt;X&gt;` gives `X` (`string` gives
        /// `char`). A type implementing two, such as both `IEnumerable&lt;int&gt;` and
        /// `IEnumerable&lt;string&gt;`, gives null as ambiguous, and so does one with no generic
        /// enumerable interface.
        /// </summary>
        public static ITypeSymbol GetTypesOfItemsInIEnumerable([CanBeNull] this ITypeSymbol symbol)
        {
            if (symbol is null)
            {
                return null;
            }

            if (symbol is INamedTypeSymbol namedType && namedType.IsGenericIEnumerable())
                return namedType.TypeArguments.First();

            var implemented = symbol.AllInterfaces.Where(i => i.IsGenericIEnumerable());
            var count = implemented.Count();
            if (count == 1)
                return implemented.First().TypeArguments.First();

            if (count > 1)
                return null;

            if (symbol.AllInterfaces.Any(i => i.IsIEnumerable()))
                return null;

            return null;
        }

        public static bool ImplementsInterface(this ITypeSymbol type, Type interfaceType)
        {
            if(type == null)
                return false;

            // Each interface is compared by name with `interfaceType.FullName`, not by symbol
            // identity.
            return type.AllInterfaces.Any(i => i.Is(interfaceType));
        }

        public static bool Is([CanBeNull] this ITypeSymbol type, Type testType)
        {
            // A text comparison of the metadata name with `Type.FullName`, so an open generic like
            // `List<T>` ("System.Collections.Generic.List`1") matches `typeof(List<>)`.
            // `typeof(List<int>)`, whose `FullName` carries type arguments, does not match.
            return type != null && GetFullyQualifiedMetadataName(type) == testType.FullName;
        }

        public static bool IsOrDerivesFrom([CanBeNull] this ITypeSymbol type, Type testType)
        {
            // Walks the class chain from the type itself to its root; implemented interfaces are
            // not considered.
            while (type != null)
            {
                if (type.Is(testType))
                    return true;
                type = type.BaseType;
            }

            return false;
        }

        public static bool IsOrDerivesFrom([CanBeNull] this ITypeSymbol type, ITypeSymbol testType)
        {
            while (type != null)
            {
                // Both sides go through the same name builder, so symbols from different
                // compilations with the same metadata name count as equal.
                if (GetFullyQualifiedMetadataName(type) == GetFullyQualifiedMetadataName(testType))
                    return true;
                type = type.BaseType;
            }

            return false;
        }

        /// <summary>
        /// Builds a reflection-style name: the dotted namespace, then containing types joined with
        /// '+', with `MetadataName` keeping arity suffixes. `Inner&lt;T&gt;` nested in `Outer` in
        /// namespace `A.B` gives "A.B.Outer+Inner`1".
        /// </summary>
        public static string GetFullyQualifiedMetadataName(this ITypeSymbol type)
        {
            var ns = type.ContainingNamespace;
            // A type in the global namespace gets no namespace prefix at all.
            var combinedNamespace = (ns != null && ns.IsGlobalNamespace) ? string.Empty : ns + ".";
            var typeName = string.Empty;
            var ct = type.ContainingType;
            while (ct != null)
            {
                // Containers are prepended while walking outward, so the outermost type ends up
                // first.
                typeName = ct.MetadataName + '+' + typeName;
                ct = ct.ContainingType;
            }

            return combinedNamespace + typeName + type.MetadataName;
        }

        /// <summary>The fully qualified name; a nullable value type written as its underlying type's name and '?' when asked.</summary>
        public static string GetFullyQualifiedNameWithGlobalPrefix([NotNull] this ITypeSymbol type, bool withQuestionMarkForNulableValueTypes, bool calculateGeneric = true)
        {
            // With the flag set, `int?` becomes "global::System.Int32?"; without it, the second
            // overload yields "global::System.Nullable<global::System.Int32>".
            return withQuestionMarkForNulableValueTypes && type.IsNullableType()
                ? ((INamedTypeSymbol)type).TypeArguments[0].GetFullyQualifiedNameWithGlobalPrefix(calculateGeneric) + "?"
                : type.GetFullyQualifiedNameWithGlobalPrefix(calculateGeneric);
        }

        /// <summary>
        /// Produces a C# source form rather than a metadata name. Nested types are joined with '.',
        /// `Name` carries no arity suffix, and for arrays the element type is named and the
        /// brackets are appended afterwards.
        /// </summary>
        public static string GetFullyQualifiedNameWithGlobalPrefix([NotNull] this ITypeSymbol type,
            bool calculateGeneric = true)
        {
            var arrayType = type as IArrayTypeSymbol;


            var elementType = (arrayType == null) ? type : arrayType.ElementType;

            var ns = elementType.ContainingNamespace;
            var combinedNamespace = (ns != null && ns.IsGlobalNamespace) ? string.Empty : ns + ".";
            var typeName = string.Empty;
            var ct = elementType.ContainingType;
            while (ct != null)
            {
                typeName = ct.Name + '.' + typeName;
                ct = ct.ContainingType;
            }

            var fullName = "global::" + combinedNamespace + typeName + elementType.Name;

            if (calculateGeneric)
            {
                if (elementType is INamedTypeSymbol namedType && namedType.IsGenericType)
                {
                    // Type arguments recurse with the default `calculateGeneric`, so nested
                    // generics expand fully. `Dictionary<string, List<int>>` gives
                    // "global::System.Collections.Generic.Dictionary<global::System.String,global::System.Collections.Generic.List<global::System.Int32>>".
                    fullName += $"<{string.Join(",", namedType.TypeArguments.Select(t => t.GetFullyQualifiedNameWithGlobalPrefix()))}>";
                }
            }

            if (arrayType != null)
            {
                string minimallyQualified = arrayType.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat);
                // Copies everything from the first '[' of the minimal display form, so `int[,]`
                // contributes "[,]" after the element type's full name.
                string arrayPart = minimallyQualified.Substring(minimallyQualified.IndexOf("[", StringComparison.OrdinalIgnoreCase));
                fullName = $"{fullName}{arrayPart}";
            }


            return fullName;
        }

        /// <summary>
        /// Throws `ArgumentException` unless the metadata name starts with "System.ValueTuple". It
        /// reads `TupleUnderlyingType` and its `TypeArguments` by reflection on the symbol's
        /// runtime class, so `(int a, string b)` becomes "(global::System.Int32,
        /// global::System.String)", dropping the element names.
        /// </summary>
        public static string GetValueTupleUnderlyingTypeFullyQualifiedNameWithGlobalPrefix([NotNull]this INamedTypeSymbol namedType)
        {
            if (!namedType.GetFullyQualifiedMetadataName().StartsWith("System.ValueTuple"))
                throw new ArgumentException("Must be a ValueTuple type");

            object underlyingType = namedType.GetType().GetProperty("TupleUnderlyingType").GetValue(namedType);

            var elementNames = (IEnumerable<ITypeSymbol>)underlyingType.GetType().GetProperty("TypeArguments").GetValue(underlyingType);
            string itemNames = string.Join(", ", elementNames.Select(t => t.GetFullyQualifiedNameWithGlobalPrefix()));

            string tupleName = $"({itemNames})";
            return tupleName;
        }

        public static bool HasAnyProperties(this ITypeSymbol s)
        {
            // `GetMembers` covers only members declared on this type, not inherited ones.
            return s.GetMembers().OfType<IPropertySymbol>().Any();
        }

        public static bool IsStringOrPrimitiveOrEnum(this ITypeSymbol type)
        {
            // The second check admits nullable primitives and enums. When the type is not
            // nullable, the null underlying type is rejected by the null check in
            // `IsPrimitiveOrEnum`.
            return type.IsPrimitiveOrEnum() || type.GetUnderlyingTypeIfNullable().IsPrimitiveOrEnum() || type.IsString();
        }

        public static bool IsStringOrPrimitiveOrEnumOrDecimal([CanBeNull] this ITypeSymbol type)
        {
            return type.IsStringOrPrimitiveOrEnum() || type.IsDecimal();
        }

        public static bool IsStringOrPrimitiveOrDecimal([CanBeNull] this ITypeSymbol type)
        {
            // Unlike the variants above, this one does not accept enums or nullable forms.
            return type.IsPrimitive() || type.IsString() || type.IsDecimal();
        }

        public static bool IsDecimal(this ITypeSymbol type)
        {
            return type != null && type.SpecialType == SpecialType.System_Decimal;
        }

        public static bool IsString(this ITypeSymbol type)
        {
            return type != null && type.SpecialType == SpecialType.System_String;
        }

        public static bool IsPrimitiveOrEnum([CanBeNull] this ITypeSymbol type)
        {
            // Membership in `RoslynConsts.PrimitiveTypes` decides what counts as primitive.
            return type != null && (type.IsEnum() || type.SpecialType.In(RoslynConsts.PrimitiveTypes));
        }

        public static bool IsPrimitive([CanBeNull] this ITypeSymbol type)
        {
            return type != null && type.SpecialType.In(RoslynConsts.PrimitiveTypes);
        }

        public static bool IsInstantiableReferenceType([CanBeNull] this ITypeSymbol type)
        {
            // Only `IsStatic` and the class kind are checked, so abstract classes still pass.
            return type != null && !type.IsStatic && type.TypeKind == TypeKind.Class;
        }

        public static bool HasOrInheritsAttribute<TAttribute>([CanBeNull] this ITypeSymbol symbol)
            where TAttribute : Attribute
        {
            // Checks the type and each base class, but not interfaces. The `== true` turns a null
            // symbol into false.
            return symbol?.GetInheritanceHierarchy().Any(t => t.HasAttribute<TAttribute>()) == true;
        }

        public static bool HasAttribute<TAttribute>([CanBeNull] this ISymbol symbol) where TAttribute : Attribute
        {
            // The attribute class is matched by name with `typeof(TAttribute)`, so subclasses of
            // `TAttribute` do not count.
            return symbol?.GetAttributes().Any(a => a.AttributeClass.Is(typeof(TAttribute))) == true;
        }

        public static bool IsComType([CanBeNull] this ITypeSymbol type)
        {
            if (type == null)
                return false;

            // `IsComImport` is looked up as a non-public instance property on the symbol's runtime
            // class. If that class has no such property, the result is false.
            PropertyInfo isComImportProperty = type.GetType().GetProperty("IsComImport", BindingFlags.Instance | BindingFlags.NonPublic);
            return isComImportProperty != null && (bool)isComImportProperty.GetValue(type);
        }

        /// <summary>
        /// Emits `public partial class` with the type's name and base type inside its namespace,
        /// holding declarations for the members of the type and all its base types that pass
        /// `filter`. Member kinds the generator helpers cannot handle are dropped. The result is
        /// rendered to text and parsed again, so the returned tree stands alone with no file path.
        /// </summary>
        public static SyntaxTree CreateMetadataOnlySyntaxTree([NotNull] this ITypeSymbol type,
            Func<ISymbol, bool> filter)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            var namespaceName = type.ContainingNamespace.ToString();

            SyntaxGenerator generator = _generator.Value;

            var namespaceNode = (SyntaxNode) generator.NamespaceDeclaration(namespaceName);
            var classNode = generator.ClassDeclaration(type.Name);
            classNode = generator.AddBaseType(classNode, generator.TypeExpression(type.BaseType));
            // Replaces whatever modifiers the generator produced with exactly `public partial`;
            // the cast relies on the C# generator returning a class declaration node.
            classNode = ((ClassDeclarationSyntax) classNode).WithModifiers(
                SyntaxFactory.TokenList(SyntaxFactory.Token(SyntaxKind.PublicKeyword),
                    SyntaxFactory.Token(SyntaxKind.PartialKeyword)));

            // The list includes members from every class in the chain, down to `object`'s own
            // members, before `filter` is applied.
            var allMembers = type.GetInheritanceHierarchy().SelectMany(t1 => t1.GetMembers()).ToList();
            var filtered = allMembers.Where(filter).ToList();

            classNode = generator.AddMembers(classNode,
                filtered
                    .Select(
                        memberSymbol => GenerateSyntaxNodeFromSymbol(memberSymbol, generator))
                    .WhereNotNull());
            namespaceNode = generator.AddMembers(namespaceNode, classNode);
            // Normalising with four-space indentation before `ToString` gives readable source text
            // for the re-parse.
            var allCode = ((SyntaxNode) namespaceNode).NormalizeWhitespace("    ").ToString();

            return SyntaxFactory.ParseSyntaxTree(allCode);
        }

        public static bool AppearsInList([NotNull] this ISymbol symbol,
            [CanBeNull] IEnumerable<ISymbol> allExistingSymbols)
        {
            // Symbols are compared by their display strings, so two symbols from different
            // compilations match when they render identically.
            return allExistingSymbols.Any(s => s.ToDisplayString().Equals(symbol.ToDisplayString()));
        }

        private static SyntaxNode GenerateSyntaxNodeFromSymbol(ISymbol memberSymbol, SyntaxGenerator generator)
        {
            // Properties, methods, events and fields get a node; any other member kind, such as
            // nested types, gives null for the caller to drop.
            return new SwitchOnType<ISymbol, SyntaxNode>(memberSymbol)
                .Case<IPropertySymbol>(property => CreatePropertyNode(property, generator))
                .Case<IMethodSymbol>(method => CreateMethodNode(method, generator))
                .Case<IEventSymbol>(@event => CreateEventNode(@event, generator))
                .Case<IFieldSymbol>(@field => CreateFieldNode(@field, generator))
                .Default(n => null);
        }

        private static SyntaxNode CreateFieldNode(IFieldSymbol field, SyntaxGenerator generator)
        {
            // Fields not referenceable by name, such as compiler-generated backing fields, are
            // skipped.
            if (!field.CanBeReferencedByName)
                return null;
            return generator.FieldDeclaration(field);
        }

        private static SyntaxNode CreateEventNode(IEventSymbol @event, SyntaxGenerator generator)
        {
            return generator.EventDeclaration(@event);
        }

        private static SyntaxNode CreateMethodNode(IMethodSymbol method, SyntaxGenerator generator)
        {
            // Only ordinary methods, raise accessors and instance constructors produce
            // declarations. Property and event accessors, operators and static constructors give
            // null.
            if (method.MethodKind == MethodKind.Ordinary || method.MethodKind == MethodKind.EventRaise)
            {
                return generator.MethodDeclaration(method);
            }

            if (method.MethodKind == MethodKind.Constructor)
            {
                return generator.ConstructorDeclaration(method);
            }

            return null;
        }

        private static SyntaxNode CreatePropertyNode(IPropertySymbol property, SyntaxGenerator generator)
        {
            // Implicitly declared properties produce no declaration.
            if (property.IsImplicitlyDeclared)
                return null;

            if (!property.IsIndexer)
                return generator.PropertyDeclaration(property);

            return generator.IndexerDeclaration(property);
        }

        public static bool HasToStringOverride(this ITypeSymbol type)
        {
            // Looks for a parameterless `ToString` marked `override` on the type or any base
            // class. `object`'s own `ToString` is virtual rather than an override, so it never
            // counts.
            return type?.GetInheritanceHierarchy().Any(t =>
                t.GetMembers("ToString").OfType<IMethodSymbol>()
                    .Any(m => m.IsOverride && m.Parameters.IsEmpty)) == true;
        }

        /// <summary>
        /// Gets syntax for referring to SymbolType
        /// </summary>
        public static TypeSyntax GetTypeSyntax(this ITypeSymbol type)
        {
            // For arrays, the element type is named through its fully qualified form, and rank
            // specifiers are added according to `Rank`.
            if (type is IArrayTypeSymbol arrayType)
            {
                var rankSpecifiers = SyntaxFactory.List<ArrayRankSpecifierSyntax>();
                for (int i = 0; i < arrayType.Rank; i++)
                {
                    rankSpecifiers = rankSpecifiers.Add(SyntaxFactory.ArrayRankSpecifier());
                }

                return SyntaxFactory.ArrayType(
                    SyntaxFactory.ParseTypeName(arrayType.ElementType.GetFullyQualifiedNameWithGlobalPrefix()),
                    rankSpecifiers);
            }

            // Type parameters have no namespace, so they are written by bare name, such as `T`.
            if (type is ITypeParameterSymbol)
            {
                return SyntaxFactory.IdentifierName(type.Name);
            }

            // All other types are parsed from the fully qualified name, so generic arguments come
            // along in the text.
            return SyntaxFactory.ParseTypeName(type.GetFullyQualifiedNameWithGlobalPrefix());
        }


        /// <summary>
        /// Builds `object&lt;...&gt;` with one type argument per property of the anonymous type's
        /// original definition, read through dynamic access. A property of anonymous type recurses,
        /// a type with type arguments goes through `GetGenericTypeName`, and anything else is
        /// parsed from "global::" plus its reflectively read `FullName`.
        /// </summary>
        public static GenericNameSyntax GetAnonymousTypeName(this INamedTypeSymbol genricType)
        {
            var typesToReturn = default(SeparatedSyntaxList<TypeSyntax>);
            dynamic properties = genricType.OriginalDefinition.AsDynamic().Properties;
            ((IEnumerable<dynamic>) properties.RealObject).ForEach(i =>
            {
                // `Type`, `TypeArguments` and `FullName` are read by reflection because the items
                // come from dynamic access rather than the public symbol interfaces.
                var iType = i.GetType().GetProperty("Type").GetValue(i);
                var itype = iType as INamedTypeSymbol;

                if (itype != null && itype.IsAnonymousType)
                {
                    typesToReturn = typesToReturn.Add(GetAnonymousTypeName(itype));
                    return;
                }

                var typeArguments = (IEnumerable<ITypeSymbol>) iType.GetType().GetProperty("TypeArguments").GetValue(iType);
                if (typeArguments.Any())
                {
                    typesToReturn = typesToReturn.Add(itype.GetGenericTypeName());
                    return;
                }

                string i1 = "global::" + (string) iType.GetType().GetProperty("FullName").GetValue(iType);
                typesToReturn = typesToReturn.Add(SyntaxFactory.ParseTypeName(i1));
            });


            return SyntaxFactory.GenericName(
                SyntaxFactory.Identifier("object"),
                SyntaxFactory.TypeArgumentList(typesToReturn));
        }

        /// <summary>
        /// Each type argument is handled by shape: non-generic or non-named arguments go through
        /// `GetTypeSyntax`, anonymous ones through `GetAnonymousTypeName`, and generic ones
        /// recurse. `Dictionary&lt;string, List&lt;int&gt;&gt;` yields the identifier
        /// "global::System.Collections.Generic.Dictionary" with arguments for `String` and a nested
        /// generic name for `List`.
        /// </summary>
        public static GenericNameSyntax GetGenericTypeName(this INamedTypeSymbol genricType)
        {
            var typesToReturn = default(SeparatedSyntaxList<TypeSyntax>);
            foreach (var argument in genricType.TypeArguments)
            {
                var namedTypeArgument = argument as INamedTypeSymbol;
                typesToReturn = (namedTypeArgument == null || !namedTypeArgument.TypeArguments.Any())
                    ? typesToReturn.Add(argument.GetTypeSyntax())
                    : typesToReturn.Add(namedTypeArgument.IsAnonymousType
                        ? namedTypeArgument.GetAnonymousTypeName()
                        : namedTypeArgument.GetGenericTypeName());
            }

            return SyntaxFactory.GenericName(
                SyntaxFactory.Identifier(genricType.GetFullyQualifiedNameWithGlobalPrefix(calculateGeneric: false)),
                SyntaxFactory.TypeArgumentList(typesToReturn));
        }

        public static bool IsNullablePrimitive(this ITypeSymbol type)
        {
            // Null for non-nullable input, so only `Nullable<T>` over a listed primitive passes;
            // `int?` gives true.
            var underlyingIfNullable = type.GetUnderlyingTypeIfNullable();
            return underlyingIfNullable != null && underlyingIfNullable.SpecialType.In(RoslynConsts.PrimitiveTypes);
        }

        public static bool IsStringOrPrimitive(this ITypeSymbol type)
        {
            // `string` is matched by metadata name against "System.String".
            return type.Is(typeof(string)) || type.IsPrimitive() || type.IsNullablePrimitive();
        }

        public static bool IsStringOrPrimitiveOrDecimalOrEnum([CanBeNull] this ITypeSymbol type)
        {
            // Accepts plain or nullable primitives and enums, strings and `decimal`, but not
            // nullable `decimal`.
            return type.IsStringOrPrimitive() || type.IsEnum() || type.IsNullableEnum() || type.IsDecimal();
        }
    }
}
