/*
 * Evaluates C# unary and binary operators on runtime data values by looking up a dynamic lambda
 * keyed by the Roslyn SyntaxKind. Enum operands are first reduced to a number: the value's text is
 * split on '|', and each piece is either a cast form whose digits follow ')' or a member name
 * bound through the semantic model at the debugger position. The pieces are then OR-ed together.
 * The raw result is wrapped back as an enum when an operand was an enum, unless the operation
 * yields a bool or subtracts two enums; otherwise it becomes a primitive value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.Roslyn;
using SolvaVex.StatementVisualization.SpecialDataValues;

namespace SolvaVex.StatementVisualization
{
    public class OperatorsHandler
    {
        /// <summary>
        /// Supplies the semantic model and debugger position used to bind enum member names found
        /// in a value's text.
        /// </summary>
        private readonly SemanticPosition _semanticPosition;
        private readonly IRoslynTypeAnalyzer _roslynTypeAnalyzer;

        public OperatorsHandler(SemanticPosition semanticPosition, IRoslynTypeAnalyzer roslynTypeAnalyzer)
        {
            _semanticPosition = semanticPosition;
            _roslynTypeAnalyzer = roslynTypeAnalyzer;
        }

        /// <summary>
        /// The operand's type is read before conversion, because the converted value is a plain
        /// primitive and no longer reports an enum type. A SyntaxKind missing from the unary table
        /// makes the dictionary lookup throw KeyNotFoundException.
        /// </summary>
        public IDataValue PerformUnaryOperation(IDataValue operand, SyntaxKind unaryOperation)
        {
            var concreteType = _roslynTypeAnalyzer.GetConcreteType(operand);
            operand = ConvertEnumToPrimitiveRepresentation(operand);
            // The pre-increment and pre-decrement lambdas change only their own parameter, so the
            // operand is untouched and the result is the new number, e.g. 4 becomes 5.
            var unaryResult = _unaryOps[unaryOperation](operand.PrimitiveValue);

            if (concreteType.IsEnum())
            {
                return new EnumDataValue((INamedTypeSymbol)concreteType, unaryResult, "");
            }
            return new PrimitiveDataValue(unaryResult, null);
        }

        /// <summary>
        /// Only the first two operands are evaluated, and any null in the whole list short-circuits
        /// to a null result.
        /// </summary>
        public IDataValue PerformBinaryOperation(SyntaxKind binaryOperation, List<IDataValue> operands)
        {
            if (operands.Any(operand => operand == null))
                return null;

            // Types are taken from the original operands, so enum-ness is still visible after the
            // values are converted to numbers.
            var operandTypes = operands.Select(GetConcreteType).ToList();
            var binaryResult = _binaryOps[binaryOperation](ConvertEnumToPrimitiveRepresentation(operands[0]).PrimitiveValue,
                ConvertEnumToPrimitiveRepresentation(operands[1]).PrimitiveValue);

            // An operator on an enum gives back the enum (E | E, E + 1), but a comparison gives a bool, and E - E a number
            var enumType = operandTypes.FirstOrDefault(type => type.IsEnum()) as INamedTypeSymbol;
            // For example, with enum values 5 and 2, E - E gives the plain number 3, while E - 2
            // gives an enum whose value is 3.
            var isEnumsDifference = binaryOperation == SyntaxKind.SubtractExpression && operandTypes.All(type => type.IsEnum());
            if (enumType != null && !(binaryResult is bool) && !isEnumsDifference)
                return new EnumDataValue(enumType, binaryResult, "");

            return new PrimitiveDataValue(binaryResult, null);
        }

        private IDataValue ConvertEnumToPrimitiveRepresentation(IDataValue dataValue)
        {
            // Only a named enum type is converted; every other value passes through unchanged.
            if (_roslynTypeAnalyzer.GetConcreteType(dataValue) is INamedTypeSymbol concreteType && concreteType.IsEnum())
            {
                // Text such as "Read|Write" yields two member names whose constants are combined
                // with the table's own OR lambda; a single piece is returned as is by Aggregate.
                var numericValue = dataValue.ToString().Split('|')
                    .Select(e => GetEnumConstantValue(e, concreteType.EnumUnderlyingType.SpecialType))
                    .Aggregate(_binaryOps[SyntaxKind.BitwiseOrExpression]);

                return new PrimitiveDataValue(numericValue);
            }

            return dataValue;
        }

        private object GetEnumConstantValue(string enumAsString, SpecialType underlyingType)
        {
            // A cast form such as "(E)5" splits into "(E)" and "5", and the last piece is parsed
            // as the underlying integer type.
            var x = enumAsString.Split(')');
            if (x.Length > 1)
            {
                return ParseEnum(x.Last(), underlyingType);
            }

            // Binds the name speculatively at the debugger position without changing the tree; the
            // enum field's ConstantValue is its number.
            var symbol = (IFieldSymbol)
                _semanticPosition.SemanticModel.GetSpeculativeSymbolInfo(_semanticPosition.DebuggerPosition,
                        SyntaxFactory.ParseExpression(enumAsString))
                    .Symbol;

            return symbol.ConstantValue;
        }

        private object ParseEnum(string numericValue, SpecialType underlyingType)
        {
            // Parsing into the exact underlying type keeps the dynamic OR and arithmetic in that
            // type; any other SpecialType falls back to ulong.
            switch (underlyingType)
            {
                case SpecialType.System_SByte:
                    return sbyte.Parse(numericValue);
                case SpecialType.System_Int16:
                    return short.Parse(numericValue);
                case SpecialType.System_Int32:
                    return int.Parse(numericValue);
                case SpecialType.System_Int64:
                    return long.Parse(numericValue);
                case SpecialType.System_Byte:
                    return byte.Parse(numericValue);
                case SpecialType.System_UInt16:
                    return ushort.Parse(numericValue);
                case SpecialType.System_UInt32:
                    return uint.Parse(numericValue);
                case SpecialType.System_UInt64:
                    return ulong.Parse(numericValue);

                default:
                    return ulong.Parse(numericValue);
            }
        }

        /// <summary>
        /// Operands are dynamic, so the C# operator overload is chosen at run time from the actual
        /// operand types, e.g. byte plus byte gives int.
        /// </summary>
        private static Dictionary<SyntaxKind, Func<dynamic, dynamic>> _unaryOps =
            new Dictionary<SyntaxKind, Func<dynamic, dynamic>>()
            {
                {SyntaxKind.PreDecrementExpression, (a) => --a},
                {SyntaxKind.PreIncrementExpression, (a) => ++a},
                {SyntaxKind.UnaryMinusExpression, (a) => -a},
                {SyntaxKind.UnaryPlusExpression, (a) => +a},
                {SyntaxKind.LogicalNotExpression, (a) => !a},
                {SyntaxKind.BitwiseNotExpression, (a) => ~a},
            };

        /// <summary>
        /// EqualsEqualsToken is mapped to the same comparison as EqualsExpression. Both logical
        /// operators are cast to bool, so their results are never treated as enums.
        /// </summary>
        private static Dictionary<SyntaxKind, Func<dynamic, dynamic, dynamic>> _binaryOps =
            new Dictionary<SyntaxKind, Func<dynamic, dynamic, dynamic>>()
            {
                {SyntaxKind.AddExpression, (a, b) => a + b},
                {SyntaxKind.BitwiseAndExpression, (a, b) => a & b},
                {SyntaxKind.BitwiseOrExpression, (a, b) => a | b},
                {SyntaxKind.CoalesceExpression, (a, b) => a ?? b},
                {SyntaxKind.DivideExpression, (a, b) => a / b},
                {SyntaxKind.EqualsExpression, (a, b) => a == b},
                {SyntaxKind.EqualsEqualsToken, (a, b) => a == b},
                {SyntaxKind.ExclusiveOrExpression, (a, b) => a ^ b},
                {SyntaxKind.GreaterThanExpression, (a, b) => a > b},
                {SyntaxKind.GreaterThanOrEqualExpression, (a, b) => a >= b},
                {SyntaxKind.LeftShiftExpression, (a, b) => a << b},
                {SyntaxKind.LessThanExpression, (a, b) => a < b},
                {SyntaxKind.LessThanOrEqualExpression, (a, b) => a <= b},
                {SyntaxKind.LogicalAndExpression, (a, b) => (bool)(a && b)},
                {SyntaxKind.LogicalOrExpression, (a, b) => (bool)(a || b)},
                {SyntaxKind.ModuloExpression, (a, b) => a % b},
                {SyntaxKind.MultiplyExpression, (a, b) => a * b},
                {SyntaxKind.NotEqualsExpression, (a, b) => a != b},
                {SyntaxKind.RightShiftExpression, (a, b) => a >> b},
                {SyntaxKind.SubtractExpression, (a, b) => a - b},
            };

        /// <summary>
        /// Exists so the analyzer call can be passed as a method group to Select.
        /// </summary>
        private ITypeSymbol GetConcreteType(IDataValue dataValue)
        {
            return _roslynTypeAnalyzer.GetConcreteType(dataValue);
        }
    }
}
