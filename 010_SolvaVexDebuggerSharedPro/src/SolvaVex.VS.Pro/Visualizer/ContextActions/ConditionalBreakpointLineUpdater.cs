/*
 * Exports to MEF, as a shared part, the ILineUpdater for conditional breakpoints, pairing
 * BreakpointInfo with ConditionalBreakpointEditorViewModel; all of its behaviour comes from the
 * LineUpdater base, which receives the injected margin item finder and editor window controller.
 */
using System.ComponentModel.Composition;
using DebuggerShared.QuickActions;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ContextActions;

namespace SolvaVex.DebuggerSharedPro.Visualizer.ContextActions
{
    [Export(typeof(ILineUpdater))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ConditionalBreakpointLineUpdater: LineUpdater<BreakpointInfo, UI.AddSetterBreakpoints.ConditionalBreakpointEditorViewModel>
    {
        [ImportingConstructor]
        public ConditionalBreakpointLineUpdater(IMarginItemFinder marginItemFinder, UI.AddSetterBreakpoints.ConditionalBreakpointEditorWindowController controller) : base(
            marginItemFinder, controller)
        {
        }
    }
}
