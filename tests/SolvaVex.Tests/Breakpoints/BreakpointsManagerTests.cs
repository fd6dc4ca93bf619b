using System;
using System.Linq;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using DebuggerShared.UI;
using DebuggerShared.UI.AddSetterBreakpoints;
using EnvDTE90a;
using Moq;
using SolvaVex.DebuggerSharedPro.Commands.QuickActions.Tracepoint;
using SolvaVex.DebuggerSharedPro.Services;
using SolvaVex.DebuggerSharedPro.Visualizer.TracePoints.ContextActions;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using Xunit;

namespace SolvaVex.Tests.Breakpoints
{
    [Collection("Visual Studio services")]
    public class BreakpointsManagerTests
    {
        private readonly FakeVisualStudio _visualStudio = new FakeVisualStudio();
        private readonly BreakpointsManager _manager;

        public BreakpointsManagerTests()
        {
            VisualStudioServices.Initialize(_visualStudio);
            var service = new BreakpointsService(new BreakpointLocator(new Mock<IWorkspaceProviderSpecific>().Object), new BufferChangedListener(), null);
            _manager = new BreakpointsManager(new Mock<IRoslynServices>().Object, service,
                new BreakpointOnPropertyHelper(new SymbolFinder(), new ExpressionEvaluationCache()));
            service.Start();
        }

        private static SetterBreakpointAdditionalData SetterOnInstance(bool canHaveObjectId) => new SetterBreakpointAdditionalData
        {
            ClassName = "Loop", PropertyName = "Count", CanHaveObjectId = canHaveObjectId, ObjectId = "$1",
            BreakpointTargetType = BreakpointTargetType.ObjectInstance, UserDefinedCondition = "value > 1"
        };

        [Fact]
        public void SetterBreakpointOnAnInstanceIsConditionedOnItsObjectIdThenDisabledAndDeleted()
        {
            BreakpointInfo added = _manager.AddSetterBreakpoint(new FunctionBreakpointLocation("Loop.set_Count", 0, 0), SetterOnInstance(true));

            Breakpoint3 inDebugger = _visualStudio.Breakpoints.Single();
            Assert.Equal("(value > 1)&&(this == $1)", inDebugger.Condition);
            Assert.Same(added, _manager.Items.Single());

            _manager.EnableBreakpoint(added.Identifier, false);
            Assert.False(inDebugger.Enabled);
            Assert.False(_manager.Items.Single().Enabled);

            _manager.DeleteBreakpoint(_manager.Items.Single());
            Assert.Equal(0, _visualStudio.Breakpoints.Count);
            Assert.Empty(_manager.Items);
        }

        [Fact]
        public void SetterTracepointOnAnInstanceIsConditionedOnItsObjectId()
        {
            // As made from a value, then limited to its object; the condition is composed as TracepointsManager does
            // (which builds a WPF view model, so it is not built here).
            var data = new TracepointAdditionalData { ClassName = "Loop", PropertyName = "Count", CanHaveObjectId = true, ObjectId = "$1" };
            data.BreakpointKind |= BreakpointInfoKind.WithinConditionalStatement;
            data.BreakpointTargetType = BreakpointTargetType.ObjectInstance;

            _manager.AddOrUpdateBreakpoint(Guid.NewGuid(), new FunctionBreakpointLocation("Loop.set_Count", 0, 0), data);

            Assert.Equal("(this == $1)", _visualStudio.Breakpoints.Single().Condition);
        }

        [Fact]
        public void ASetterBreakpointGetsItsGlyphOnceTheDebuggerGivesItALocation()
        {
            var glyphs = new SetterBreakpointMarginItemsProvider(_manager, new IMenuItemBuilder<BreakpointContext>[0]);
            var bp = new DebuggerBreakpointInfo(new BreakpointIdentifier("SolvaVex", Guid.NewGuid()))
                { Location = new FunctionBreakpointLocation("Loop.set_Count", 0, 0), AdditionalData = SetterOnInstance(true) };
            _manager.OnBreakpointAdded(bp);
            bp.ActualLocation = new FileLocation(@"C:\Loop.cs", new DebuggerPosition(12, 9));
            _manager.OnBreakpointAdded(bp);

            Assert.Equal(12, glyphs.GetMarginItems(@"C:\Loop.cs", new Microsoft.VisualStudio.Text.Span(0, 20)).Single().LineNumber);
        }

        [Fact]
        public void SetterBreakpointOnAnInstanceWithoutObjectIdIsRefused()
        {
            Assert.Throws<InvalidOperationException>(() =>
                _manager.AddSetterBreakpoint(new FunctionBreakpointLocation("Loop.set_Count", 0, 0), SetterOnInstance(false)));
            Assert.Equal(0, _visualStudio.Breakpoints.Count);
        }
    }
}
