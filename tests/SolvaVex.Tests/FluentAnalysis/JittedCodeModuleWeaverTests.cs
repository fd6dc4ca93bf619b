using System;
using System.IO;
using System.Linq;
using DebuggerShared.Visualizer.FluentAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Mono.Cecil;
using P_F_A.Debugger.Probe.Interception;
using SolvaVex.DebuggerSharedPro.Services.JittedCodeEvaluator;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.GraphAnalyzer;
using SolvaVex.Infrastructure.Common;
using Xunit;

namespace SolvaVex.Tests.FluentAnalysis
{
    // It writes Consts.PEPath, as JittedCodeEvaluatorTests' expression evaluator does: not both at once.
    [Collection("Visual Studio services")]
    public class JittedCodeModuleWeaverTests
    {
        /// <summary>
        /// Compiles the rewritten query as the expression evaluator does (type <c>&lt;&gt;x</c>, method <c>&lt;&gt;m0</c> taking
        /// the frame's values and returning the query as a delegate) and writes it to <see cref="Consts.PEPath"/>.
        /// </summary>
        private static void CompileAsTheExpressionEvaluator(string queryBody)
        {
            var source = "using System; using System.Collections.Generic; using System.Linq;\n" +
                         "public static class X { public static object M0(int[] items) { return new Func<int[], DebuggerShared.Visualizer.FluentAnalysis.FlowGraph>(items_SolvaVex => " +
                         queryBody + "); } }";
            var compilation = FluentQuery.Create("Query", CSharpSyntaxTree.ParseText(source));
            using (var stream = new MemoryStream())
            {
                var emit = compilation.Emit(stream);
                Assert.True(emit.Success, string.Join(Environment.NewLine, emit.Diagnostics));
                stream.Position = 0;
                using (var assembly = AssemblyDefinition.ReadAssembly(stream))
                {
                    var type = assembly.MainModule.GetType("X");
                    type.Name = "<>x";
                    type.Methods.Single(m => m.Name == "M0").Name = "<>m0";
                    assembly.Write(Consts.PEPath);
                }
            }
        }

        [Fact]
        public void WovenQuery_RunsThroughTheProbeAndRecordsTheFlow()
        {
            var query = new FluentQuery("public static class Numbers { public static object Run(int[] items) { var result = items.Where(x => x % 2 == 0).Select(x => x * 10).ToList(); return result; } }");
            var rewriter = new FlowGraphSyntaxRewriter(query.FindQuery(), query.Model);
            rewriter.Visit(query.FindQuery());
            CompileAsTheExpressionEvaluator(rewriter.BuildGraphNode.ToFullString().Replace("items", "items_SolvaVex"));

            string wovenPath;
            var resolver = new DefaultAssemblyResolver();
            resolver.AddSearchDirectory(Path.GetDirectoryName(typeof(FlowGraph).Assembly.Location));
            using (var assembly = AssemblyDefinition.ReadAssembly(Consts.PEPath, new ReaderParameters { AssemblyResolver = resolver }))
            {
                wovenPath = new JittedCodeModuleWeaver().Weave(assembly, resolver);
            }

            using (var woven = AssemblyDefinition.ReadAssembly(wovenPath))
            {
                Assert.Empty(woven.MainModule.GetType("<>x").Methods.Single(m => m.Name == "<>m0").Parameters);
                var ignoredAccessChecks = woven.CustomAttributes.Where(a => a.AttributeType.Name == "IgnoresAccessChecksToAttribute")
                    .Select(a => (string)a.ConstructorArguments.Single().Value);
                Assert.Equal(woven.MainModule.AssemblyReferences.Select(r => r.Name).OrderBy(n => n), ignoredAccessChecks.OrderBy(n => n));
            }

            // The debugged program runs the woven query through the probe, with the frame's values as arguments.
            var graph = (FlowGraph)InterceptionHelper.CallInspectionQueryMethod(wovenPath, new object[] { new[] { 1, 2, 3, 4, 5, 6 } }, new Type[0], new Type[0]);
            Assert.Equal(new[] { 20, 40, 60 }, (System.Collections.Generic.List<int>)graph.Result);
            var analyzer = new FlowGraphAnalyzer(FlowGraphProxy.DeserializeFromFile(graph.SerializeToFile()));
            Assert.Equal(new[] { 0, 2, 4 }, Enumerable.Range(0, 6).Where(i => analyzer.GetProducedIndexes(1, i).Length == 0));
        }
    }
}
