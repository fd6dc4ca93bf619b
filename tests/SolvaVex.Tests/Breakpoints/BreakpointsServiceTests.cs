using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DebuggerShared.Services;
using EnvDTE;
using EnvDTE90a;
using Moq;
using SolvaVex.DebuggerSharedPro.Services;
using SolvaVex.Infrastructure.Common.Services;
using Xunit;

namespace SolvaVex.Tests.Breakpoints
{
    [Collection("Visual Studio services")]
    public class BreakpointsServiceTests : IDisposable
    {
        private const string Marker = "SolvaVexBreakpoint";
        private readonly string _file = Path.Combine(Path.GetTempPath(), "Loop-" + Guid.NewGuid().ToString("N") + ".cs");
        private readonly FakeVisualStudio _visualStudio = new FakeVisualStudio();
        private readonly Subscriber _subscriber = new Subscriber(Marker);
        private readonly BreakpointsService _service;

        public BreakpointsServiceTests()
        {
            File.WriteAllText(_file, "class Loop\n{\n    void Run(int x)\n    {\n        x++;\n        x--;\n    }\n}\n");
            VisualStudioServices.Initialize(_visualStudio);
            _service = new BreakpointsService(new BreakpointLocator(new Mock<IWorkspaceProviderSpecific>().Object), new BufferChangedListener(), null);
            _service.Subscribe(_subscriber);
        }

        public void Dispose()
        {
            File.Delete(_file);
        }

        private DebuggerBreakpointInfo NewBreakpoint(int line, string condition) =>
            new DebuggerBreakpointInfo(new BreakpointIdentifier(Marker, Guid.NewGuid()))
            {
                Location = new FileBreakpointLocation(_file, line, 1),
                AdditionalData = new ConditionalBreakpointAdditionalData { UserDefinedCondition = condition },
                Condition = "(" + condition + ")",
                BreakWhenHit = true,
                Enabled = true
            };

        [Fact]
        public void BreakpointIsAddedToTheDebuggerDisabledEnabledAndDeletedByItsIdentifier()
        {
            _service.Start();
            DebuggerBreakpointInfo added = _service.AddOrUpdateBreakpoint(NewBreakpoint(5, "x > 1"));

            Breakpoint3 inDebugger = _visualStudio.Breakpoints.Single();
            Assert.Equal("(x > 1)", inDebugger.Condition);
            Assert.True(BreakpointTagHelper.TryParse(inDebugger.Tag, out var identifier, out var data));
            Assert.Equal(added.Identifier, identifier);
            Assert.Equal("x > 1", data.UserDefinedCondition);
            Assert.Equal(new FileLocation(_file, new DebuggerPosition(5, 9)), added.ActualLocation);
            Assert.Same(added, _subscriber.Added.Single());
            Assert.Same(added, _service.GetBreakpointsForSubscriber(_subscriber).Single());

            _service.EnableBreakpoint(new BreakpointIdentifier(Marker, added.Identifier.Guid), false);
            Assert.False(inDebugger.Enabled);
            Assert.False(_subscriber.Updated.Single().Enabled);

            _service.DeleteBreakpoint(new BreakpointIdentifier(Marker, added.Identifier.Guid));
            Assert.Equal(0, _visualStudio.Breakpoints.Count);
            Assert.Same(added, _subscriber.Deleted.Single());
            Assert.Empty(_service.GetBreakpointsForSubscriber(_subscriber));
        }

        [Fact]
        public void BreakpointsChangedInVisualStudioAreFollowed()
        {
            var identifier = new BreakpointIdentifier(Marker, Guid.NewGuid());
            Breakpoint3 restored = _visualStudio.Breakpoints.Create(dbgBreakpointLocationType.dbgBreakpointLocationTypeFile, _file, 6, 1, "",
                BreakpointTagHelper.ToString(identifier, new ConditionalBreakpointAdditionalData()));
            _visualStudio.Breakpoints.Create(dbgBreakpointLocationType.dbgBreakpointLocationTypeFile, _file, 5, 1, ""); // the user's own

            _service.Start();

            Assert.Equal(identifier, _subscriber.Added.Single().Identifier);
            Assert.Equal(6, _subscriber.Added.Single().ActualLocation.Location.Line);

            restored.Delete();
            _visualStudio.RunCommand();

            Assert.Equal(identifier, _subscriber.Deleted.Single().Identifier);
            Assert.Empty(_service.GetBreakpointsForSubscriber(_subscriber));
        }

        [Fact]
        public void BreakpointLastHitIsFoundAgainAfterItsUpdateUntilTheDebuggerRuns()
        {
            _service.Start();
            DebuggerBreakpointInfo first = _service.AddOrUpdateBreakpoint(NewBreakpoint(5, "x > 1"));
            _visualStudio.Hit(_visualStudio.Breakpoints.Single());

            DebuggerBreakpointInfo update = NewBreakpoint(5, "x > 2");
            _service.AddOrUpdateBreakpoint(update);

            Assert.Same(update, _service.GetBreakpointLastHit());
            Assert.Equal("(x > 2)", _visualStudio.Breakpoints.Single().Condition);
            Assert.Same(first, _subscriber.Deleted.Single());

            _visualStudio.EnterRunMode();
            Assert.Null(_service.GetBreakpointLastHit());
        }

        [Fact]
        public void SecondSubscriberWithTheSameTagIsRefused()
        {
            Assert.Throws<InvalidOperationException>(() => _service.Subscribe(new Subscriber(Marker)));
            Assert.Throws<ArgumentException>(() => _service.Subscribe(new Subscriber(" ")));
        }

        private class Subscriber : IRespondToBreakpointChanges
        {
            public Subscriber(string tag) => Tag = tag;

            public string Tag { get; }
            public readonly List<DebuggerBreakpointInfo> Added = new List<DebuggerBreakpointInfo>();
            public readonly List<DebuggerBreakpointInfo> Deleted = new List<DebuggerBreakpointInfo>();
            public readonly List<DebuggerBreakpointInfo> Updated = new List<DebuggerBreakpointInfo>();

            public void OnBreakpointAdded(DebuggerBreakpointInfo bp) => Added.Add(bp);
            public void OnBreakpointDeleted(DebuggerBreakpointInfo bp) => Deleted.Add(bp);
            public void OnBreakpointUpdated(DebuggerBreakpointInfo bp) => Updated.Add(bp);
            public void OnBreakpointLocationChanged(DebuggerBreakpointInfo bp) { }
        }
    }
}
