/*
 * Reacts when the debugger stops on a setter breakpoint by moving to the most nested user-code
 * frame, first turning on the debugger's show-external-code option if it is off. Two fields carry
 * the state: _handled is cleared on each entry to run mode and set once navigation runs, and
 * _restoreShowExternalCodeNextTime makes a later break-state change switch the option back off.
 * Both public queries read the breakpoint service's last hit; the adornment factory, the view
 * model and the HUD controller call them.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Threading;
using DebuggerShared.Hud;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.EventArgs;
using static DebuggerShared.Services.VisualStudioServices;
using DebuggerShared.UI;
using DebuggerShared.Visualizer;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using SolvaVex.DebuggerSharedPro.Services;
using SafeDebuggerShared.Visualizer.Controller;
using Debugger_OPTIONS = DebuggerShared.Services.Debugger.DEBUGGER_OPTIONS;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.SetterBreakpointHit
{
    [Export(typeof(IAnnotationAboveLineObserver))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class SetterBreakpointHitHandler : IAnnotationAboveLineObserver
    {
        private readonly BreakpointsService _bpService;
        private readonly DebugController _debugController;
        /// <summary>
        /// True once navigation for the current stop has run; it blocks repeat handling until run
        /// mode is entered again.
        /// </summary>
        private bool _handled;

        [ImportingConstructor]
        public SetterBreakpointHitHandler(BreakpointsService bpService, DebugController debugController)
        {
            try
            {

                _bpService = bpService;
                _debugController = debugController;
                _debugController.EnterRunMode += OnEnteredRunMode;
                _debugController.BreakStateChanged += OnBreakStateChanged;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        private void OnEnteredRunMode([NotNull] object sender, DebugModeChangedEventArgs e)
        {
            _handled = false;
        }

        private void OnBreakStateChanged([NotNull] object sender, DebuggerBreakStateData newState)
        {
            // An unhandled setter hit takes priority and skips the restore step for this change.
            if (GetSetterBreakpointJustHitAdditionalData() != null && !_handled)
            {
                OnSetterBreakpointHit();
                return;
            }

            // Reached only when no unhandled setter hit is pending, so an option that was turned
            // on for a hit is turned back off once, on a later change.
            if (_restoreShowExternalCodeNextTime)
            {
                SetShowExternalCode(false);
                _restoreShowExternalCodeNextTime = false;
            }
        }

        private bool _restoreShowExternalCodeNextTime;

        private void SetShowExternalCode(bool newStatus)
        {
            // Queued on the calling thread's dispatcher at Input priority, so the option changes
            // after this handler returns; true writes 1 and false writes 0.
            Dispatcher.CurrentDispatcher.BeginInvoke(() =>
            {
                VisualStudioServices.DebuggerInternal.SetDebuggerOption(Debugger_OPTIONS.SHOW_EXTERNAL_CODE_BUTTON, (uint) (newStatus ? 1 : 0));
            }, DispatcherPriority.Input);
        }

        private void OnSetterBreakpointHit() 
        {
            // With the option off, this call only turns it on and marks it for restoring, and
            // _handled stays false. A later break-state change that still sees the setter hit
            // comes back here, finds the option nonzero and navigates.
            if (VisualStudioServices.DebuggerInternal.GetDebuggerOption(Debugger_OPTIONS.SHOW_EXTERNAL_CODE_BUTTON) == 0)
            {
                SetShowExternalCode(true);
                _restoreShowExternalCodeNextTime = true;
            }
            else
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(() =>
                {
                    // _handled is set inside the queued action, so a change processed before that
                    // action runs still counts as unhandled.
                    _handled = true;
                    _debugController.GoToMostNestedUserCodeStackFrame();
                }, DispatcherPriority.Input);
            }
        }
       

        public SetterBreakpointAdditionalData GetSetterBreakpointJustHitAdditionalData()
        {
            var lastHit = _bpService.GetBreakpointLastHit();
            // Returns null unless a last hit exists, its additional data is setter breakpoint
            // data, and that data's kind is SetterBreakpoint.
            if (lastHit != null && lastHit.AdditionalData is SetterBreakpointAdditionalData ab &&
                ab.BreakpointKind.Equals(BreakpointInfoKind.SetterBreakpoint))
            {
                return ab;

            }

            return null;
        }

        public BreakpointLocation GetSetterBreakpointJustHitLocation()
        {
            var lastHit = _bpService.GetBreakpointLastHit();
            if (lastHit != null && lastHit.AdditionalData is SetterBreakpointAdditionalData ab &&
                ab.BreakpointKind.Equals(BreakpointInfoKind.SetterBreakpoint))
            {
                return lastHit.Location;

            }

            return null;
        }


        public bool HasAnnotationAboveLine(SyntaxNode syntaxNode)
        {
            var setterBp = GetSetterBreakpointJustHitAdditionalData();
            if (setterBp == null)
                return false;

            if (setterBp.BreakpointKind != BreakpointInfoKind.SetterBreakpoint)
                return false;       

            return true;
        }

        private void NavigateToMostNestedUserCode()
        {
            _handled = true;
            _debugController.GoToMostNestedUserCodeStackFrame();
        }
    }
}
