using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using SolvaVex.Infrastructure.Roslyn;
using SolvaVex.Infrastructure.Roslyn.FindingTypes;
using Xunit;

namespace SolvaVex.Tests.InfrastructureRoslyn
{
    public class RoslynServicesTests
    {
        private const string Source = @"using System.Collections.Generic;
namespace Shop
{
    public class Order
    {
        public class Line { public int Count; }

        public void Process(List<Line> lines)
        {
            var total = lines[0].Count;
            System.Console.WriteLine(Compute(total).ToString());
        }

        int Compute(int x) => x;
    }
}";

        private static readonly SyntaxTree Tree = CSharpSyntaxTree.ParseText(Source);

        private static readonly CSharpCompilation Compilation = CSharpCompilation.Create("shop", new[] { Tree },
            new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) },
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));

        private static int PositionOf(string text) => Source.IndexOf(text);

        private static DebuggerTypeStringAnalyzer AnalyzerInProcess() =>
            new DebuggerTypeStringAnalyzer(Compilation.GetSemanticModel(Tree), PositionOf("var total"));

        [Fact]
        public void DebuggerTypeStringsResolveToTheSymbolsOfTheCompilationAtThePosition()
        {
            var analyzer = AnalyzerInProcess();

            var generic = (INamedTypeSymbol)analyzer.GetTypeInfo("System.Collections.Generic.List<int>").Symbol;
            Assert.Equal("List", generic.Name);
            Assert.Equal(SpecialType.System_Int32, generic.TypeArguments.Single().SpecialType);

            var nested = analyzer.GetTypeInfo("Shop.Order.Line").Symbol;
            Assert.Equal(Compilation.GetTypeByMetadataName("Shop.Order+Line"), nested);

            var array = Assert.IsAssignableFrom<IArrayTypeSymbol>(analyzer.GetTypeInfo("Shop.Order.Line[]").Symbol);
            Assert.Equal(nested, array.ElementType);

            Assert.Equal(Compilation.GetTypeByMetadataName("Shop.Order"), analyzer.GetTypeInfo("Order").Symbol);
        }

        [Fact]
        public void AnUnknownTypeStringIsReportedAsAnErrorType()
        {
            var typeInfo = AnalyzerInProcess().GetTypeInfo("Shop.Basket");

            Assert.Equal(TypeKind.Error, typeInfo.Symbol.TypeKind);
            Assert.Equal("Shop.Basket", typeInfo.Syntax.ToString());
        }

        [Fact]
        public void AConcreteTypeThatNamesAMethodFallsBackToTheDeclaredType()
        {
            var typeInfo = AnalyzerInProcess().GetTypeInfo("Shop.Order.Compute", "System.Func<int, int>");

            Assert.Same(typeInfo.DeclaredType, typeInfo.ConcreteType);
            Assert.Equal("Func", typeInfo.ConcreteType.Symbol.Name);
        }

        [Fact]
        public void TheCachingAnalyzerResolvesEachTypeStringOnce()
        {
            var analyzer = new CachingDebuggerTypeStringAnalyzer(Compilation.GetSemanticModel(Tree), PositionOf("var total"));

            Assert.Same(analyzer.GetTypeInfo("Shop.Order.Line"), analyzer.GetTypeInfo("Shop.Order.Line"));
        }

        [Fact]
        public void CompleteExpressionFinderWidensANameToItsMemberAccessOrInvocation()
        {
            Assert.Equal("lines[0].Count",
                CompleteExpressionFinder.GetCompleteExpressionAt(Tree, PositionOf("].Count") + 3).ToString());
            Assert.Equal("Compute(total)",
                CompleteExpressionFinder.GetCompleteExpressionAt(Tree, PositionOf("Compute(total)") + 2).ToString());
            Assert.Equal("Compute(total).ToString()",
                CompleteExpressionFinder.GetCompleteExpressionAt(Tree, PositionOf("ToString")).ToString());
            Assert.Null(CompleteExpressionFinder.GetCompleteExpressionAt(Tree, PositionOf("public void")));
        }

        [Fact]
        public void AnAssemblysIdentityAndReferencesAreReadFromItsMetadata()
        {
            var metadata = AssemblyMetadata.CreateFromFile(typeof(Enumerable).Assembly.Location);

            Assert.Equal("System.Core", metadata.GetIdentity().Name);
            Assert.Contains(metadata.GetReferencedAssembliesIdentities(), identity => identity.Name == "mscorlib");
        }
    }
}
