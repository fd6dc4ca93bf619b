/*
 * Controller for the conditional breakpoint editor. It adds a file-location breakpoint, opens the
 * shared editor window on a clone of it, and saves edits back through BreakpointsManager under the
 * same identifier. It also lets other code append a clause to the condition shown in the open
 * editor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using DebuggerShared;
using DebuggerShared.Services;
using DebuggerShared.UI.AddSetterBreakpoints;
using EnvDTE;
using SolvaVex.DebuggerShared.UI;
using SolvaVex.DebuggerSharedPro.Services;

namespace SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ConditionalBreakpointEditorWindowController : BreakpointEditorWindowControllerBase<BreakpointInfo, ConditionalBreakpointEditorViewModel>
    {
        [ImportingConstructor]
        public ConditionalBreakpointEditorWindowController(BreakpointsManager manager, BreakpointOnPropertyHelper helper) : base(manager, helper)
        {
        }

        /// <summary>
        /// Throws when no editor is open, because CurrentlyEditedBreakpoint is then null. A null
        /// additionalData reuses the breakpoint's own data, and the breakpoint returned by
        /// AddOrUpdateBreakpoint becomes the edited one, which raises
        /// CurrentlyEditedBreakpointChanged.
        /// </summary>
        public void UpdateCurrentlyEditedBreakpoint(BreakpointInfoAdditionalDataBase additionalData)
        {
            if (CurrentlyEditedBreakpoint == null)
            {
                throw new InvalidOperationException("There is no currently edited tracepoint");
            }

            var data = additionalData ?? CurrentlyEditedBreakpoint.AdditionalData;

            // Uses the same Guid and location as the edited breakpoint, with no hit-count
            // condition.
            var breakpoint = BreakpointsManager.AddOrUpdateBreakpoint(CurrentlyEditedBreakpoint.Identifier.Guid, CurrentlyEditedBreakpoint.Location, data,
                data.UserDefinedCondition, null, 0, dbgHitCountType.dbgHitCountTypeNone);
            SetCurrentlyEditedBreakpoint(breakpoint);
        }
        public void AddConditionalBreakpoint(string file, int line, int column, string condition, bool isNewlyCreated)
        {
            var location = new FileBreakpointLocation(file, line, column);
            var additionalData = new ConditionalBreakpointAdditionalData();

            // A new Guid identifies the breakpoint, and the condition is passed here and also
            // written onto the returned breakpoint's additional data.
            var addedBreakpoint = BreakpointsManager.AddOrUpdateBreakpoint(Guid.NewGuid(), location, additionalData, condition, null, 0,
                dbgHitCountType.dbgHitCountTypeNone);
            addedBreakpoint.AdditionalData.UserDefinedCondition = condition;
            // The editor works on Clone()'s result rather than on the instance the manager
            // returned.
            OpenEditor(addedBreakpoint.Clone(), isNewlyCreated);
        }
        protected override SolvaVexModelessWindow CreateEditorWindow(BreakpointInfo info)
        {
            return CreateWindow<BreakpointEditorWindow>();
        }

        /// <summary>
        /// Joins the current condition and the new text with " &amp;&amp; ", dropping null or empty
        /// parts: "x &gt; 1" plus "y == 2" gives "x &gt; 1 &amp;&amp; y == 2", while an empty
        /// condition gives just "y == 2". Does nothing unless an editor with this view model is
        /// open.
        /// </summary>
        public void AddTextToCurrentlyEditedBreakpoint(string addedText)
        {
            if (!(EditorWindow?.DataContext is ConditionalBreakpointEditorViewModel viewModel))
            {
                return;
            }
            IEnumerable<string> ops = new[] { viewModel.Condition, addedText };
            viewModel.Condition = string.Join(" && ", ops.Where(op => !string.IsNullOrEmpty(op)));
        }
        /// <summary>
        /// True only while an editor is open on a breakpoint carrying
        /// ConditionalBreakpointAdditionalData.
        /// </summary>
        public bool CanAddToCurrentlyEditedBreakpoint()
        {
            if (CurrentlyEditedBreakpoint == null)
            {
                return false;
            }
            return CurrentlyEditedBreakpoint.AdditionalData is ConditionalBreakpointAdditionalData && IsEditorOpen;
        }
    }
}
