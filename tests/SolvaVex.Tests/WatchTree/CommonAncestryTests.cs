using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.Model;
using Xunit;

namespace SolvaVex.Tests.WatchTree
{
    // The watch tree's compare mode shows the members of the values' common base class.
    public class CommonAncestryTests
    {
        private static readonly Compilation Compilation = CSharpCompilation.Create("Zoo",
            new[] { CSharpSyntaxTree.ParseText(@"
interface IPet {}
class Animal {}
class Dog : Animal, IPet {}
class Puppy : Dog {}
class Cat : Animal, IPet {}") },
            new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) });

        private static ITypeSymbol Type(string name) => Compilation.GetTypeByMetadataName(name);

        [Fact]
        public void CommonBaseClassIsTheMostDerivedSharedClass()
        {
            Assert.Equal("Animal", CommonAncestry.GetCommonBaseClass(new[] { Type("Puppy"), Type("Cat") }).Name);
            Assert.Equal("Dog", CommonAncestry.GetCommonBaseClass(new[] { Type("Puppy"), Type("Dog") }).Name);
        }

        [Fact]
        public void UnrelatedUnknownOrNoTypesShareOnlyObject()
        {
            Assert.Equal(SpecialType.System_Object, CommonAncestry.GetCommonBaseClass(new[] { Type("Dog"), Compilation.GetSpecialType(SpecialType.System_String) }).SpecialType);
            Assert.Equal(SpecialType.System_Object, CommonAncestry.GetCommonBaseClass(new[] { Type("Dog"), null }).SpecialType);
            Assert.Equal(SpecialType.System_Object, CommonAncestry.GetCommonBaseClass(new ITypeSymbol[0]).SpecialType);
        }

        [Fact]
        public void CommonInterfacesAreThoseEveryTypeImplements()
        {
            Assert.Equal(new[] { "IPet" }, CommonAncestry.GetCommonInterfaces(new[] { Type("Puppy"), Type("Cat") }).Select(i => i.Name));
        }
    }
}
