/*
 * Holds one MEF-shared record of which fluent part last had a tree selected in its data tip, and
 * whether that tree was its source tree; the scrubbing behavior reads it to choose which index to
 * move. Both writers skip while _listenToChanges reads false and make their assignments inside the
 * scope from ToggleIfDefault.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Extension_Methods.Helpers;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;

namespace SolvaVex.DebuggerSharedPro.Visualizer.FluentAnalysis.FluentExpressionDataTip
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class FluentPartDataTipSharedState
    {
        private readonly DisposableBooleanFlag _listenToChanges = true;

        public FluentPart SelectedPart { get; private set; }

        public bool? SourceTreeSelected { get; private set; }

        public void UpdateIsSourceTreeSelected(FluentPart fluentPart, bool isSourceTreeSelected)
        {
            if (!_listenToChanges)
            {
                return;
            }
            using (_listenToChanges.ToggleIfDefault())
            {
                SelectedPart = fluentPart;
                SourceTreeSelected = isSourceTreeSelected;
            }
        }

        public void Clear()
        {
            if (!_listenToChanges)
            {
                return;
            }
            using (_listenToChanges.ToggleIfDefault())
            {
                // After Clear, NeedToUpdateSourceIndex finds no matching part, so scrubbing moves
                // the destination index.
                SelectedPart = null;
                SourceTreeSelected = null;
            }
        }
    }
}
