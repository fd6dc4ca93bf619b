using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EnvDTE;
using EnvDTE80;
using EnvDTE90a;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Debugger.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Moq;

namespace SolvaVex.Tests.Breakpoints
{
    // Visual Studio's debugger as the breakpoint service sees it through the DTE: a list of breakpoints
    // that can be added, changed and deleted, the breakpoint last hit, and the debugger's and commands' events.
    internal class FakeVisualStudio : IServiceProvider
    {
        public readonly FakeBreakpoints Breakpoints = new FakeBreakpoints();
        public readonly Mock<Debugger4> Debugger = new Mock<Debugger4>();
        // The members the COM interface Debugger declares apart from Debugger4's (the process, the thread …).
        public readonly Mock<EnvDTE.Debugger> PlainDebugger;
        public readonly Mock<DTE2> Dte = new Mock<DTE2> { DefaultValue = DefaultValue.Mock };
        public readonly Mock<IVsDebugger> ShellDebugger = new Mock<IVsDebugger>();
        public readonly Mock<IComponentModel> ComponentModel = new Mock<IComponentModel>();
        private readonly Mock<IVsObjectManager2> _objectManager = new Mock<IVsObjectManager2>();

        public FakeVisualStudio()
        {
            PlainDebugger = Debugger.As<EnvDTE.Debugger>();
            Debugger.SetupGet(d => d.Breakpoints).Returns(Breakpoints);
            Dte.SetupGet(d => d.Debugger).Returns(Debugger.Object);
            IVsLibrary2 library = new Mock<IVsLibrary2>().Object;
            _objectManager.Setup(m => m.FindLibrary(ref It.Ref<Guid>.IsAny, out library)).Returns(VSConstants.S_OK);
        }

        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(DTE)) return Dte.Object;
            if (serviceType == typeof(SVsShellDebugger)) return ShellDebugger.Object;
            if (serviceType == typeof(SComponentModel)) return ComponentModel.Object;
            if (serviceType == typeof(SVsObjectManager)) return _objectManager.Object;
            return null;
        }

        public void Hit(Breakpoint breakpoint) => Debugger.SetupGet(d => d.BreakpointLastHit).Returns(breakpoint);

        // The user changed breakpoints in Visual Studio (every command raises the change).
        public void RunCommand() => Mock.Get(Dte.Object.Events.CommandEvents).Raise(e => e.AfterExecute += null, "", 0, null, null);

        public void EnterRunMode() => Mock.Get(Dte.Object.Events.DebuggerEvents).Raise(e => e.OnEnterRunMode += null, dbgEventReason.dbgEventReasonGo);
    }

    internal class FakeBreakpoints : EnvDTE.Breakpoints
    {
        private readonly List<Breakpoint3> _items = new List<Breakpoint3>();

        public FakeBreakpoints(params Breakpoint3[] items) => _items.AddRange(items);

        public int Count => _items.Count;
        public DTE DTE => null;
        public EnvDTE.Debugger Parent => null;
        public Breakpoint Item(object index) => _items[(int)index - 1];
        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();

        public EnvDTE.Breakpoints Add(string Function = "", string File = "", int Line = 1, int Column = 1, string Condition = "",
            dbgBreakpointConditionType ConditionType = dbgBreakpointConditionType.dbgBreakpointConditionTypeWhenTrue,
            string Language = "", string Data = "", int DataCount = 1, string Address = "", int HitCount = 0,
            dbgHitCountType HitCountType = dbgHitCountType.dbgHitCountTypeNone)
        {
            Breakpoint3 added = string.IsNullOrEmpty(Function)
                ? Create(dbgBreakpointLocationType.dbgBreakpointLocationTypeFile, File, Line, Column, Condition)
                : Create(dbgBreakpointLocationType.dbgBreakpointLocationTypeFunction, Function, Line, Column, Condition);
            Mock.Get(added).SetupGet(b => b.HitCountTarget).Returns(HitCount);
            Mock.Get(added).SetupGet(b => b.HitCountType).Returns(HitCountType);
            return new FakeBreakpoints(added);
        }

        public Breakpoint3 Create(dbgBreakpointLocationType type, string place, int line, int column, string condition, string tag = null)
        {
            var breakpoint = new Mock<Breakpoint3>();
            breakpoint.SetupAllProperties();
            breakpoint.SetupGet(b => b.LocationType).Returns(type);
            breakpoint.SetupGet(b => b.File).Returns(type == dbgBreakpointLocationType.dbgBreakpointLocationTypeFile ? place : "");
            breakpoint.SetupGet(b => b.FunctionName).Returns(type == dbgBreakpointLocationType.dbgBreakpointLocationTypeFunction ? place : "");
            breakpoint.SetupGet(b => b.FileLine).Returns(line);
            breakpoint.SetupGet(b => b.FileColumn).Returns(column);
            breakpoint.SetupGet(b => b.FunctionLineOffset).Returns(line);
            breakpoint.SetupGet(b => b.FunctionColumnOffset).Returns(column);
            breakpoint.SetupGet(b => b.Condition).Returns(condition);
            breakpoint.SetupGet(b => b.Parent).Returns(() => breakpoint.Object);
            breakpoint.Setup(b => b.Delete()).Callback(() => _items.Remove(breakpoint.Object));
            // The debugger hands a breakpoint it stopped at over as a plain Breakpoint, whose members the COM interface declares apart.
            var plain = breakpoint.As<Breakpoint>();
            plain.SetupGet(b => b.Parent).Returns(() => breakpoint.Object);
            plain.SetupGet(b => b.LocationType).Returns(type);
            plain.SetupGet(b => b.File).Returns(type == dbgBreakpointLocationType.dbgBreakpointLocationTypeFile ? place : "");
            plain.SetupGet(b => b.FileLine).Returns(line);
            plain.SetupGet(b => b.FileColumn).Returns(column);
            breakpoint.Object.Enabled = true;
            breakpoint.Object.BreakWhenHit = true;
            breakpoint.Object.Tag = tag;
            _items.Add(breakpoint.Object);
            return breakpoint.Object;
        }

        public Breakpoint3 Single() => _items.Single();
    }
}
