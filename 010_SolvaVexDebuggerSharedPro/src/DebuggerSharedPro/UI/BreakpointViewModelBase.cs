/*
 * Base view model for the breakpoint-editing dialogs, generic over the breakpoint info type it
 * displays. The constructor reads the DTE debugger from VisualStudioServices, keeps the helper,
 * locator and navigation engine, and builds an OK command that runs the subclass's
 * UpdateBreakpointAndClose whenever the virtual CanExecuteOk allows it. Subclasses supply
 * CurrentlyEditedBreakpoint and UpdateViewedBreakpoint, and can route change events through
 * OnCurrentlyEditedBreakpointChanged. Most bindable setters raise PropertyChanged only when the
 * value actually changes. Before a setter breakpoint is created,
 * ConfirmCreatingSetterBreakpointIfNonUserCode can switch off Just My Code with the user's
 * consent, or cancel the dialog.
 */
namespace SolvaVex.DebuggerSharedPro.UI
{
    using System.ComponentModel.Composition;
    using EnvDTE90a;
    using global::DebuggerShared.Services;
    using global::DebuggerShared.UI;
    using global::DebuggerShared.UI.AddSetterBreakpoints;
    using global::DebuggerShared.UI.VsAdaptations;
    using global::DebuggerShared.UI.VsImageManagement;
    using SolvaVex.DebuggerSharedPro.Package;
    using global::DebuggerShared.Extension_Methods;
    using DotNet_Extensions = global::DebuggerShared.Extension_Methods.DotNet_Extensions;
    using global::DebuggerShared.Helpers;
    using SolvaVex.DebuggerSharedPro.Services;
    using SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints;
    using SolvaVex.DebuggerSharedPro.UI.Interfaces;
    using SolvaVex.DebuggerSharedPro.ContextActions.QuickActions.Breakpoints;
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// TBreakpoint is restricted to BreakpointInfoBase so that the Info carried by
    /// CurrentEditedBreakpointChangedEventArgs&lt;TBreakpoint&gt; can be passed straight to
    /// UpdateViewedBreakpoint.
    /// </summary>
    public abstract class BreakpointViewModelBase<TBreakpoint> : SolvaVexDialogViewModelBase
        where TBreakpoint : BreakpointInfoBase
    {
        #region Fields

        private bool _isASetterBreakpoint;

        private bool _isSpecificInstanceSelectionEnabled;

        private string _className;

        private string _propertyName;

        private BreakpointTargetType _selectedTargetType;

        private Visibility _conditionCheckBoxVisibility;
        
        /// <summary>
        /// Protected so subclasses can share it; ConfirmCreatingSetterBreakpointIfNonUserCode uses
        /// it to decide whether a breakpoint location resolves to available source.
        /// </summary>
        protected BreakpointLocator _breakpointLocator;

        #endregion

        /// <summary>
        /// Debugger is read once, here, from VisualStudioServices. The OK command's can-execute
        /// delegate calls the virtual CanExecuteOk, so subclasses control when OK is enabled
        /// without replacing the command.
        /// </summary>
        public BreakpointViewModelBase(BreakpointOnPropertyHelper helper, BreakpointLocator breakpointLocator, INavigationEngine navigatinEngine)
        {
            Debugger = VisualStudioServices.DteDebugger;
            Helper = helper;

            OkCommand = new RelayCommand(_ => UpdateBreakpointAndClose(), _ => CanExecuteOk());
            _breakpointLocator = breakpointLocator;
            _navigationEngine = navigatinEngine;
        }

        #region UI Handling

        public ICommand OkCommand { get; set; }

        protected abstract void UpdateBreakpointAndClose();

        public abstract void UpdateViewedBreakpoint(TBreakpoint infoBreakpoint);

        /// <summary>
        /// The content of the conditional expression evaluation sentence.
        /// </summary>
        public string Sentence { get; set; }

        /// <summary>
        /// Gets or sets the visibility of the condition check box.
        /// </summary>
        /// <value>
        /// The visibility of the condition check box.
        /// </value>
        public Visibility ConditionCheckBoxVisibility
        {
            get
            {
                return this._conditionCheckBoxVisibility;
            }

            // Only subclasses can assign this, and the setter raises no PropertyChanged
            // notification, unlike the other bindable properties in this class.
            protected set
            {
                this._conditionCheckBoxVisibility = value;
            }
        }

        #endregion

        /// <summary>
        /// Used to alter determination whether the Ok button will be enabled and the dialog will close
        /// </summary>
        protected virtual bool CanExecuteOk()
        {
            // The base class always enables OK; a subclass overrides this to block closing, for
            // example until its input is valid.
            return true;
        }

        /// <summary>
        /// Implements Binding to IsSetterBreakpoint.
        /// Toggles On UpdateBreakpoint.
        /// </summary>
        public bool IsASetterBreakpoint
        {
            get { return _isASetterBreakpoint; }
            set
            {
                // The equality guard skips the notification when the same value is assigned again,
                // so bound views are not refreshed needlessly.
                if (value == _isASetterBreakpoint)
                {
                    return;
                }

                _isASetterBreakpoint = value;
                RaisePropertyChanged(DotNet_Extensions.GetString.Of(() => IsASetterBreakpoint));
            }
        }

        public bool IsSpecificInstanceSelectionEnabled
        {
            get { return _isSpecificInstanceSelectionEnabled; }

            set
            {
                if (value == _isSpecificInstanceSelectionEnabled)
                {
                    return;
                }

                _isSpecificInstanceSelectionEnabled = value;
                RaisePropertyChanged(DotNet_Extensions.GetString.Of(() => IsSpecificInstanceSelectionEnabled));
            }
        }

        public string PropertyName
        {
            get { return _propertyName; }

            set
            {
                // String equality is by value, so assigning equal text, or null over null, returns
                // here without raising PropertyChanged.
                if (value == _propertyName)
                {
                    return;
                }

                _propertyName = value;
                RaisePropertyChanged(DotNet_Extensions.GetString.Of(() => PropertyName));
            }
        }

        public string ClassName
        {
            get { return _className; }

            set
            {
                if (value == _className)
                {
                    return;
                }

                _className = value;
                RaisePropertyChanged(DotNet_Extensions.GetString.Of(() => ClassName));
            }
        }

        public BreakpointTargetType SelectedTargetType
        {
            get { return _selectedTargetType; }
            set
            {
                // Unlike the neighbouring setters, this one has no equality guard and raises
                // PropertyChanged on every assignment, even of the same value.
                _selectedTargetType = value;
                RaisePropertyChanged(DotNet_Extensions.GetString.Of(() => SelectedTargetType));
            }
        }

        /// <summary>
        /// Cancels the execution of the Add Setter Breakpoints Dialog.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                // Each read of CancelCommand builds a new RelayCommand. It calls the virtual
                // OnCancel, so a subclass override changes what Cancel does.
                return new RelayCommand((_) => this.OnCancel());
            }
        }

        /// <summary>
        /// Cancels the operation without creating Setter Breakpoint.
        /// </summary>
        protected virtual void OnCancel()
        {
            // Passes false to OnClosed. ConfirmCreatingSetterBreakpointIfNonUserCode reaches this
            // same path when the user declines.
            this.OnClosed(false);
        }

        public ICommand GoToDefinitionCommand
        {
            get
            {
                // The can-execute delegate requires CurrentlyEditedBreakpoint to be non-null. The
                // action prefers the breakpoint's bound file location and falls back to a name
                // lookup with ClassName and PropertyName when ActualLocation is null.
                return new global::DebuggerShared.Helpers.RelayCommand(_ =>
                {
                    var info = CurrentlyEditedBreakpoint;

                    if (info.ActualLocation != null)
                    {
                        ContextActions.QuickActions.Breakpoints.VisualStudioNavigation.GoToFileLocation(info.ActualLocation.FilePath, info.ActualLocation.Location);
                    }
                    else
                    {
                        _navigationEngine.GoToMemberDefinition(ClassName, PropertyName);
                    }
                },
               _ => CurrentlyEditedBreakpoint != null);               
            }            
        }

        public abstract BreakpointInfoBase CurrentlyEditedBreakpoint { get; }

        protected EnvDTE90a.Debugger4 Debugger { get; private set; }

        /// <summary>
        /// Signature matches an event handler so subclasses can subscribe it to an event; it
        /// forwards the event's Info to UpdateViewedBreakpoint.
        /// </summary>
        protected void OnCurrentlyEditedBreakpointChanged(object sender, CurrentEditedBreakpointChangedEventArgs<TBreakpoint> e)
        {
            UpdateViewedBreakpoint(e.Info);
        }

        protected BreakpointOnPropertyHelper Helper
        {
            get; private set;
        }

        private readonly INavigationEngine _navigationEngine;

        /// <summary>
        /// Returns true when the Just My Code option does not read 1, when the locator resolves the
        /// breakpoint location, or when the user accepts turning the option off. It returns false
        /// only when the user cancels. For example, if the option reads 1, LocateBreakpoint returns
        /// null and the user presses Cancel, the dialog is cancelled through OnCancel and the
        /// caller gets false.
        /// </summary>
        protected bool ConfirmCreatingSetterBreakpointIfNonUserCode(BreakpointInfoBase breakpoint, string className)
        {
            var jmcOption = VisualStudioServices.DebuggerInternal.GetDebuggerOption(
                global::DebuggerShared.Services.Debugger.DEBUGGER_OPTIONS.DEBUGGER_OPTION_JMC);

            if (1 == jmcOption)
            {
                // Validate that user has access to source code, otherwise the breakpoint won't bind
                if (_breakpointLocator.LocateBreakpoint(breakpoint.Location) == null)
                {
                    var msg = $"You do not have the source code for '{className}'. \n" +
                              "'Just My Code' debugger option will be disabled in order to create the breakpoint.";

                    var result = SolvaVexMessageBoxWindow.Show(caption: "Creating a Setter Breakpoint",
                        messageBoxText: msg, buttons: MessageBoxButton.OKCancel);

                    if (MessageBoxResult.OK == result)
                    {
                        // This changes a debugger-wide option, not just this breakpoint, and
                        // nothing in this method restores it afterwards.
                        VisualStudioServices.DebuggerInternal.SetDebuggerOption(
                            global::DebuggerShared.Services.Debugger.DEBUGGER_OPTIONS.
                                DEBUGGER_OPTION_JMC, 0 /*OFF*/);
                    }
                    else
                    {
                        // The dialog is cancelled before returning false, so callers only need to
                        // stop their own work.
                        this.OnCancel();
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
