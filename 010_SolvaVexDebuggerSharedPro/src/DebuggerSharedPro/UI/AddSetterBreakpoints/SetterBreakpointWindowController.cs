/*
 * Controller for the setter breakpoint editor. It places a function breakpoint on a property's
 * setter, opens the shared editor window on a clone of it, and saves edits back through
 * BreakpointsManager under the same identifier.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared;
using DebuggerShared.Services;
using DebuggerShared.UI.AddSetterBreakpoints;
using EnvDTE;
using JetBrains.Annotations;
using SolvaVex.DebuggerShared.UI;
using SolvaVex.DebuggerSharedPro.Services;
using SolvaVex.DebuggerSharedPro.Visualizer.TracePoints;

namespace SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints
{
    [Export]
    public class SetterBreakpointWindowController : BreakpointEditorWindowControllerBase<BreakpointInfo, SetterBreakpointEditorViewModel>
    {
        #region Ctor & Init

        [ImportingConstructor]
        public SetterBreakpointWindowController([NotNull] BreakpointsManager manager, BreakpointOnPropertyHelper helper) : base(manager, helper)
        {
        }

        #endregion

        #region Public Api

        /// <summary>
        /// Throws unless an editor is open. A null additionalData keeps the breakpoint's own data,
        /// and the saved result replaces the edited breakpoint and raises
        /// CurrentlyEditedBreakpointChanged.
        /// </summary>
        public void UpdateCurrentlyEditedBreakpoint(BreakpointInfoAdditionalDataBase additionalData)
        {
            if (CurrentlyEditedBreakpoint == null)
            {
                throw new InvalidOperationException("There is no currently edited tracepoint");
            }

            var data = additionalData ?? CurrentlyEditedBreakpoint.AdditionalData;

            BreakpointInfo breakpoint = BreakpointsManager.AddOrUpdateBreakpoint(CurrentlyEditedBreakpoint.Identifier.Guid, CurrentlyEditedBreakpoint.Location, data,
                data.UserDefinedCondition, null, 0, dbgHitCountType.dbgHitCountTypeNone);

            SetCurrentlyEditedBreakpoint(breakpoint);
        }

        public void AddSetterBreakpoint([NotNull] DebugValue debugValue, bool isNewlyCreated, string condition = "")
        {
            if (debugValue == null)
            {
                throw new ArgumentNullException(nameof(debugValue));
            }

            // Values the helper rejects for setter breakpoints raise ArgumentException before
            // anything is added.
            if (!Helper.IsValidForASetterBreakpoint(debugValue))
            {
                throw new ArgumentException("The specified value cannot be assigned with a setter breakpoint!", nameof(debugValue));
            }

            var location = new FunctionBreakpointLocation(Helper.GetPropertySetterMethodName(debugValue), 1, 1);
            var additionalData = Helper.GetAdditionalInfoFromDebugValue<SetterBreakpointAdditionalData>(debugValue, true);

            // When a breakpoint already sits on that setter and the call is not a new creation,
            // its additional data replaces the freshly derived data; the cast throws if that data
            // is not SetterBreakpointAdditionalData.
            var existingBreakpoint = GetBreakpointOnLocation(location);
            if (existingBreakpoint != null && !isNewlyCreated)
                additionalData = (SetterBreakpointAdditionalData)existingBreakpoint.AdditionalData;

            BreakpointInfo breakpoint = BreakpointsManager.AddSetterBreakpoint(location, additionalData);
            // The returned breakpoint's condition is overwritten with the argument, so omitting it
            // leaves an empty condition.
            breakpoint.AdditionalData.UserDefinedCondition = condition;

            // The editor receives a clone, and isNewlyCreated is stored as IsNewlyCreated for the
            // editor's view model to read.
            OpenEditor(breakpoint.Clone(), isNewlyCreated);
        }

        public BreakpointInfo GetBreakpointOnLocation(BreakpointLocation location)
        {
            return BreakpointsManager.GetBreakpointOnLocation(location);
        }

        #endregion

        /// <summary>
        /// Uses the same BreakpointEditorWindow type as the conditional controller, with
        /// SetterBreakpointEditorViewModel as its DataContext.
        /// </summary>
        protected override SolvaVexModelessWindow CreateEditorWindow(BreakpointInfo info)
        {
            return CreateWindow<BreakpointEditorWindow>();
        }
    }
}
