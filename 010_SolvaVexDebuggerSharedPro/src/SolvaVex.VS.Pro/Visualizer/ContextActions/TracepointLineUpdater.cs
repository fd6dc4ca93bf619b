/*
 * Exports to MEF, as a shared part, the ILineUpdater for tracepoints, pairing TracepointInfo with
 * TracepointEditorViewModel; the LineUpdater base supplies all behaviour, using the injected
 * IMarginItemFinder and TracepointEditorWindowController that the constructor passes on.
 */
using System.ComponentModel.Composition;
using DebuggerShared.QuickActions;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.Tracepoints;
using SolvaVex.DebuggerSharedPro.Visualizer.TracePoints;
using SolvaVex.DebuggerSharedPro.Services;

namespace SolvaVex.DebuggerSharedPro.Visualizer.ContextActions
{
    [Export(typeof(ILineUpdater))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TracepointLineUpdater : LineUpdater<TracepointInfo, TracepointEditorViewModel>
    {
        [ImportingConstructor]
        public TracepointLineUpdater(IMarginItemFinder marginItemFinder, TracepointEditorWindowController controller) : base(marginItemFinder, controller)
        {
        }
    }
}
