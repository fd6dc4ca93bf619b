using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DebuggerShared;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.FluentAnalysis;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using Mono.Cecil;
using Moq;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Services;
using SolvaVex.DebuggerSharedPro.Services.JittedCodeEvaluator;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.GraphAnalyzer;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.QueryRewriters;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Tests.Breakpoints;
using Xunit;

namespace SolvaVex.Tests.FluentAnalysis
{
    [Collection("Visual Studio services")]
    public class JittedCodeEvaluatorTests
    {
        private static readonly MetadataReference[] References =
        {
            MetadataReference.CreateFromFile(typeof(object).Assembly.Location),
            MetadataReference.CreateFromFile(typeof(Enumerable).Assembly.Location),
            MetadataReference.CreateFromFile(typeof(FlowGraph).Assembly.Location)
        };

        private readonly FakeVisualStudio _visualStudio = new FakeVisualStudio();
        private readonly List<string> _evaluated = new List<string>();
        private string _compileError;
        private readonly RoslynServices _roslyn;
        private readonly SemanticModel _model;
        private readonly InvocationExpressionSyntax _query;

        public JittedCodeEvaluatorTests()
        {
            VisualStudioServices.Initialize(_visualStudio);
            _visualStudio.Debugger.Setup(d => d.GetExpression(It.IsAny<string>(), true, It.IsAny<int>()))
                .Returns<string, bool, int>((text, autoExpand, timeout) => text.StartsWith("new global::System.Func<")
                    ? CompileAsTheExpressionEvaluator(text)
                    : EvaluateInTheFrame(text, new Numbers(), new[] { 1, 2, 3, 4, 5, 6 }));
            _visualStudio.Dte.SetupGet(d => d.LocaleID).Returns(1033);

            string path = Numbers.SourcePath;
            var workspace = new AdhocWorkspace();
            Project project = workspace.AddProject("Debuggee", LanguageNames.CSharp).AddMetadataReferences(References.Take(2));
            workspace.TryApplyChanges(project.AddDocument("Numbers.cs", SourceText.From(File.ReadAllText(path)), filePath: path).Project.Solution);
            _roslyn = new RoslynServices(new Workspace(workspace));
            SyntaxTree tree = _roslyn.ParseCodeFromFile(path);
            _model = _roslyn.GetSemanticModel(tree);
            _query = FindQuery("result");
        }

        /// <summary>The LINQ query that a local variable of <see cref="Numbers"/> is set to.</summary>
        private InvocationExpressionSyntax FindQuery(string variableName)
        {
            var statement = _model.SyntaxTree.GetRoot().DescendantNodes().OfType<LocalDeclarationStatementSyntax>()
                .Single(s => s.Declaration.Variables.Single().Identifier.Text == variableName);
            return (InvocationExpressionSyntax)new TopMostLinqExpressionFinder().FindTopMostLinqExpressions(statement, _model, false).Single();
        }

        private class Workspace : IWorkspaceProviderSpecific
        {
            private readonly Microsoft.CodeAnalysis.Workspace _workspace;
            public Workspace(Microsoft.CodeAnalysis.Workspace workspace) => _workspace = workspace;
            public Microsoft.CodeAnalysis.Workspace GetWorkspace() => _workspace;
            public SolvaVexDebuggerMode SolvaVexDebuggerMode => SolvaVexDebuggerMode.VisualStudio;
        }

        /// <summary>
        /// Visual Studio's expression evaluator as SolvaVex uses it: it compiles the expression in the stopped frame into
        /// <c>&lt;&gt;x.&lt;&gt;m0</c>, which SolvaVex keeps at <see cref="Consts.PEPath"/>, and reports an internal error.
        /// </summary>
        private EnvDTE.Expression CompileAsTheExpressionEvaluator(string expression)
        {
            _evaluated.Add(expression);
            // Compiled in the frame's namespace (not with its file's using directives), as the expression evaluator does.
            var source = "namespace SolvaVex.Tests.FluentAnalysis { public static class X { public static object M0() { return " + expression + "; } } }";
            var compilation = CSharpCompilation.Create("Query" + Guid.NewGuid().ToString("N"), new[] { CSharpSyntaxTree.ParseText(source) },
                References.Concat(new[] { MetadataReference.CreateFromFile(typeof(Numbers).Assembly.Location) }),
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            var result = new Mock<EnvDTE.Expression>();
            using (var stream = new MemoryStream())
            {
                var emit = compilation.Emit(stream);
                result.SetupGet(e => e.Value).Returns(_compileError ?? (emit.Success ? "Internal error in the expression evaluator." : string.Join(Environment.NewLine, emit.Diagnostics)));
                if (emit.Success && _compileError == null)
                {
                    stream.Position = 0;
                    using (var assembly = AssemblyDefinition.ReadAssembly(stream))
                    {
                        var type = assembly.MainModule.GetType("SolvaVex.Tests.FluentAnalysis", "X");
                        type.Namespace = "";
                        type.Name = "<>x";
                        type.Methods.Single(m => m.Name == "M0").Name = "<>m0";
                        Directory.CreateDirectory(Path.GetDirectoryName(Consts.PEPath));
                        assembly.Write(Consts.PEPath);
                    }
                }
            }
            return result.Object;
        }

        /// <summary>The debugger evaluates an expression in the stopped frame.</summary>
        private EnvDTE.Expression EvaluateInTheFrame(string expression, Numbers frameThis, int[] items)
        {
            return AsExpression(expression, RunInTheFrame(expression, frameThis, items));
        }

        /// <summary>A value as the debugger's automation shows it: a string quoted, a collection by its items.</summary>
        private static EnvDTE.Expression AsExpression(string name, object value)
        {
            var result = new Mock<EnvDTE.Expression>();
            var items = value is string || !(value is System.Collections.IEnumerable enumerable)
                ? new EnvDTE.Expression[0]
                : enumerable.Cast<object>().Select((item, i) => AsExpression("[" + i + "]", item)).ToArray();
            result.SetupGet(e => e.Name).Returns(name);
            result.SetupGet(e => e.IsValidValue).Returns(true);
            result.SetupGet(e => e.Type).Returns(value is string ? "string" : value is int ? "int" : value.GetType().Name);
            result.SetupGet(e => e.Value).Returns(value is string text ? SymbolDisplay.FormatLiteral(text, true)
                : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
            var members = new Mock<EnvDTE.Expressions>();
            members.SetupGet(m => m.Count).Returns(items.Length);
            members.Setup(m => m.GetEnumerator()).Returns(() => items.GetEnumerator());
            result.SetupGet(e => e.DataMembers).Returns(members.Object);
            return result.Object;
        }

        /// <summary>Runs an expression in the stopped frame: an instance method of <see cref="Numbers"/>.</summary>
        private static object RunInTheFrame(string expression, Numbers frameThis, int[] items)
        {
            var source = "public class Frame : SolvaVex.Tests.FluentAnalysis.Numbers { public object Evaluate(int[] items) { return " + expression + "; } }";
            var compilation = CSharpCompilation.Create("Frame" + Guid.NewGuid().ToString("N"), new[] { CSharpSyntaxTree.ParseText(source) },
                References.Concat(new[] { MetadataReference.CreateFromFile(typeof(Numbers).Assembly.Location) }),
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            using (var stream = new MemoryStream())
            {
                var emit = compilation.Emit(stream);
                Assert.True(emit.Success, string.Join(Environment.NewLine, emit.Diagnostics));
                var frame = (Numbers)Activator.CreateInstance(Assembly.Load(stream.ToArray()).GetType("Frame"));
                frame.Factor = frameThis.Factor;
                return frame.GetType().GetMethod("Evaluate").Invoke(frame, new object[] { items });
            }
        }

        [Fact]
        public void LinqQueryIsRewrittenCompiledWovenRunByTheDebuggedProgramAndItsFlowRead()
        {
            var state = new FluentPartState(new JittedCodeEvaluator(_roslyn, new JittedCodeModuleWeaver()))
            {
                SemanticModel = _model,
                FluentToOriginalQueryMap = new Dictionary<SyntaxNode, NodeInfo>(),
                FluentLambdaToOriginalNodeMap = new Dictionary<SyntaxNode, NodeInfo>()
            };
            state.SetInvocationParts(_query, _query, false, false);
            FluentPart where = state.Parts.Single(p => p.OperationName == "Where");
            FlowGraphAnalyzer analyzer = state.GetOrCeateSpecificLinqGraphAnalyzer(where);

            // The query delegate reads its own parameters: the frame's items, and the instance whose Factor the lambda reads.
            string queryDelegate = _evaluated.Single();
            Assert.Contains("(global::System.Int32[] items_SolvaVex, global::SolvaVex.Tests.FluentAnalysis.Numbers this_SolvaVex) =>", queryDelegate);
            Assert.Contains("this_SolvaVex.Factor", queryDelegate);
            // Where (operator 1) let the even items through; Select (operator 2) mapped each of them.
            Assert.Equal(new[] { 0, 2, 4 }, Enumerable.Range(0, 6).Where(i => analyzer.GetProducedIndexes(where.OperationIndex, i).Length == 0));
            Assert.All(Enumerable.Range(0, 3), i => Assert.Single(analyzer.GetProducedIndexes(where.OperationIndex + 1, i)));

            // The items themselves stay in the debugged program: what Where consumed, what its lambda was called with, what it passed.
            DebugValue[] results = new FlowExecutionService(state, null).GetPartExecutionResult(where);
            Assert.Equal(new object[] { 1, 2, 3, 4, 5, 6 }, results[0].DataMembers.Select(v => v.PrimitiveValue));
            Assert.Equal(new object[] { 1, 2, 3, 4, 5, 6 }, results[1].DataMembers.Select(v => v.PrimitiveValue));
            Assert.Equal(new object[] { 2, 4, 6 }, results[2].DataMembers.Select(v => v.PrimitiveValue));
        }

        [Fact]
        public void QueryTheExpressionEvaluatorRejectsIsReportedWithItsMessageAndNotRun()
        {
            _compileError = "error CS0122: 'Numbers.Factor' is inaccessible due to its protection level";
            var graphRewriter = new FlowGraphSyntaxRewriter(_query, _model);
            graphRewriter.Visit(_query);
            var evaluator = new JittedCodeEvaluator(_roslyn, new JittedCodeModuleWeaver());
            evaluator.CreateInvocationToGeneratePE(graphRewriter.BuildGraphNode, _query, _query, typeof(FlowGraph));

            JittedCodeEvaluatorResult result = evaluator.GetOrCreateJittedCodeExpression(graphRewriter.BuildGraphNode);

            Assert.Null(result.InvocationExpression);
            Assert.Equal(_compileError, result.Error.UserMessage);
            Assert.Same(result, evaluator.GetOrCreateJittedCodeExpression(graphRewriter.BuildGraphNode));
            Assert.Single(_evaluated);
        }

        [Fact]
        public void QueryTakenOutOfItsFileKeepsItsStaticUsingsTupleNamesAndAssembly()
        {
            InvocationExpressionSyntax query = FindQuery("described");
            var graphRewriter = new FlowGraphSyntaxRewriter(query, _model);
            graphRewriter.Visit(query);
            var evaluator = new JittedCodeEvaluator(_roslyn, new JittedCodeModuleWeaver());
            evaluator.CreateInvocationToGeneratePE(graphRewriter.BuildGraphNode, query, query, typeof(FlowGraph));

            JittedCodeEvaluatorResult result = evaluator.GetOrCreateJittedCodeExpression(graphRewriter.BuildGraphNode);

            Assert.Null(result.Error);
            string queryDelegate = _evaluated.Single();
            Assert.Contains("global::System.Math.Max(", queryDelegate);
            Assert.Contains("t.Item2 > t.Item1", queryDelegate);
            var graph = (FlowGraph)RunInTheFrame(result.InvocationExpression, new Numbers { Factor = 3 }, new[] { 1, 2, 3, 4 });
            string assembly = typeof(Numbers).Assembly.GetName().Name;
            Assert.Equal(new[] { "1 of " + assembly, "2 of " + assembly }, (List<string>)graph.Result);
        }
    }
}
