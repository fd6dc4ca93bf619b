using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DebuggerShared.Visualizer.FluentAnalysis;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis;

namespace SolvaVex.Tests.FluentAnalysis
{
    /// <summary>A method's source with one LINQ statement, compiled with Roslyn as the extension sees it.</summary>
    internal class FluentQuery
    {
        private static readonly MetadataReference[] References =
        {
            MetadataReference.CreateFromFile(typeof(object).Assembly.Location),
            MetadataReference.CreateFromFile(typeof(Enumerable).Assembly.Location),
            MetadataReference.CreateFromFile(typeof(FlowGraph).Assembly.Location)
        };

        public FluentQuery(string classSource)
        {
            Tree = CSharpSyntaxTree.ParseText("using System; using System.Collections.Generic; using System.Linq;\n" + classSource);
            Compilation = Create("Debuggee", Tree);
            Model = Compilation.GetSemanticModel(Tree);
            Statement = Tree.GetRoot().DescendantNodes().OfType<LocalDeclarationStatementSyntax>().Single();
        }

        public SyntaxTree Tree { get; }
        public CSharpCompilation Compilation { get; }
        public SemanticModel Model { get; }
        public StatementSyntax Statement { get; }

        /// <summary>The top-most LINQ expression of the statement, as the extension finds it.</summary>
        public InvocationExpressionSyntax FindQuery()
        {
            return (InvocationExpressionSyntax)new TopMostLinqExpressionFinder().FindTopMostLinqExpressions(Statement, Model, false).Single();
        }

        public static CSharpCompilation Create(string name, params SyntaxTree[] trees)
        {
            return CSharpCompilation.Create(name + Guid.NewGuid().ToString("N"), trees, References,
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        }

        /// <summary>Compiles a class and runs its static method (standing for the debugged program).</summary>
        public static object Run(string classSource, string typeName, string methodName, params object[] arguments)
        {
            var compilation = Create("Probe", CSharpSyntaxTree.ParseText("using System; using System.Collections.Generic; using System.Linq;\n" + classSource));
            using (var stream = new MemoryStream())
            {
                var emit = compilation.Emit(stream);
                if (!emit.Success)
                {
                    throw new InvalidOperationException(string.Join(Environment.NewLine, emit.Diagnostics));
                }
                var assembly = Assembly.Load(stream.ToArray());
                return assembly.GetType(typeName).GetMethod(methodName).Invoke(null, arguments);
            }
        }
    }
}
