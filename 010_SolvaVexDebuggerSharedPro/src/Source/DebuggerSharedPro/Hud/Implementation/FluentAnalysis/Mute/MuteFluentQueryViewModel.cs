/*
 * Backs the shared mute control with two commands over the shared fluent part state. MuteCommand
 * hides the results viewer if it is open, then asks the orchestrator to mute.
 * OpenResultDialogCommand toggles the results viewer for the selected part. Both commands are
 * enabled only while the part state is active, and the open command also needs a selected part.
 * The IInterlineViewModel properties return fixed values.
 */
using System.Linq.Expressions;
using System.Windows.Input;
using DebuggerShared.Commands;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Helpers;
using DebuggerShared.Hud;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Services;
using SolvaVex.DebuggerSharedPro.Commands.FluentAnalysis;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Services;
using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Mute
{
    internal class MuteFluentQueryViewModel : ObservableObject, IInterlineViewModel
    {
        private readonly IFluentExpressionOrchestrator _fluentOrchestrator;
        private readonly IFluentPartState _fluentPartState;
        private readonly OpenFluentExpressionResultsCommand _openFluentExpressionResultsCommand;
        private readonly IFluentPartResultsViewerDispatcher _fluentPartResultsViewerDispatcher;
        /// <summary>
        /// Both command bodies return at once when this flag is false. It is initialized from true,
        /// and nothing in this class changes it.
        /// </summary>
        private readonly DisposableBooleanFlag _listenToChanges = true;
        /// <summary>
        /// Each command is created on first access and cached, so bindings always get the same
        /// instance.
        /// </summary>
        private ICommand _muteCommand;
        private ICommand _openResultDialogCommand;

        public MuteFluentQueryViewModel(IFluentExpressionOrchestrator fluentOrchestrator, IFluentPartState fluentPartState
            , OpenFluentExpressionResultsCommand openFluentExpressionResultsCommand
            , IFluentPartResultsViewerDispatcher fluentPartResultsViewerDispatcher)
        {
            _fluentOrchestrator = fluentOrchestrator;
            _fluentPartState = fluentPartState;
            _openFluentExpressionResultsCommand = openFluentExpressionResultsCommand;
            _fluentPartResultsViewerDispatcher = fluentPartResultsViewerDispatcher;
        }

        /// <summary>
        /// This value and the two that follow are constants: the control always reports itself
        /// visible and asks to extend its width when needed.
        /// </summary>
        public bool IsVisible => true;

        public bool ShouldExpandWidthBasedOnItemsBelowIt => true;

        public ExpantionMode ExpantionMode => ExpantionMode.ExtendWidthIfNeeded;

        /// <summary>
        /// Read live from the dispatcher. Bindings hear about changes only through the
        /// RaisePropertyChanged calls in OpenResultDialogCommand.
        /// </summary>
        public bool ResultDialogIsOpen => _fluentPartResultsViewerDispatcher.IsVisible;

        /// <summary>
        /// The CanExecute delegate allows execution only while the part state is Active, and it is
        /// re-evaluated each time CanExecute is queried.
        /// </summary>
        public ICommand MuteCommand => _muteCommand ??
                                       (_muteCommand = new RelayCommand(param =>
                                           {
                                               if (!_listenToChanges) return;
                                               // The results viewer is hidden first, so no results
                                               // view stays open after the orchestrator mutes.
                                               if (_fluentPartResultsViewerDispatcher.IsVisible)
                                               {
                                                   _fluentPartResultsViewerDispatcher.HideResult();
                                               }

                                               _fluentOrchestrator.Mute();

                                           },
                                           param => _fluentPartState.Active));

        public ICommand OpenResultDialogCommand => _openResultDialogCommand ??
                                                   (_openResultDialogCommand = new RelayCommand(param =>
                                                       {
                                                           if (!_listenToChanges) return;
                                                           // Execute can be invoked without a CanExecute check,
                                                           // so the same conditions are tested again here.
                                                           if (_fluentPartState.Active && _fluentPartState.SelectedPart != null)
                                                           {
                                                               // Acts as a toggle: an open viewer is closed, and a
                                                               // closed one is opened for the selected part through
                                                               // the open-results command.
                                                               if (_fluentPartResultsViewerDispatcher.IsVisible)
                                                               {
                                                                   _fluentPartResultsViewerDispatcher.HideResult();
                                                               }
                                                               else
                                                               {
                                                                   var ctx = new OpenFluentFlowPartContextData(_fluentPartState.SelectedPart);
                                                                   _openFluentExpressionResultsCommand.Execute(ctx);
                                                               }

                                                               // Tells bindings that ResultDialogIsOpen may have
                                                               // changed after the toggle.
                                                               RaisePropertyChanged(() => ResultDialogIsOpen);
                                                           }
                                                       },
                                                       param =>
                                                       {
                                                           // Raising the change on every CanExecute query
                                                           // refreshes bindings with viewer state changes that
                                                           // did not go through this command.
                                                           RaisePropertyChanged(() => ResultDialogIsOpen);
                                                           return _fluentPartState.Active && _fluentPartState.SelectedPart != null;
                                                       }));
    }
}
