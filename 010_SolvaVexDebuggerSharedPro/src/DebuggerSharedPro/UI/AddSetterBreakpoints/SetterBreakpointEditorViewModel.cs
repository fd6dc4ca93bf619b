using System;
using System.ComponentModel.Composition;
using System.Windows;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.UI.AddSetterBreakpoints;
using SafeDebuggerShared.Services.Telemetries;
using SolvaVex.DebuggerSharedPro.Package;
using SolvaVex.DebuggerSharedPro.Services;

namespace SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints
{
    /// <summary>
    /// The editor of a setter ("when set") breakpoint: which objects' setter breaks (the one instance, the class …) and
    /// the optional condition, kept in the breakpoint's additional data when the user presses OK.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SetterBreakpointEditorViewModel : SetterConditionalViewModel
    {
        private readonly SetterBreakpointWindowController _controller;

        [ImportingConstructor]
        public SetterBreakpointEditorViewModel(SetterBreakpointWindowController controller, BreakpointOnPropertyHelper helper,
            BreakpointLocator breakpointLocator, INavigationEngine navigationEngine) : base(helper, breakpointLocator, navigationEngine)
        {
            try
            {
                _controller = controller;
                _controller.CurrentlyEditedBreakpointChanged += OnCurrentlyEditedBreakpointChanged;
                ConditionCheckBoxVisibility = Visibility.Visible;
                Sentence = "The breakpoint will be hit when the property is set. Add a condition to break only when it is true.";
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e, WarnOrErrorLevel.Error);
            }
        }

        public override BreakpointInfoBase CurrentlyEditedBreakpoint => _controller.CurrentlyEditedBreakpoint;

        protected override void UpdateBreakpointAndClose()
        {
            CompositeTelemetryService.Instance.TrackAction(TelemetryAction.UpdateBreakpointAndClose);
            var additionalData = (SetterBreakpointAdditionalData)CurrentlyEditedBreakpoint.AdditionalData;
            if (!ConfirmCreatingSetterBreakpointIfNonUserCode(CurrentlyEditedBreakpoint, additionalData.ClassName))
            {
                return;
            }

            additionalData.BreakpointTargetType = SelectedTargetType;
            additionalData.RemoveOnEnterDesignMode = SelectedTargetType == BreakpointTargetType.DesignTime;
            additionalData.IsConditionEnabled = IsConditionEnabled;
            additionalData.UserDefinedCondition = Condition;
            _controller.UpdateCurrentlyEditedBreakpoint(additionalData);

            OnClosed(true);
        }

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
            var setterData = (SetterBreakpointAdditionalData)info.AdditionalData;
            IsASetterBreakpoint = true;
            ClassName = setterData.ClassName;
            PropertyName = setterData.PropertyName;
            IsSpecificInstanceSelectionEnabled = setterData.CanHaveObjectId && setterData.ObjectId != null;
            SelectedTargetType = setterData.BreakpointTargetType;
            Condition = setterData.UserDefinedCondition;
            IsConditionEnabled = setterData.IsConditionEnabled && !string.IsNullOrWhiteSpace(setterData.UserDefinedCondition);
        }
    }
}
