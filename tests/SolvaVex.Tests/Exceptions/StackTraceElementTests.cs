using System;
using System.Linq;
using System.Runtime.CompilerServices;
using DebuggerShared.Visualizer.Exceptions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using SolvaVex.DebuggerSharedPro.Visualizer.Exceptions;
using Xunit;

namespace SolvaVex.Tests.Exceptions
{
    public class StackTraceElementTests
    {
        [Fact]
        public void FramesOfTheDebuggedProcessAreTakenApart()
        {
            var method = new StackTraceElement(@"   at Shop.Orders.OrderService.Place(String customer, Int32& count) in C:\src\Shop\OrderService.cs:line 42");
            var getter = new StackTraceElement("   at Shop.Orders.Order.get_Total()");
            var constructor = new StackTraceElement("   at Shop.Orders.Order..ctor(Int32 id)");
            var separator = new StackTraceElement("--- End of stack trace from previous location where exception was thrown ---");

            Assert.True(method.ParsedSuccessfuly);
            Assert.Equal("Shop.Orders.OrderService.Place", method.MethodSignature);
            Assert.Equal("Shop.Orders.OrderService", method.MethodType);
            Assert.Equal("Place", method.MethodOrPropertyName);
            Assert.Equal("(String customer, Int32& count)", method.GetAllParamsIncludingParanthesis());
            Assert.Equal(@"C:\src\Shop\OrderService.cs", method.SourceFile);
            Assert.Equal(42, method.LineNumber);
            Assert.False(method.IsProperty);

            Assert.True(getter.IsProperty);
            Assert.Equal("Total", getter.MethodOrPropertyName);
            Assert.False(getter.HasSourceFile);
            Assert.Null(getter.LineNumber);

            Assert.Equal("Shop.Orders.Order", constructor.MethodType);
            Assert.Equal(".ctor", constructor.MethodOrPropertyName);

            Assert.False(separator.ParsedSuccessfuly);
            Assert.Equal(separator.ToString(), separator.MethodSignature);
        }

        [Fact]
        public void AFrameMatchesTheOverloadWithItsParametersOrTheProperty()
        {
            var tree = CSharpSyntaxTree.ParseText(@"namespace Shop.Orders {
                class OrderService { void Place(string customer, ref int count) {} void Place(string customer) {} void Place(string[] customers) {} }
                class Order { int Total => 1; } }");
            var compilation = CSharpCompilation.Create("Shop", new[] {tree}, new[] {MetadataReference.CreateFromFile(typeof(object).Assembly.Location)});
            var service = compilation.GetTypeByMetadataName("Shop.Orders.OrderService");

            var byRef = new StackTraceElement("   at Shop.Orders.OrderService.Place(String customer, Int32& count)")
                .MatchSymbolsToFrame(service.GetMembers("Place"));
            var array = new StackTraceElement("  at Shop.Orders.OrderService.Place (System.String[] customers) [0x00001] in <filename unknown>:0")
                .MatchSymbolsToFrame(service.GetMembers("Place"));
            var property = new StackTraceElement("   at Shop.Orders.Order.get_Total()")
                .MatchSymbolsToFrame(compilation.GetTypeByMetadataName("Shop.Orders.Order").GetMembers("Total"));

            Assert.Equal(RefKind.Ref, Assert.IsAssignableFrom<IMethodSymbol>(Assert.Single(byRef)).Parameters[1].RefKind);
            Assert.IsAssignableFrom<IArrayTypeSymbol>(Assert.IsAssignableFrom<IMethodSymbol>(Assert.Single(array)).Parameters[0].Type);
            Assert.IsAssignableFrom<IPropertySymbol>(Assert.Single(property));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Fail(string message) => throw new InvalidOperationException(message);

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Wrap()
        {
            try
            {
                Fail("inner");
            }
            catch (Exception e)
            {
                throw new ApplicationException("outer", e);
            }
        }

        [Fact]
        public void TheFramesOfARealExceptionChainAreParsedAndComparedByTheirText()
        {
            var outer = Assert.Throws<ApplicationException>(() => Wrap());
            var innerFrames = outer.InnerException.StackTrace.Split('\n').Select(l => new StackTraceElement(l)).ToList();
            var outerFrames = outer.StackTrace.Split('\n').Select(l => new StackTraceElement(l)).ToList();
            var comparer = new StackTraceElementEqualityComparer();

            Assert.All(innerFrames.Concat(outerFrames), f => Assert.True(f.ParsedSuccessfuly, f.ToString()));
            Assert.Equal(typeof(StackTraceElementTests).FullName, innerFrames[0].MethodType);
            Assert.Equal(new[] {nameof(Fail), nameof(Wrap)}, innerFrames.Select(f => f.MethodOrPropertyName));
            Assert.Equal(nameof(Wrap), outerFrames[0].MethodOrPropertyName);

            Assert.True(comparer.Equals(innerFrames[1], new StackTraceElement(innerFrames[1].ToString())));
            Assert.False(comparer.Equals(innerFrames[1], outerFrames[0])); // the same method, thrown from another line
            Assert.Equal(comparer.GetHashCode(innerFrames[0]), comparer.GetHashCode(new StackTraceElement(innerFrames[0].ToString())));
        }
    }
}
