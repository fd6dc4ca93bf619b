/*
 * Backs the notification shown when a setter breakpoint is hit, holding the property name, value
 * rows for the "this" and "value" expressions, and a delete command. Deleting asks the hit handler
 * for the last-hit location, looks the breakpoint up through BreakpointsManager, removes it, and
 * then marks the model deleted. Marking it deleted changes both tooltips and turns off the delete
 * command's condition. The adornment factory resets IsDeleted and sets PropertyName on each
 * annotation it creates.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Helpers;
using DebuggerShared.Hud;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using SolvaVex.DebuggerSharedPro.Commands.Context;
using SolvaVex.DebuggerSharedPro.Services;
using SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.SetterBreakpointHit
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class SetterBreakpointHitNotificationViewModel : ObservableObject, IInterlineViewModel
    {
        private readonly SetterBreakpointHitHandler _setterBreakpointHitHandler;
        private readonly BreakpointsManager _manager;



        [ImportingConstructor]
        internal SetterBreakpointHitNotificationViewModel(ExpressionValuesObtainerFactory expressionValuesObtainerFactory,
                                                          [ImportMany] IEnumerable<IStarsChangedObserver> starsChangedObservers, DeleteSetterBreakpointContextCommand deleteCommand, EditSetterBreakpointContextCommand editCommand, SetterBreakpointHitHandler setterBreakpointHitHandler, BreakpointsManager manager, SetterBreakpointWindowController controller)
        {
            try
            {
                // The backing field is set directly, so no change notification is raised during
                // construction.
                _isVisible = true;
                // Each value row is built from the shared obtainer factory and star observers and
                // is given its expression text, "this" or "value".
                ThisExpression = new SetterBreakpointValueViewModel(expressionValuesObtainerFactory,
                                                                   starsChangedObservers, "this");
                _manager = manager;
                ValueExpression = new SetterBreakpointValueViewModel(expressionValuesObtainerFactory,
                                                                     starsChangedObservers, "value");
                _setterBreakpointHitHandler = setterBreakpointHitHandler;
                // The command can run only while IsDeleted is false.
                DeleteCommand = new RelayCommand(DeleteBreakpoint, _ => !IsDeleted);

            }
            catch (System.Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public string EditTooltip => IsDeleted ? "you already deleted this breakpoint" : "Edit Setter Breakpoint";

        public string DeleteTooltip => IsDeleted ? "you already deleted this breakpoint" : "Remove Setter Breakpoint";

        private void DeleteBreakpoint(object o)
        {
            // Location and breakpoint are both resolved from the handler's last hit when the
            // command runs, not stored when the annotation was created.
            var location = _setterBreakpointHitHandler.GetSetterBreakpointJustHitLocation();
            var additionalData = _setterBreakpointHitHandler.GetSetterBreakpointJustHitAdditionalData();
            var breakpointToDelete = _manager.GetBreakpointOnLocation(location);
            _manager.DeleteBreakpoint(breakpointToDelete);
            // Raises the tooltip notifications and flips the command's condition.
            IsDeleted = true;
        }

        public string PropertyName { get; set; }

        public ExpressionViewModel ThisExpression { get; set; }

        public ExpressionViewModel ValueExpression { get; set; }

        private bool _isDeleted;

        public bool IsDeleted
        {
            // The getter is private, so bindings see this state only through the two tooltips and
            // the command.
            private get { return _isDeleted; }
            set
            {
                // Notifies on every assignment, even when the value is unchanged.
                _isDeleted = value;
                RaisePropertyChanged(nameof(DeleteTooltip));
                RaisePropertyChanged(nameof(EditTooltip));
            }
        }

        public RelayCommand DeleteCommand { get; set; }

        private bool _isVisible;
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                RaisePropertyChanged(nameof(IsVisible));
            }
        }

        /// <summary>
        /// Fixed answers to the inter-line view model contract: the width never grows to match
        /// items below, and expansion is always RegularExpanded.
        /// </summary>
        public bool ShouldExpandWidthBasedOnItemsBelowIt => false;

        public ExpantionMode ExpantionMode => ExpantionMode.RegularExpanded;
    }
}
