/*
 * Exports to MEF, as a shared part, the ILineUpdater for setter breakpoints, pairing
 * BreakpointInfo with SetterBreakpointEditorViewModel; its constructor only forwards the injected
 * IMarginItemFinder and SetterBreakpointWindowController to the LineUpdater base, which holds all
 * of the behaviour.
 */
using System.ComponentModel.Composition;
using DebuggerShared.QuickActions;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ContextActions;
using SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints;
using SolvaVex.DebuggerSharedPro.Visualizer.TracePoints;

namespace SolvaVex.DebuggerSharedPro.Visualizer.ContextActions
{
    [Export(typeof(ILineUpdater))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SetterBreakpointLineUpdater : LineUpdater<BreakpointInfo, SetterBreakpointEditorViewModel>
    {
        [ImportingConstructor]
        public SetterBreakpointLineUpdater(IMarginItemFinder marginItemFinder, SetterBreakpointWindowController controller) : base(
            marginItemFinder, controller)
        {
        }
    }
}
