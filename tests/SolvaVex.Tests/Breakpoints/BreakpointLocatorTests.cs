using System;
using System.IO;
using DebuggerShared.Services;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Moq;
using SolvaVex.DebuggerSharedPro.Services;
using SolvaVex.Infrastructure.Common.Services;
using Xunit;

namespace SolvaVex.Tests.Breakpoints
{
    public class BreakpointLocatorTests : IDisposable
    {
        private const string Source =
@"namespace Shop
{
    // A customer of the shop.
    public class Customer
    {
        private string _name;

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
            }
        }

        public int Age { get; set; }

        public void Rename(string name)
        {
            var trimmed = name
                .Trim();
            Name = trimmed;
        }
    }
}
namespace Bank
{
    class Account
    {
        void Deposit(decimal amount) { }
        void Deposit(int cents) { }
    }
    class Audit
    {
        void Deposit(decimal amount) { }
    }
}
";
        private readonly string _file = Path.Combine(Path.GetTempPath(), "Customer-" + Guid.NewGuid().ToString("N") + ".cs");
        private readonly BreakpointLocator _locator;

        public BreakpointLocatorTests()
        {
            File.WriteAllText(_file, Source);
            var workspace = new AdhocWorkspace();
            var project = workspace.AddProject("Shop", LanguageNames.CSharp);
            workspace.AddDocument(DocumentInfo.Create(DocumentId.CreateNewId(project.Id), "Customer.cs", filePath: _file,
                loader: TextLoader.From(TextAndVersion.Create(SourceText.From(Source), VersionStamp.Create(), _file))));
            var provider = new Mock<IWorkspaceProviderSpecific>();
            provider.Setup(p => p.GetWorkspace()).Returns(workspace);
            _locator = new BreakpointLocator(provider.Object);
        }

        public void Dispose() => File.Delete(_file);

        [Theory]
        [InlineData(22, 1, 21, 13)] // the second line of a statement: its start
        [InlineData(12, 1, 12, 13)] // the opening brace of a setter
        [InlineData(17, 30, 17, 31)] // an auto-property's set, right of its get
        public void FileBreakpointStandsAtTheCodeOfItsLine(int line, int column, int expectedLine, int expectedColumn)
        {
            FileLocation location = _locator.LocateBreakpoint(new FileBreakpointLocation(_file, line, column));

            Assert.Equal(new FileLocation(_file, new DebuggerPosition(expectedLine, expectedColumn)), location);
        }

        [Theory]
        [InlineData(3)] // a comment
        [InlineData(8)] // a property's declaration
        [InlineData(40)] // past the end of the file
        public void BreakpointAtALineWithNoCodeIsNotLocated(int line)
        {
            Assert.Null(_locator.LocateBreakpoint(new FileBreakpointLocation(_file, line, 1)));
        }

        [Fact]
        public void FunctionBreakpointStandsAtTheBodyOfItsSetterOrMethod()
        {
            Assert.Equal(new FileLocation(_file, new DebuggerPosition(12, 13)),
                _locator.LocateBreakpoint(new FunctionBreakpointLocation("Shop.Customer.set_Name", 1, 1)));
            Assert.Equal(new FileLocation(_file, new DebuggerPosition(20, 9)),
                _locator.LocateBreakpoint(new FunctionBreakpointLocation("Shop.Customer.Rename(string)", 1, 1)));
        }

        [Theory]
        [InlineData("Bank.Audit.Deposit(decimal)", 36, 38)] // not another type's method of that name
        [InlineData("Bank.Account.Deposit(int)", 32, 33)] // the overload of these parameters
        public void FunctionBreakpointStandsAtItsTypesOverload(string functionName, int line, int column)
        {
            Assert.Equal(new FileLocation(_file, new DebuggerPosition(line, column)),
                _locator.LocateBreakpoint(new FunctionBreakpointLocation(functionName, 1, 1)));
        }

        [Theory]
        [InlineData("Shop.Customer.set_Address")] // no such property
        [InlineData("Shop.Order.set_Name")] // a type without source in the solution
        public void FunctionWithoutSourceIsNotLocated(string functionName)
        {
            Assert.Null(_locator.LocateBreakpoint(new FunctionBreakpointLocation(functionName, 1, 1)));
        }
    }
}
