/*
 * Shared lookup tables of SpecialType and SyntaxKind values used to classify symbols and syntax,
 * plus a set of keyword spellings and the System.Object symbol taken from a standalone compilation
 * that references only the assembly defining object. Every member is static and built once by the
 * static initializers.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace SolvaVex.Infrastructure.Roslyn {
    public static class RoslynConsts {
        /// <summary>
        /// Eight entries: object, array, enum and string, plus four generic collection interfaces.
        /// </summary>
        public static readonly SpecialType[] BaseClrTypes = new[] {
            SpecialType.System_Object,
            SpecialType.System_Array,
            SpecialType.System_Enum,
            SpecialType.System_String,
            SpecialType.System_Collections_Generic_IEnumerable_T,
            SpecialType.System_Collections_Generic_ICollection_T,
            SpecialType.System_Collections_Generic_IList_T,
            SpecialType.System_Collections_Generic_IReadOnlyList_T
        };
        /// <summary>
        /// Exposed as IEnumerable, so callers can only enumerate it; covers the signed integers,
        /// byte, float, double and decimal, but not ushort, uint, ulong or char.
        /// </summary>
        public static readonly IEnumerable<SpecialType> NumericTypes = new[] {
            SpecialType.System_Byte,
            SpecialType.System_SByte,
            SpecialType.System_Int16,
            SpecialType.System_Int32,
            SpecialType.System_Int64,
            SpecialType.System_Single,
            SpecialType.System_Double,
            SpecialType.System_Decimal
        };

        /// <summary>
        /// A compilation with no syntax trees, used only by ObjectSymbol.
        /// </summary>
        private static readonly Compilation CorLibCompilation = CSharpCompilation.Create("CorLib", references: new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) }); // was never set
        /// <summary>
        /// Eleven entries; object and string are included, while decimal and the unsigned 16, 32
        /// and 64 bit types are not.
        /// </summary>
        public static readonly SpecialType[] PrimitiveTypes = new[] {
            SpecialType.System_Boolean,
            SpecialType.System_Byte,
            SpecialType.System_Char,
            SpecialType.System_Double,
            SpecialType.System_Int16,
            SpecialType.System_Int32,
            SpecialType.System_Int64,
            SpecialType.System_Object,
            SpecialType.System_SByte,
            SpecialType.System_Single,
            SpecialType.System_String
        };
        /// <summary>
        /// Only the keyword literals null, true and false; numeric, string and character literals
        /// are not included.
        /// </summary>
        public static readonly SyntaxKind[] Literals = new[] {
            SyntaxKind.NullLiteralExpression,
            SyntaxKind.TrueLiteralExpression,
            SyntaxKind.FalseLiteralExpression,
        };

        /// <summary>
        /// Simple assignment plus ten compound forms; the ??= form is not listed.
        /// </summary>
        public static readonly SyntaxKind[] Assignments = new[] {
            SyntaxKind.SimpleAssignmentExpression,
            SyntaxKind.MultiplyAssignmentExpression,
            SyntaxKind.DivideAssignmentExpression,
            SyntaxKind.ModuloAssignmentExpression,
            SyntaxKind.AddAssignmentExpression,
            SyntaxKind.SubtractAssignmentExpression,
            SyntaxKind.LeftShiftAssignmentExpression,
            SyntaxKind.RightShiftAssignmentExpression,
            SyntaxKind.AndAssignmentExpression,
            SyntaxKind.ExclusiveOrAssignmentExpression,
            SyntaxKind.OrAssignmentExpression
        };
        /// <summary>
        /// Nineteen kinds: arithmetic, shift, logical, bitwise, equality, relational and ??, with
        /// no type-testing operators such as is or as.
        /// </summary>
        public static readonly SyntaxKind[] BinaryOperators = new[] {
            SyntaxKind.AddExpression,
            SyntaxKind.SubtractExpression,
            SyntaxKind.MultiplyExpression,
            SyntaxKind.DivideExpression,
            SyntaxKind.ModuloExpression,
            SyntaxKind.LeftShiftExpression,
            SyntaxKind.RightShiftExpression,
            SyntaxKind.LogicalOrExpression,
            SyntaxKind.LogicalAndExpression,
            SyntaxKind.BitwiseOrExpression,
            SyntaxKind.BitwiseAndExpression,
            SyntaxKind.ExclusiveOrExpression,
            SyntaxKind.EqualsExpression,
            SyntaxKind.NotEqualsExpression,
            SyntaxKind.LessThanExpression,
            SyntaxKind.LessThanOrEqualExpression,
            SyntaxKind.GreaterThanExpression,
            SyntaxKind.GreaterThanOrEqualExpression,
            SyntaxKind.CoalesceExpression
        };

        /// <summary>
        /// The four ++ and -- forms, which write to their operand as an assignment does; negation,
        /// logical not and complement are not included.
        /// </summary>
        public static readonly SyntaxKind[] MutatingUnaryOperators = new[] {
            SyntaxKind.PreIncrementExpression,
            SyntaxKind.PreDecrementExpression,
            SyntaxKind.PostIncrementExpression,
            SyntaxKind.PostDecrementExpression,
        };

        /// <summary>
        /// Both kinds also appear in BinaryOperators; for these, the right operand may not be
        /// evaluated.
        /// </summary>
        public static readonly SyntaxKind[] ShortCircuitingBinaryOperators = new[] {
            SyntaxKind.LogicalAndExpression,
            SyntaxKind.LogicalOrExpression,
        };

        /// <summary>
        /// Each keyword kind is turned into its token text, e.g. SyntaxKind.ClassKeyword gives
        /// "class"; the default comparer is ordinal, so "Class" is not a member.
        /// </summary>
        public static readonly HashSet<string> ReservedKeywords = new HashSet<string>(SyntaxFacts.GetKeywordKinds()
                                                                                                           .Select(keyword => SyntaxFactory.Token(keyword).ToString()));

        /// <summary>
        /// Looked up again on each access, and the result belongs to CorLibCompilation rather than
        /// to any caller's compilation.
        /// </summary>
        public static INamedTypeSymbol ObjectSymbol {
            get { return CorLibCompilation.GetSpecialType(SpecialType.System_Object); }
        }
    }
}
