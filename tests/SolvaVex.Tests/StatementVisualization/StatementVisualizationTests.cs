using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DebuggerShared;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Moq;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.Roslyn;
using SolvaVex.Infrastructure.Roslyn.FindingTypes;
using SolvaVex.StatementVisualization;
using SolvaVex.StatementVisualization.CSharp7;
using SolvaVex.StatementVisualization.SpecialDataValues;
using Xunit;

namespace SolvaVex.Tests.StatementVisualization
{
    public class StatementVisualizationTests
    {
        private const string Source = @"namespace Shop
{
    [System.Flags] public enum Access { None = 0, Read = 1, Write = 2, Execute = 4 }

    public class Pricing
    {
        int Foo(int x) => x * 2;

        public bool Check(int a, int b, int c, bool flag)
        {
            var r = a + b * Foo(c) > 10 && flag;
            var q = a / (b - c);
            var t = ""n="" + a + ""!"";
            var s = ""n="" + a + this + ""!"";
            return r;
        }

        public int Portion(int[] portions, int i)
        {
            var p = portions[i] * 2;
            return p;
        }

        public object Tag(int a)
        {
            var anon = a > 0 ? new { A = a } : null;
            var o = (object)anon;
            return o;
        }
    }
}";

        private static readonly SyntaxTree Tree = CSharpSyntaxTree.ParseText(Source);

        private static readonly CSharpCompilation Compilation = CSharpCompilation.Create("shop", new[] { Tree },
            new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) },
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));

        private static readonly SemanticModel Model = Compilation.GetSemanticModel(Tree);

        private static int PositionOf(string text) => Source.IndexOf(text);

        /// <summary>
        /// The debugger's part: values of the locals, and the values that calls returned, by the code that made them
        /// </summary>
        private static StatementVisualizationResult Visualize(string statementStart, Dictionary<string, object> locals,
            Dictionary<string, IDataValue> returnValues, IDataValue declaredVariableValueAfter)
        {
            var position = PositionOf(statementStart);
            var node = SimplifyStatementFinder.GetNodeToVisualize(Tree, position);
            var before = locals.Select(l => ExpressionWithValue.Create(l.Key, l.Value as IDataValue ?? new PrimitiveDataValue(l.Value, l.Key))).ToList();
            var after = new List<ExpressionWithValue> { new ExpressionWithValue(node, declaredVariableValueAfter) };
            var binder = new ExpressionValueBinder(node, before, after);

            var visitor = new SimplifyFindExpressionValuesVisitorVS15(CancellationToken.None, Model, binder,
                new RecordedReturnValues(returnValues), new DebuggerTypes(position));
            return visitor.FindValues(node);
        }

        private static string ValueOf(StatementVisualizationResult result, string expression) =>
            result.ExpressionValues.Single(ev => ev.Expression.ToString() == expression).Value.ToString();

        [Fact]
        public void TheStatementAtThePositionGetsTheValueOfEachPartAndSkipsWhatShortCircuitingSkipped()
        {
            var result = Visualize("var r",
                new Dictionary<string, object> { { "a", 1 }, { "b", 1 }, { "c", 3 }, { "flag", true } },
                new Dictionary<string, IDataValue> { { "Foo(c)", new PrimitiveDataValue(6) } },
                new PrimitiveDataValue(false, "r"));

            Assert.True(result.Succeeded);
            Assert.Equal("r = a + b * Foo(c) > 10 && flag", result.ExpressionBeingVisualized.ToString());
            Assert.Equal("1", ValueOf(result, "a"));
            Assert.Equal("3", ValueOf(result, "c"));
            Assert.Equal("6", ValueOf(result, "Foo(c)"));
            Assert.Equal("6", ValueOf(result, "b * Foo(c)"));
            Assert.Equal("7", ValueOf(result, "a + b * Foo(c)"));
            Assert.Equal("false", ValueOf(result, "a + b * Foo(c) > 10"));
            Assert.Equal("false", ValueOf(result, "r = a + b * Foo(c) > 10 && flag"));

            // The left side of && was false: flag was never read
            Assert.Equal("flag", Assert.Single(result.UnevaluatedNodes).ToString());
            Assert.DoesNotContain(result.ExpressionValues, ev => ev.Expression.ToString() == "flag");
        }

        [Fact]
        public void AStatementThatCannotBeComputedFailsWithTheReason()
        {
            var result = Visualize("var q",
                new Dictionary<string, object> { { "a", 1 }, { "b", 2 }, { "c", 2 } },
                new Dictionary<string, IDataValue>(),
                null);

            Assert.False(result.Succeeded);
            Assert.Contains("q = a / (b - c)", result.FailureReason);
            Assert.Contains("DivideByZeroException", result.FailureReason);
            Assert.Equal("0", ValueOf(result, "(b - c)"));
        }

        [Fact]
        public void AStringConcatenationIsComputedUnlessAnOperandTurnsIntoTextInTheDebuggedProcess()
        {
            var locals = new Dictionary<string, object> { { "a", 1 } };

            var computed = Visualize("var t", locals, new Dictionary<string, IDataValue>(), null);
            Assert.Equal("\"n=1!\"", ValueOf(computed, "\"n=\" + a + \"!\""));
            Assert.DoesNotContain(computed.ExpressionValues, ev => ev.Expression.ToString() == "\"n=\" + a"); // one string.Concat

            // this.ToString() runs in the debugged process: the value is the one string.Concat returned there
            var called = Visualize("var s", locals,
                new Dictionary<string, IDataValue> { { "\"n=\" + a + this + \"!\"", new PrimitiveDataValue("n=1Shop.Pricing!") } }, null);
            Assert.Equal("\"n=1Shop.Pricing!\"", ValueOf(called, "\"n=\" + a + this + \"!\""));
        }

        /// <summary>A value as the debugger's automation gives it, with its members (an array's items named [0], [1] …)</summary>
        internal static EnvDTE.Expression Debugged(string name, string type, string value, params EnvDTE.Expression[] members) =>
            Mock.Of<EnvDTE.Expression>(e => e.Name == name && e.Type == type && e.Value == value && e.IsValidValue && e.DataMembers == Collection(members));

        internal static EnvDTE.Expressions Collection(params EnvDTE.Expression[] items)
        {
            var collection = new Mock<EnvDTE.Expressions>();
            collection.SetupGet(c => c.Count).Returns(items.Length);
            collection.Setup(c => c.GetEnumerator()).Returns(() => items.GetEnumerator());
            collection.As<System.Collections.IEnumerable>().Setup(c => c.GetEnumerator()).Returns(() => items.GetEnumerator());
            return collection.Object;
        }

        [Fact]
        public void AnArrayElementIsReadAtTheIndexAVariableHolds()
        {
            var portions = Debugged("portions", "int[]", "{int[2]}", Debugged("[0]", "int", "5"), Debugged("[1]", "int", "7"));
            var result = Visualize("var p", new Dictionary<string, object>
                {
                    { "portions", new DebugValue(new DteExpressionDebugProperty(portions, "portions"), false) }, { "i", 1 }
                },
                new Dictionary<string, IDataValue>(), null);

            Assert.Equal(7, result.ExpressionValues.Single(ev => ev.Expression.ToString() == "portions[i]").Value.PrimitiveValue);
            Assert.Equal("14", ValueOf(result, "portions[i] * 2"));
        }

        [Fact]
        public void ACastOfAValueOfATypeTheCodeCannotNameIsTheValueItself()
        {
            // The debugger's name of an anonymous type is not a type at the position.
            var anon = Debugged("anon", "<>f__AnonymousType0<int>", "null");
            var result = Visualize("var o", new Dictionary<string, object>
                {
                    { "anon", new DebugValue(new DteExpressionDebugProperty(anon, "anon"), false) }
                },
                new Dictionary<string, IDataValue>(), null);

            Assert.True(result.Succeeded);
            Assert.True(result.ExpressionValues.Single(ev => ev.Expression.ToString() == "(object)anon").Value.IsNull);
        }

        [Fact]
        public void OperatorsAreComputedWithTheTypesTheyHaveInCSharp()
        {
            var types = new DebuggerTypes(PositionOf("var r"));
            var operators = new OperatorsHandler(new SemanticPosition(Model, PositionOf("var r")), types);
            var access = (INamedTypeSymbol)Compilation.GetTypeByMetadataName("Shop.Access");
            IDataValue Read() => new EnumDataValue(access, 1, "read");
            IDataValue Write() => new EnumDataValue(access, 2, "write");

            // Flags of an enum combine into the enum, shown by member names
            var readWrite = operators.PerformBinaryOperation(SyntaxKind.BitwiseOrExpression, new List<IDataValue> { Read(), Write() });
            Assert.Equal("Shop.Access.Read | Shop.Access.Write", readWrite.ToString());
            Assert.Equal("Read | Write", ValueRenderer.RenderValueForDisplay(readWrite, types.GetConcreteType(readWrite)));

            // The operands of an enum operator may be combinations themselves; the difference of two enums is a number,
            // and a unary operator keeps the enum
            var all = operators.PerformBinaryOperation(SyntaxKind.BitwiseOrExpression,
                new List<IDataValue> { readWrite, new EnumDataValue(access, 4, "execute") });
            Assert.Equal("Shop.Access.Read | Shop.Access.Write | Shop.Access.Execute", all.ToString());
            var difference = operators.PerformBinaryOperation(SyntaxKind.SubtractExpression, new List<IDataValue> { Write(), Read() });
            Assert.Equal("1", difference.ToString());
            Assert.Equal(typeof(int).FullName, difference.ConcreteTypeReference);
            Assert.Equal("Shop.Access", operators.PerformUnaryOperation(Read(), SyntaxKind.BitwiseNotExpression).ConcreteTypeReference);

            // Integer division stays integer; a value the debugger could not give leaves the result unknown
            var quotient = operators.PerformBinaryOperation(SyntaxKind.DivideExpression,
                new List<IDataValue> { new PrimitiveDataValue(7), new PrimitiveDataValue(2) });
            Assert.Equal("3", quotient.ToString());
            Assert.Null(operators.PerformBinaryOperation(SyntaxKind.AddExpression, new List<IDataValue> { new PrimitiveDataValue(7), null }));
        }

        /// <summary>
        /// Resolves the debugger's type strings at the position, with the project's own type string analyzer
        /// </summary>
        private class DebuggerTypes : IRoslynTypeAnalyzer
        {
            private readonly DebuggerTypeStringAnalyzer _analyzer;

            public DebuggerTypes(int position)
            {
                _analyzer = new DebuggerTypeStringAnalyzer(Model, position);
            }

            public ITypeSymbol GetDeclaredType(IDataValue value) => _analyzer.GetTypeInfo(value.DeclaredTypeReference).Symbol;

            public ITypeSymbol GetConcreteType(IDataValue value) => _analyzer.GetTypeInfo(value.ConcreteTypeReference).Symbol;
        }

        private class RecordedReturnValues : IInvocationResultObtainer
        {
            private readonly Dictionary<string, IDataValue> _values;

            public RecordedReturnValues(Dictionary<string, IDataValue> values)
            {
                _values = values;
            }

            public IDataValue GetInvocationReturnValue(SemanticModel semanticModel, ISymbol symbol, SyntaxNode node) =>
                _values.TryGetValue(node.ToString(), out var value) ? value : null;
        }
    }
}
