/*
 * Builds C# source text that recreates a debugger value: a `new` expression whose object,
 * collection or dictionary initializer holds the value's members, built recursively.
 * ExportToCSharp calls CreateObjectCreationSyntaxFromValue, which gets the creation shell from
 * CreateArrayOrObjectCreationSyntax and the initializer entries from CreateInitializersList.
 * CreateInitializersList filters members through MemberShouldBeWritten and the visibility flags,
 * then turns each into syntax with CreateCreationSyntaxForMember, which produces literals, `{ key,
 * value }` pairs, or recurses back into CreateObjectCreationSyntaxFromValue. DateTime,
 * DateTimeOffset, TimeSpan and Guid get constructor or Parse arguments instead of initializers.
 * The finished expression is placed in a throwaway class by WrapInCompilation and formatted with
 * Roslyn's Formatter using the Options list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Formatting;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Shared.Utilities;
using Microsoft.CodeAnalysis.Formatting;
using Microsoft.CodeAnalysis.FindSymbols;
using Microsoft.CodeAnalysis.Options;
using INamespaceOrTypeSymbol = Microsoft.CodeAnalysis.INamespaceOrTypeSymbol;
using IPropertySymbol = Microsoft.CodeAnalysis.IPropertySymbol;
using TypeKind = Microsoft.CodeAnalysis.TypeKind;
using ISymbolExtensions = Microsoft.CodeAnalysis.Shared.Extensions.ISymbolExtensions;

using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.Infrastructure.Roslyn;
using System.Linq;
using DebuggerShared;
using DebuggerShared.Extension_Methods;
using JetBrains.Annotations;

#pragma warning disable 162

namespace SolvaVex.DebuggerSharedPro.Commands.Export
{
    public class CSharpExporter
    {
        /// <summary>
        /// The four visibility flags are read from the settings once, when the exporter is
        /// constructed, so a later settings change only affects exporters created afterwards;
        /// MemberAccessibilityIsCompatible maps each symbol visibility to one of them.
        /// </summary>
        private readonly bool _shouldShowPrivates = global::DebuggerShared.BugAidSettings.Default.ShowingPrivates;
        private readonly bool _shouldShowInternals = global::DebuggerShared.BugAidSettings.Default.ShowingInternals;
        private readonly bool _shouldShowFullyQualifiedTypeNames = global::DebuggerShared.BugAidSettings.Default.ShowingFullyQualified;
        private readonly bool _shouldShowProtected = global::DebuggerShared.BugAidSettings.Default.ShowingProtected;

        /// <summary>
        /// Read in this order as int constructor arguments by CreateArgumentListFromMembersNames,
        /// so the order must match a DateTime constructor: Year, Month, Day, Hour, Minute, Second,
        /// Millisecond gives seven ints.
        /// </summary>
        public static List<string> DateTimeMembers = new List<string>() { "Year", "Month", "Day", "Hour", "Minute", "Second", "Millisecond" };
        /// <summary>
        /// Same idea for TimeSpan: five ints in the order Days, Hours, Minutes, Seconds,
        /// Milliseconds, matching the five-argument TimeSpan constructor.
        /// </summary>
        public static List<string> TimeSpanMembers = new List<string>() { "Days", "Hours", "Minutes", "Seconds", "Milliseconds" };
        /// <summary>
        /// FormatNode resets each of these options to its default value before overriding three of
        /// them; options not in this list keep whatever value the new workspace starts with.
        /// </summary>
        public static List<Option<bool>> Options = new List<Option<bool>>()
        {
            CSharpFormattingOptions.NewLineForClausesInQuery,
            CSharpFormattingOptions.NewLineForMembersInAnonymousTypes,
            CSharpFormattingOptions.NewLineForMembersInObjectInit,
            CSharpFormattingOptions.NewLineForFinally,
            CSharpFormattingOptions.NewLineForCatch,
            CSharpFormattingOptions.NewLineForElse,
            CSharpFormattingOptions.NewLinesForBracesInLambdaExpressionBody,
            CSharpFormattingOptions.NewLinesForBracesInObjectCollectionArrayInitializers,
            CSharpFormattingOptions.NewLinesForBracesInAnonymousTypes,
            CSharpFormattingOptions.NewLinesForBracesInControlBlocks,
            CSharpFormattingOptions.NewLinesForBracesInAnonymousMethods,
            CSharpFormattingOptions.NewLinesForBracesInMethods,
            CSharpFormattingOptions.NewLinesForBracesInTypes,
            CSharpFormattingOptions.WrappingKeepStatementsOnSingleLine,
            CSharpFormattingOptions.IndentSwitchCaseSection,
            CSharpFormattingOptions.IndentSwitchSection,
            CSharpFormattingOptions.IndentBlock,
            CSharpFormattingOptions.IndentBraces,
            CSharpFormattingOptions.SpaceWithinMethodDeclarationParenthesis,
            CSharpFormattingOptions.SpaceBetweenEmptyMethodDeclarationParentheses,
            CSharpFormattingOptions.SpaceAfterMethodCallName,
            CSharpFormattingOptions.SpaceWithinMethodCallParentheses,
            CSharpFormattingOptions.SpaceBetweenEmptyMethodCallParentheses,
            CSharpFormattingOptions.SpaceAfterControlFlowStatementKeyword,
            CSharpFormattingOptions.SpaceWithinExpressionParentheses,
            CSharpFormattingOptions.SpaceWithinCastParentheses,
            CSharpFormattingOptions.SpaceWithinOtherParentheses,
            CSharpFormattingOptions.SpaceAfterCast,
            CSharpFormattingOptions.SpacesIgnoreAroundVariableDeclaration,
            CSharpFormattingOptions.SpaceBeforeOpenSquareBracket,
            CSharpFormattingOptions.SpaceBetweenEmptySquareBrackets,
            CSharpFormattingOptions.SpaceWithinSquareBrackets,
            CSharpFormattingOptions.SpaceAfterColonInBaseTypeDeclaration,
            CSharpFormattingOptions.SpaceAfterComma,
            CSharpFormattingOptions.SpaceAfterDot,
            CSharpFormattingOptions.SpaceAfterSemicolonsInForStatement,
            CSharpFormattingOptions.SpaceBeforeColonInBaseTypeDeclaration,
            CSharpFormattingOptions.SpaceBeforeComma,
            CSharpFormattingOptions.SpaceBeforeDot,
            CSharpFormattingOptions.SpaceBeforeSemicolonsInForStatement
        };

        /// <summary>
        /// Assigned at the start of every ExportToCSharp call and read by CreateInitializersList
        /// for cancellation; when null, no cancellation check is made.
        /// </summary>
        private ExportProgressReport _progressReport;


        /// <summary>
        /// A root that is a collection or method iterator is passed with isCollectionElement true,
        /// and a dictionary with isDictionary true, so its members are written as bare elements
        /// instead of `Name = value` assignments. Exceptions that reach this level are turned into
        /// the returned text instead of being thrown.
        /// </summary>
        public string ExportToCSharp(global::DebuggerShared.DebugValue value, ExportProgressReport progressReport = null)
        {
            try
            {
                _progressReport = progressReport;

                // The root has no parent, so null is passed; the value itself acts as parent for
                // its own members in CreateInitializersList.
                var objectCreation = WrapInCompilation(CreateObjectCreationSyntaxFromValue(null, value, value.IsCollection() || value.IsMethodIterator(), value.IsIDictionary()));

                // ToFullString keeps trivia, including the newline leading trivia added to each
                // initializer entry.
                return FormatNode(objectCreation).ToFullString();
            }
            catch (Exception e)
            {
                return $"An error occured while exporting to C#:{Environment.NewLine}{e}";
            }
        }

        /// <summary>
        /// Bool is decided by the actual value because true and false are separate literal kinds;
        /// the unboxing cast needs PrimitiveValue to hold a bool. Types outside string, numeric,
        /// char and bool give None.
        /// </summary>
        private SyntaxKind GetLiteralKindOfValue(IDataValue value, ITypeSymbol concreteType)
        {
            if (concreteType.Is(typeof(string)))
                return SyntaxKind.StringLiteralExpression;
            if (concreteType.IsNumeric())
                return SyntaxKind.NumericLiteralExpression;
            if (concreteType.Is(typeof(char)))
                return SyntaxKind.CharacterLiteralExpression;
            if (concreteType.Is(typeof(bool)))
            {
                if ((bool)value.PrimitiveValue)
                    return SyntaxKind.TrueLiteralExpression;
                return SyntaxKind.FalseLiteralExpression;
            }
            return SyntaxKind.None;
        }

        private ExpressionSyntax CreateSimpleLiteralCreationSyntax(IDataValue member, ITypeSymbol memberConcreteType)
        {
            var kind = GetLiteralKindOfValue(member, memberConcreteType);
            // Enums, and nullable enums, are produced by parsing member.ToString() as an
            // expression, so the output is whatever that text parses to.
            if (memberConcreteType.IsEnum() || memberConcreteType.IsNullableEnum())
                    return SyntaxFactory.ParseExpression(member.ToString());
            // A type that got no literal kind is written as an identifier made from its
            // invariant-culture text, not as a literal.
            if (kind == SyntaxKind.None)
                return SyntaxFactory.IdentifierName(Convert.ToString(member.PrimitiveValue, CultureInfo.InvariantCulture));
            if (kind == SyntaxKind.TrueLiteralExpression || kind == SyntaxKind.FalseLiteralExpression)
                return SyntaxFactory.LiteralExpression(kind);
            // Dispatch is on the runtime type of the boxed value, while kind comes from the
            // concrete type. Long, double and float go to helpers; anything not listed, such as a
            // string, falls to Default and becomes a string literal of its ToString text, which
            // SyntaxFactory.Literal quotes and escapes.
            return new SwitchOnType<object, ExpressionSyntax>(member.PrimitiveValue)
                .Case<char>(m => SyntaxFactory.LiteralExpression(kind, SyntaxFactory.Literal(m)))
                .Case<byte>(m => SyntaxFactory.LiteralExpression(kind, SyntaxFactory.Literal(m)))
                .Case<sbyte>(m => SyntaxFactory.LiteralExpression(kind, SyntaxFactory.Literal(m)))
                .Case<short>(m => SyntaxFactory.LiteralExpression(kind, SyntaxFactory.Literal(m)))
                .Case<ushort>(m => SyntaxFactory.LiteralExpression(kind, SyntaxFactory.Literal(m)))
                .Case<int>(m => SyntaxFactory.LiteralExpression(kind, SyntaxFactory.Literal(m)))
                .Case<uint>(m => SyntaxFactory.LiteralExpression(kind, SyntaxFactory.Literal(m)))
                .Case<ulong>(m => SyntaxFactory.LiteralExpression(kind, SyntaxFactory.Literal(m)))
                .Case<decimal>(m => SyntaxFactory.LiteralExpression(kind, SyntaxFactory.Literal(m)))
                .Case<long>(GetCreationForLong)
                .Case<double>(GetCreationForDouble)
                .Case<float>(GetCreationForFloat)
                .Default(m => SyntaxFactory.LiteralExpression(kind, SyntaxFactory.Literal(m.ToString())));
        }

        /// <summary>
        /// A long inside the int range is written as an int literal so it carries no L suffix: 5L
        /// becomes `5`, while 3000000000 keeps the long literal form.
        /// </summary>
        private ExpressionSyntax GetCreationForLong(long primitiveValue)
        {
            if (primitiveValue > int.MaxValue || primitiveValue < int.MinValue)
                return SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression, SyntaxFactory.Literal(primitiveValue));
            return SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression, SyntaxFactory.Literal((int) primitiveValue));
        }

        /// <summary>
        /// NaN and the infinities have no literal form, so they become member accesses such as
        /// `double.NaN`.
        /// </summary>
        private ExpressionSyntax GetCreationForDouble(double primitiveValue)
        {
            if (double.IsNaN(primitiveValue))
                return CreateSimpleMemberAccess("double", nameof(Double.NaN));
            if (double.IsPositiveInfinity(primitiveValue))
                return CreateSimpleMemberAccess("double", nameof(Double.PositiveInfinity));
            if (double.IsNegativeInfinity(primitiveValue))
                return CreateSimpleMemberAccess("double", nameof(Double.NegativeInfinity));
            return SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression, SyntaxFactory.Literal(primitiveValue));
        }

        /// <summary>
        /// The float widens to double for these checks, and widening keeps NaN and infinities, so
        /// they become `float.NaN` and the like.
        /// </summary>
        private ExpressionSyntax GetCreationForFloat(float primitiveValue)
        {
            if (double.IsNaN(primitiveValue))
                return CreateSimpleMemberAccess("float", nameof(Single.NaN));
            if (double.IsPositiveInfinity(primitiveValue))
                return CreateSimpleMemberAccess("float", nameof(Single.PositiveInfinity));
            if (double.IsNegativeInfinity(primitiveValue))
                return CreateSimpleMemberAccess("float", nameof(Single.NegativeInfinity));
            return SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression, SyntaxFactory.Literal(primitiveValue));
        }

        /// <summary>
        /// The type is parsed as a type name so both keywords such as "double" and names such as
        /// "CultureInfo" work.
        /// </summary>
        private MemberAccessExpressionSyntax CreateSimpleMemberAccess(string type, string member)
        {
            return SyntaxFactory.MemberAccessExpression(SyntaxKind.SimpleMemberAccessExpression, SyntaxFactory.ParseTypeName(type), SyntaxFactory.IdentifierName(member));
        }

        /// <summary>
        /// A KeyValuePair or DictionaryEntry becomes a complex element initializer `{ key, value
        /// }`, the form a collection initializer passes to Add(key, value). Key and Value go
        /// through CreateCreationSyntaxForMember with the pair as their parent.
        /// </summary>
        private ExpressionSyntax CreateDictionaryInitializerFromKeyValuePair(IDataValue member)
        {
            return SyntaxFactory.InitializerExpression(
                SyntaxKind.ComplexElementInitializerExpression,
                SyntaxFactory.SeparatedList<ExpressionSyntax>(new SyntaxNodeOrToken[]
                {
                    CreateCreationSyntaxForMember(member, member.GetMemberForComparison("Key")),
                    SyntaxFactory.Token(SyntaxKind.CommaToken),
                    CreateCreationSyntaxForMember(member, member.GetMemberForComparison("Value"))
                }));
        }

        [CanBeNull]
        private ExpressionSyntax CreateCreationSyntaxForMember(IDataValue value, IDataValue member)
        {
            if (member.IsNull) return SyntaxFactory.LiteralExpression(SyntaxKind.NullLiteralExpression);

            var memberConcreteType = member.GetConcreteType().GetUnderlyingTypeIfNullable() ?? member.GetConcreteType();
            if (memberConcreteType.IsErrorType())
                return null;

            if (memberConcreteType.IsStringOrPrimitiveOrEnum())
                return CreateSimpleLiteralCreationSyntax(member, memberConcreteType);

            if (IsKeyValuePairObject(value, member))
                return CreateDictionaryInitializerFromKeyValuePair(member);

            return CreateObjectCreationSyntaxFromValue(value, member, member.IsCollection() || member.IsMethodIterator(), member.IsIDictionary());
        }

        /// <summary>
        /// Pair detection needs both the parent's declared type to be a dictionary, generic or
        /// non-generic, and the member's declared type to match; a KeyValuePair stored in a List is
        /// written as an ordinary object creation.
        /// </summary>
        private static bool IsKeyValuePairObject(IDataValue value, IDataValue member)
        {
            return value.GetDeclaredType().ImplementsInterface(typeof(IDictionary<,>)) && member.GetDeclaredType().Is(typeof(KeyValuePair<,>)) ||
                   value.GetDeclaredType().ImplementsInterface(typeof(IDictionary)) && member.GetDeclaredType().Is(typeof(DictionaryEntry));
        }

        /// <summary>
        /// Checked in order: members with no concrete type are dropped unless anonymous, every
        /// member of an anonymous parent is written, then setter or field visibility must pass, and
        /// members of DateTime, DateTimeOffset, TimeSpan and Guid are never written because those
        /// types are rebuilt from constructor arguments in CreateArrayOrObjectCreationSyntax.
        /// </summary>
        private bool MemberShouldBeWritten(IDataValue parent, IDataValue member, ITypeSymbol memberConcreteType)
        {
            var parentConcreteType = parent.GetConcreteType().GetUnderlyingTypeIfNullable() ?? parent.GetConcreteType();
            if (memberConcreteType == null && ! member.IsInstanceOfAnonymousType)
                return false;
            if (parent.IsInstanceOfAnonymousType)
                return true;
            if (!MemberAccessibilityIsCompatible(parentConcreteType, member))
                return false;
            if (parentConcreteType.Is(typeof(DateTime)) || parentConcreteType.Is(typeof(DateTimeOffset)) || parentConcreteType.Is(typeof(TimeSpan)) || parentConcreteType.Is(typeof(Guid))) return false;
            return true;
        }

        /// <summary>
        /// Produces one of three shells: an empty anonymous `new { }` filled later, an implicit
        /// `new[] { }` for method iterators, or a named array or object creation.
        /// </summary>
        private ExpressionSyntax CreateArrayOrObjectCreationSyntax(ITypeSymbol concreteType, IDataValue value, bool isArray)
        {
            ExpressionSyntax objectCreation;
            if (value.IsInstanceOfAnonymousType)
            {
                objectCreation = SyntaxFactory.AnonymousObjectCreationExpression(new SeparatedSyntaxList<AnonymousObjectMemberDeclaratorSyntax>());
            }
            else if (value.IsMethodIterator())
            {
                objectCreation = SyntaxFactory.ImplicitArrayCreationExpression(SyntaxFactory.InitializerExpression(SyntaxKind.ArrayInitializerExpression));
            }
            else
            {
                // The debugger's type reference string is used when fully qualified names are
                // requested or the type could not be resolved; otherwise the minimally qualified
                // display name is used.
                var typeName = _shouldShowFullyQualifiedTypeNames || concreteType == null ? value.ConcreteTypeReference : concreteType.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat);
                if (isArray)
                {
                    objectCreation = SyntaxFactory.ArrayCreationExpression(SyntaxFactory.ArrayType(SyntaxFactory.ParseTypeName(typeName)));
                }
                else
                {
                    // The trailing `?` is trimmed so a nullable struct is created through its
                    // underlying type name.
                    objectCreation = (ObjectCreationExpressionSyntax) SyntaxFactory.ObjectCreationExpression(SyntaxFactory.ParseTypeName(typeName.TrimEnd('?')));
                    // Unwrapping Nullable lets a `DateTime?` value still match the DateTime case
                    // below.
                    var concreteType1 = value.GetConcreteType().GetUnderlyingTypeIfNullable() ?? value.GetConcreteType();
                    // These four types return an expression carrying arguments; every other type
                    // returns the plain shell, which the caller later completes with an
                    // initializer or `()`.
                    var returnValue = new global::DebuggerShared.Extension_Methods.DotNet_Extensions.SwitchOnITypeSymbolConcreteType<ExpressionSyntax>(concreteType1)
                        .Case<DateTime>(_ => CreateDateTimeCreation((ObjectCreationExpressionSyntax) objectCreation, value))
                        .Case<DateTimeOffset>(_ => GetDateTimeOffsetCreation((ObjectCreationExpressionSyntax) objectCreation, value))
                        .Case<TimeSpan>(_ => CreateArgumentListFromMembersNames((ObjectCreationExpressionSyntax) objectCreation, value, TimeSpanMembers))
                        .Case<Guid>(_ => AddArgumentListOfGuid((ObjectCreationExpressionSyntax) objectCreation, value))
                        .Default(_ => objectCreation);

                    return returnValue;
                }
            }
            return objectCreation;
        }

        private ObjectCreationExpressionSyntax AddArgumentListOfGuid(ObjectCreationExpressionSyntax objectCreationExpressionSyntax, IDataValue v)
        {
            // A Guid is rebuilt as `new Guid("...")` from the value's string form.
            return objectCreationExpressionSyntax.AddArgumentListArguments(SyntaxFactory.Argument(SyntaxFactory.LiteralExpression(SyntaxKind.StringLiteralExpression, SyntaxFactory.Literal(v.ToString()))));
        }

        /// <summary>
        /// Each name is looked up among the value's members by display name and skipped when
        /// absent; the cast to int needs the boxed value to be an int. The built list replaces any
        /// argument list already on the creation.
        /// </summary>
        private ObjectCreationExpressionSyntax CreateArgumentListFromMembersNames(ObjectCreationExpressionSyntax creation, IDataValue value, IEnumerable<string> membersNames)
        {
            ArgumentListSyntax argumentList = SyntaxFactory.ArgumentList();
            foreach (var memberName in membersNames)
            {
                var member = value.DataMembers.FirstOrDefault(m => m.DisplayName == memberName);
                if (member == null) continue;
                var arg = SyntaxFactory.Argument(SyntaxFactory.LiteralExpression(SyntaxKind.NumericLiteralExpression, SyntaxFactory.Literal((int) member.PrimitiveValue)));
                argumentList = argumentList.AddArguments(arg);
            }
            return creation.WithArgumentList(argumentList);
        }

        /// <summary>
        /// A DateTime is emitted as `DateTime.Parse("&lt;text&gt;", CultureInfo.InvariantCulture)`
        /// using the value's ToString text; the passed creation is not part of the result.
        /// </summary>
        private ExpressionSyntax CreateDateTimeCreation(ObjectCreationExpressionSyntax creation, IDataValue value)
        {
            var dateTimeArgsList = SyntaxFactory.ArgumentList().AddArguments(SyntaxFactory.Argument(SyntaxFactory.LiteralExpression(SyntaxKind.StringLiteralExpression, SyntaxFactory.Literal(value.ToString())))).AddArguments(SyntaxFactory.Argument(CreateSimpleMemberAccess(nameof(CultureInfo), nameof(CultureInfo.InvariantCulture))));
            return SyntaxFactory.InvocationExpression(CreateSimpleMemberAccess(nameof(DateTime), nameof(DateTime.Parse)))
                .WithArgumentList(dateTimeArgsList);
        }

        /// <summary>
        /// Builds `new DateTimeOffset(new DateTime(...), new TimeSpan(...))`: the seven date parts
        /// come from the value and the five offset parts from its member named "Offset".
        /// </summary>
        private ObjectCreationExpressionSyntax GetDateTimeOffsetCreation(ObjectCreationExpressionSyntax creation, IDataValue value)
        {
            ArgumentListSyntax argumentList = SyntaxFactory.ArgumentList();
            var dateObjectCreation = SyntaxFactory.ObjectCreationExpression(SyntaxFactory.ParseTypeName(nameof(DateTime)));
            var ojectOffsetCreation = SyntaxFactory.ObjectCreationExpression(SyntaxFactory.ParseTypeName(nameof(TimeSpan)));
            var offset = value.DataMembers.FirstOrDefault(m => m.DisplayName == "Offset");
            var dateTimeArg = SyntaxFactory.Argument(CreateArgumentListFromMembersNames(dateObjectCreation, value, DateTimeMembers));
            var timeSpanArg = SyntaxFactory.Argument(CreateArgumentListFromMembersNames(ojectOffsetCreation, offset, TimeSpanMembers));
            argumentList = argumentList.AddArguments(dateTimeArg, timeSpanArg);
            return creation.WithArgumentList(argumentList);
        }

        /// <summary>
        /// The initializer is attached according to the creation's syntax kind; anything that is
        /// neither kind of array creation is cast to ObjectCreationExpressionSyntax.
        /// </summary>
        private ExpressionSyntax AddInitializer(ExpressionSyntax objectCreator, InitializerExpressionSyntax initializer)
        {
            if (objectCreator is ArrayCreationExpressionSyntax)
                return ((ArrayCreationExpressionSyntax)objectCreator).WithInitializer(initializer);
            if (objectCreator is ImplicitArrayCreationExpressionSyntax)
                return ((ImplicitArrayCreationExpressionSyntax)objectCreator).WithInitializer(initializer);
            return ((ObjectCreationExpressionSyntax)objectCreator).WithInitializer(initializer);
        }

        /// <summary>
        /// Puts the expression in `class C { void M() { expr; } }` and returns the copy found
        /// inside that new tree, so the returned node has a statement and class as ancestors when
        /// it is formatted.
        /// </summary>
        static ExpressionSyntax WrapInCompilation(ExpressionSyntax obj)
        {
            return SyntaxFactory.CompilationUnit()
                .WithMembers(
                    SyntaxFactory.SingletonList<MemberDeclarationSyntax>(
                        SyntaxFactory.ClassDeclaration("C")
                            .WithMembers(
                                SyntaxFactory.SingletonList<MemberDeclarationSyntax>(
                                    SyntaxFactory.MethodDeclaration(SyntaxFactory.PredefinedType(SyntaxFactory.Token(SyntaxKind.VoidKeyword)), SyntaxFactory.Identifier("M"))
                                        .WithBody(SyntaxFactory.Block(SyntaxFactory.SingletonList<StatementSyntax>(SyntaxFactory.ExpressionStatement(obj))))))))
                .DescendantNodes().OfType<ExpressionStatementSyntax>().First().Expression;
        }

        /// <summary>
        /// A new AdhocWorkspace is made for every call. Each listed option is reset to its default,
        /// then brace indentation and both single-line wrapping options are turned off, so
        /// initializers are laid out over several lines.
        /// </summary>
        private SyntaxNode FormatNode(SyntaxNode obj)
        {
            var workspace = new AdhocWorkspace();
            var optionSet = workspace.Options;
            foreach (var option in Options)
                optionSet = optionSet.WithChangedOption(option, option.DefaultValue);
            optionSet = optionSet.WithChangedOption(CSharpFormattingOptions.IndentBraces, false);
            optionSet = optionSet.WithChangedOption(CSharpFormattingOptions.WrappingKeepStatementsOnSingleLine, false);
            optionSet = optionSet.WithChangedOption(CSharpFormattingOptions.WrappingPreserveSingleLine, false);
            workspace.Options = optionSet;
            return Formatter.Format(obj, workspace, optionSet);
        }

        /// <summary>
        /// The central recursive step: it builds the creation shell and the initializer entries,
        /// then merges them, using anonymous member declarators for anonymous values and a normal
        /// initializer for everything else.
        /// </summary>
        private ExpressionSyntax CreateObjectCreationSyntaxFromValue(IDataValue parent, IDataValue value, bool isCollectionElement, bool isDictionary)
        {
            var concreteType = value.GetConcreteType();
            // The concrete type can be null, and such a value is treated as not being an array.
            var isValueArray = concreteType != null && concreteType.TypeKind == TypeKind.Array;
            var objectCreator = CreateArrayOrObjectCreationSyntax(concreteType, value, isValueArray);
            var separatedSyntaxList = CreateInitializersList(parent, value, isCollectionElement, isDictionary);
            if (value.IsInstanceOfAnonymousType)
                objectCreator = ConvertFromObjectInitializersToAnonymousInitializers(separatedSyntaxList, objectCreator);
            else
                objectCreator = CreateObjectCreationForNamedTypeObject(value, isValueArray, separatedSyntaxList, objectCreator, concreteType);
            return objectCreator;
        }

        /// <summary>
        /// Each entry, normally a `Name = value` assignment, is wrapped as an anonymous member
        /// declarator; the cast holds because CreateArrayOrObjectCreationSyntax gives anonymous
        /// values an anonymous creation.
        /// </summary>
        private ExpressionSyntax ConvertFromObjectInitializersToAnonymousInitializers(SeparatedSyntaxList<ExpressionSyntax> separatedSyntaxList, ExpressionSyntax creation)
        {
            var castedSyntaxList = new SeparatedSyntaxList<AnonymousObjectMemberDeclaratorSyntax>();
            separatedSyntaxList.ForEach(i => castedSyntaxList = castedSyntaxList.Add(SyntaxFactory.AnonymousObjectMemberDeclarator(i)));
            return ((AnonymousObjectCreationExpressionSyntax)creation).WithInitializers(castedSyntaxList);
        }

        /// <summary>
        /// With no entries, CreateEmptyObjectCreation finishes the creation. Otherwise arrays get
        /// an array initializer and every other type, collections included, gets an
        /// object-initializer node holding the entries. When creation is null, the bare initializer
        /// is returned instead.
        /// </summary>
        private ExpressionSyntax CreateObjectCreationForNamedTypeObject(IDataValue value, bool isValueArray, SeparatedSyntaxList<ExpressionSyntax> separatedSyntaxList, ExpressionSyntax creation, ITypeSymbol concreteType)
        {
            InitializerExpressionSyntax initializer = null;
            if (separatedSyntaxList.IsEmpty())
            {
                creation = CreateEmptyObjectCreation(value, creation, concreteType);
            }
            else
            {
                initializer = SyntaxFactory.InitializerExpression(isValueArray ? SyntaxKind.ArrayInitializerExpression : SyntaxKind.ObjectInitializerExpression, SyntaxFactory.SeparatedList(Enumerable.Empty<ExpressionSyntax>()));
                initializer = initializer.WithExpressions(separatedSyntaxList);
                if (creation != null)
                    creation = AddInitializer(creation, initializer);
            }
            return creation ?? initializer;
        }

        /// <summary>
        /// An object creation without arguments gets `()`, so `new Foo` becomes `new Foo()`, while
        /// creations that already carry constructor arguments keep them.
        /// </summary>
        private ExpressionSyntax CreateEmptyObjectCreation(IDataValue value, ExpressionSyntax creation, ITypeSymbol concreteType)
        {
            var objectCreator = creation as ObjectCreationExpressionSyntax;
            if (objectCreator != null)
            {
                if (objectCreator.ArgumentList == null)
                    creation = objectCreator.WithArgumentList(SyntaxFactory.ArgumentList(new SeparatedSyntaxList<ArgumentSyntax>()));
            }
            else if (concreteType is IArrayTypeSymbol)
            {
                var dimesntionsSizes = new SeparatedSyntaxList<ExpressionSyntax>();
                for (var i = 0; i < (concreteType as IArrayTypeSymbol).Rank; i++)
                {
                    dimesntionsSizes = dimesntionsSizes.Add(SyntaxFactory.ParseExpression("0"));
                }
                var creationTypeName = _shouldShowFullyQualifiedTypeNames ? value.ConcreteTypeReference : concreteType.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat);
                creation = SyntaxFactory.ArrayCreationExpression(SyntaxFactory.ArrayType(SyntaxFactory.ParseTypeName(creationTypeName), new SyntaxList<ArrayRankSpecifierSyntax>().Add(SyntaxFactory.ArrayRankSpecifier(dimesntionsSizes))));
            }
            return creation;
        }


        /// <summary>
        /// Walks the value's members after filtering them and ordering them with
        /// MembersPriorityComparer. Collection and dictionary elements become bare expressions, and
        /// other members become `Name = value` assignments. Each entry gets newline trivia except
        /// items nested inside an inner initializer. A failure on one member is logged and that
        /// member is skipped.
        /// </summary>
        private SeparatedSyntaxList<ExpressionSyntax> CreateInitializersList(IDataValue parent, IDataValue value, bool isCollectionElement, bool isDictionary, bool isInsideInitalizer = false)
        {
            var initializersList = new SeparatedSyntaxList<ExpressionSyntax>();
            // Cast<DebugValue> requires every member that passes the filter to be a DebugValue.
            var sortedMembers = value.DataMembers.Where(m => MemberShouldBeWritten(value, m, m.GetConcreteType())).Cast<DebugValue>().OrderBy(debugValue => debugValue, MembersPriorityComparer.Instance);

            var newLineTrivia = SyntaxFactory.ParseLeadingTrivia("\n");
            foreach (DebugValue member in sortedMembers)
            {
                try
                {
                    // The thrown OperationCanceledException is handled by the catch below in the
                    // same way as any other per-member failure.
                    _progressReport?.CancellationToken.Token.ThrowIfCancellationRequested();

                    ExpressionSyntax creation;
                    // Inside a collection or dictionary, an element whose type cannot be resolved
                    // becomes a nested `{ ... }` of its own members, with isInsideInitalizer true
                    // so those inner items get no newline trivia.
                    if (member.GetConcreteType().IsErrorType() && (isCollectionElement || isDictionary))
                    {
                        var nestedList = CreateInitializersList(value, member, isCollectionElement, isDictionary, true);
                        initializersList = initializersList.Add(SyntaxFactory.InitializerExpression(SyntaxKind.ObjectInitializerExpression, SyntaxFactory.SeparatedList(nestedList)).WithLeadingTrivia(newLineTrivia));
                        continue;
                    }
                    creation = CreateCreationSyntaxForMember(value, member);
                    if (creation == null)
                        continue;
                    // Elements are added bare, while other members are assigned by their
                    // DisplayName, which is used as the property or field name.
                    if (isCollectionElement || isDictionary)
                        initializersList = initializersList.Add(isInsideInitalizer ? creation : creation.WithLeadingTrivia(newLineTrivia));
                    else
                        initializersList = initializersList.Add(SyntaxFactory.AssignmentExpression(SyntaxKind.SimpleAssignmentExpression, SyntaxFactory.IdentifierName(member.DisplayName), creation).WithLeadingTrivia(newLineTrivia));
                }
                catch (Exception e)
                {
                    global::DebuggerShared.Services.ErrorNotification.ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to report member in C# export", e, global::DebuggerShared.Services.ErrorNotification.WarnOrErrorLevel.Error);
                }
            }
            return initializersList;
        }

        private bool MemberAccessibilityIsCompatible(ITypeSymbol parentConcreteType, IDataValue member)
        {
            if (parentConcreteType == null)
                return true;
            // Takes the first property or field with the member's name found along the parent
            // type's inheritance hierarchy; a name that is not found is allowed.
            ISymbol accessibility = parentConcreteType.GetInheritanceHierarchy().WhereNotNull().SelectMany(t => t.GetMembers(member.DisplayName)).FirstOrDefault(m => m is IPropertySymbol || m is IFieldSymbol);
            if (accessibility == null)
                return true;
            var property = accessibility as IPropertySymbol;
            // A property is only written when it has a setter whose visibility is allowed, since
            // an initializer cannot assign a read-only property.
            if (property != null)
                return property.SetMethod != null && MemberAccessibilityIsCompatible(property.SetMethod);
            return MemberAccessibilityIsCompatible(accessibility);
        }

        /// <summary>
        /// GetResultantVisibility gives the symbol's resulting visibility, taking its containing
        /// types into account. Private, internal and protected depend on the settings flags, public
        /// is always allowed, and any other value throws.
        /// </summary>
        private bool MemberAccessibilityIsCompatible(ISymbol symbol)
        {
            var visibility = ISymbolExtensions.GetResultantVisibility(symbol);
            switch (visibility)
            {
                case SymbolVisibility.Private:
                    return _shouldShowPrivates;
                case SymbolVisibility.Internal:
                    return _shouldShowInternals;
                case SymbolVisibility.Protected:
                    return _shouldShowProtected;
                case SymbolVisibility.Public:
                    return true;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
