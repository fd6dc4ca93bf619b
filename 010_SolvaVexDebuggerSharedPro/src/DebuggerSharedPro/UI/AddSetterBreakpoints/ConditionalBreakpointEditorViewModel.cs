/*
 * View model for the conditional breakpoint editor, exported once through MEF and used as the
 * DataContext of the window its controller creates. It reads the edited breakpoint from that
 * controller. On confirm it writes the target type, condition flag and condition into the
 * breakpoint's additional data and asks the controller to save it again. On cancel it deletes a
 * breakpoint that was only just created.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using DebuggerShared;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Package.VisualizerShared;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.UI.AddSetterBreakpoints;
using EnvDTE;
using Microsoft.VisualStudio.Threading;
using SolvaVex.DebuggerSharedPro.Package;
using SolvaVex.DebuggerSharedPro.Services;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.ExtensionMethods;
using SafeDebuggerShared.Services.Telemetries;

namespace SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ConditionalBreakpointEditorViewModel : SetterConditionalViewModel
    {
        private readonly ConditionalBreakpointEditorWindowController _controller;

        [ImportingConstructor]
        public ConditionalBreakpointEditorViewModel(
            ConditionalBreakpointEditorWindowController controller, BreakpointOnPropertyHelper helper,
            BreakpointLocator breakpointLocator, INavigationEngine navigationEngine) : base(helper, breakpointLocator, navigationEngine)
        {
            // A failure while wiring up the controller is logged and swallowed, so composition
            // still yields an instance. For this editor the condition is always enabled and its
            // checkbox hidden.
            try
            {
                _controller = controller;
                _controller.CurrentlyEditedBreakpointChanged += OnCurrentlyEditedBreakpointChanged;
                IsConditionEnabled = true;
                ConditionCheckBoxVisibility = Visibility.Collapsed;
                Sentence = "Enter a condition. The breakpoint will only be hit if the condition is true.";
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e, WarnOrErrorLevel.Error);
            }
        }

        /// <summary>
        /// True only while the debugger can evaluate expressions.
        /// </summary>
        public bool CanShowIntelliSense => VisualizerShared.DebugController.CanEvaluateExpressionsNow();

        /// <summary>
        /// Null whenever the controller's window is closed.
        /// </summary>
        public override BreakpointInfoBase CurrentlyEditedBreakpoint => _controller.CurrentlyEditedBreakpoint;

        protected override void UpdateBreakpointAndClose()
        {
            CompositeTelemetryService.Instance.TrackAction(SafeDebuggerShared.Services.Telemetries.TelemetryAction.UpdateBreakpointAndClose);
            // Edits the additional data object of the currently edited breakpoint in place;
            // RemoveOnEnterDesignMode is true only when DesignTime is the selected target type.
            var additionalData = CurrentlyEditedBreakpoint.AdditionalData;
            additionalData.RemoveOnEnterDesignMode = SelectedTargetType == BreakpointTargetType.DesignTime;
            additionalData.IsConditionEnabled = IsConditionEnabled;
            additionalData.UserDefinedCondition = Condition;
            _controller.UpdateCurrentlyEditedBreakpoint(additionalData);

            OnClosed(true);
        }

        /// <summary>
        /// A breakpoint added only to open this editor is removed again when the user cancels; an
        /// existing one is left as it was.
        /// </summary>
        protected override void OnCancel()
        {
            if (_controller.IsNewlyCreated)
            {
                _controller.DeleteBreakpoint(_controller.CurrentlyEditedBreakpoint);
            }

            base.OnCancel();
        }
        public override void UpdateViewedBreakpoint(BreakpointInfo info)
        {
            var conditionInfo = info.AdditionalData as ConditionalBreakpointAdditionalData;
            IsASetterBreakpoint = false;
            if (IsASetterBreakpoint)
            {
                IsConditionEnabled = !string.IsNullOrWhiteSpace(conditionInfo?.UserDefinedCondition);
            }

            // Condition comes from the breakpoint's additional data, and change notifications for
            // both Condition and IsConditionEnabled let bindings refresh.
            Condition = info.AdditionalData.UserDefinedCondition;
            RaisePropertyChanged(GetString.Of(() => IsConditionEnabled));
            RaisePropertyChanged(GetString.Of(() => Condition));
        }


    }
}
