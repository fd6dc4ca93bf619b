/*
 * Keeps three menu commands in step with the exception break state held by the BreakManager of
 * BreakOnExceptionsEngine, and shows exactly one of them for each state: all enabled, all
 * disabled, or anything else. All three commands share one click handler, which records telemetry
 * and calls ToggleExceptions on the engine. The manager's CurrentStateChanged event then re-runs
 * UpdateBreakOnExceptionsCommandsState, which picks the visible command and, on pre-VS14 hosts,
 * copies that visibility onto buttons of the "SolvaVex" toolbar. The class also subscribes to
 * selection events so it can track which command UI context cookies are active, and
 * UpdateButtonState reads that set to gate the first command on pre-VS14 hosts. Dispose removes
 * both subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Design;
using System.Linq;
using System.Runtime.InteropServices;
using DebuggerShared.Package;
using DebuggerShared.Package.Menus;
using DebuggerShared.Services;
using DebuggerShared.Services.Exceptions;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Factory;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.CommandBars;
using Microsoft.VisualStudio.Shell.Interop;
using SolvaVex.Infrastructure.Common.Services;
using SafeDebuggerShared.Services.Telemetries;
using Task = System.Threading.Tasks.Task;
using VisualStudioServices = DebuggerShared.Services.VisualStudioServices;

namespace SolvaVex.DebuggerSharedPro.Package.Menus.MenuCommands
{
    /// <summary>
    /// Exported with the Shared creation policy, so a container hands out one instance, and one set
    /// of subscriptions, to every importer.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class BreakOnClrExceptions : MenuCommandBuilderBase, IVsSelectionEvents, IDisposable
    {
        private readonly MenuCommand _menuCommandBreakOnExceptions;
        private readonly MenuCommand _menuCommandBreakOnExceptionsSome;
        private readonly MenuCommand _menuCommandBreakOnExceptionsNone;
        private readonly BreakOnExceptionsEngine _breakOnExceptionsEngine;
        private readonly IVsMonitorSelection _monitorSelection;
        /// <summary>
        /// Cookie returned by AdviseSelectionEvents; Dispose needs it to unsubscribe.
        /// </summary>
        private readonly uint _selectionEventsCookie;
        /// <summary>
        /// Cookies for the UI contexts in RequiredUIContextsPreVS14, resolved once in the
        /// constructor so later checks compare cookies, not GUIDs.
        /// </summary>
        private readonly HashSet<uint> _requiredUIContextCookies;
        /// <summary>
        /// Cookies of the command UI contexts currently reported active by OnCmdUIContextChanged.
        /// </summary>
        private readonly HashSet<uint> _currentlyActiveUIContextCookies;
        /// <summary>
        /// The contexts that can enable the first command on pre-VS14 hosts: if either one is
        /// active, the command is enabled.
        /// </summary>
        private static readonly HashSet<Guid> RequiredUIContextsPreVS14 = new HashSet<Guid>(new[]
        {
            VSConstants.UICONTEXT_Debugging,
            VSConstants.UICONTEXT_SolutionExists
        });

        [ImportingConstructor]
        public BreakOnClrExceptions(BreakOnExceptionsEngine breakOnExceptionsEngine, IAboutWindowPresenter aboutWindowPresenter)
            : base(aboutWindowPresenter)
        {
            // Created before the try block, so the set exists even if a later step throws.
            _currentlyActiveUIContextCookies = new HashSet<uint>();
            try
            {
                _breakOnExceptionsEngine = breakOnExceptionsEngine;
                _monitorSelection = VisualStudioServices.MonitorSelection;
                // Needs _monitorSelection, assigned on the line above, and registers this object
                // for OnCmdUIContextChanged callbacks.
                _selectionEventsCookie = SubscribeToSelectionEvents();
                // Uses ConvertToUIContextCookie, which also depends on _monitorSelection being set
                // first.
                _requiredUIContextCookies = new HashSet<uint>(RequiredUIContextsPreVS14.Select(ConvertToUIContextCookie));
                _breakOnExceptionsEngine.BreakManager.CurrentStateChanged += OnCurrentStateChanged;

                // All three commands share the same click callback and the same status handler;
                // which one the user sees is decided by UpdateBreakOnExceptionsCommandsState, not
                // by the command itself.
                _menuCommandBreakOnExceptions = GetTrialProtectedMenuItem(SolvaVexCommands.BreakOnExceptions,
                    BreakExceptionsButtonCallback, (s, e) => UpdateButtonState());

                _menuCommandBreakOnExceptionsSome = GetTrialProtectedMenuItem(SolvaVexCommands.BreakOnExceptionsSome,
                   BreakExceptionsButtonCallback, (s, e) => UpdateButtonState());

                _menuCommandBreakOnExceptionsNone = GetTrialProtectedMenuItem(SolvaVexCommands.BreakOnExceptionsNone,
                  BreakExceptionsButtonCallback, (s, e) => UpdateButtonState());

                // Syncs visibility with the manager's state at construction time, before any
                // CurrentStateChanged event has fired.
                UpdateBreakOnExceptionsCommandsState();

            }
            catch (Exception ex)
            {
                // Any failure above is logged without showing UI and is not rethrown, so MEF
                // composition goes on.
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex, WarnOrErrorLevel.High);
            }

        }

        /// <summary>
        /// Yields the three commands in a fixed order: all, some, none.
        /// </summary>
        public override IEnumerable<MenuCommand> GetMenuItems()
        {
            yield return _menuCommandBreakOnExceptions;
            yield return _menuCommandBreakOnExceptionsSome;
            yield return _menuCommandBreakOnExceptionsNone;
        }

        /// <summary>
        /// Runs on each status query of any of the three commands and after every UI context
        /// change, but it only changes the first command's Enabled flag. On pre-VS14 hosts, the
        /// command is enabled when the active and required cookie sets share a member. For example,
        /// if only the debugging cookie is active, the intersection has one element and the command
        /// is enabled. On later hosts it is simply forced on.
        /// </summary>
        private void UpdateButtonState()
        {
            if (VisualStudioServices.PreVS14)
            {
                _menuCommandBreakOnExceptions.Enabled = _requiredUIContextCookies.Intersect(_currentlyActiveUIContextCookies).Any();
            }
            else if (!_menuCommandBreakOnExceptions.Enabled)
            {
                _menuCommandBreakOnExceptions.Enabled = true;
            }
            // While the first command is enabled, each status query asks the break manager to
            // refresh its current state.
            if (_menuCommandBreakOnExceptions.Enabled)
            {
                _breakOnExceptionsEngine.BreakManager.RefreshCurrentState();
            }
        }

        /// <summary>
        /// A failing HRESULT from AdviseSelectionEvents is turned into an exception, which the
        /// constructor's catch then logs.
        /// </summary>
        private uint SubscribeToSelectionEvents()
        {
            uint cookie;
            var hr = _monitorSelection.AdviseSelectionEvents(this, out cookie);
            if (hr != VSConstants.S_OK)
            {
                Marshal.ThrowExceptionForHR(hr);
            }

            return cookie;
        }

        /// <summary>
        /// Maps a UI context GUID to the cookie the selection service uses, which is the same kind
        /// of value later delivered as dwCmdUICookie. A failing HRESULT throws, as in
        /// SubscribeToSelectionEvents.
        /// </summary>
        private uint ConvertToUIContextCookie(Guid guid)
        {
            uint cookie;
            var hr = _monitorSelection.GetCmdUIContextCookie(ref guid, out cookie);
            if (hr != VSConstants.S_OK)
            {
                Marshal.ThrowExceptionForHR(hr);
            }

            return cookie;
        }


        /// <summary>
        /// Sets Visible and Enabled together so that exactly one command is shown and usable.
        /// AllEnabled shows the first command, AllDisabled shows the "None" command, and every
        /// other state shows the "Some" command.
        /// </summary>
        private void UpdateBreakOnExceptionsCommandsState()
        {
            if (_breakOnExceptionsEngine.BreakManager.CurrentState == ExceptionBreakState.AllEnabled)
            {
                _menuCommandBreakOnExceptions.Visible = true;
                _menuCommandBreakOnExceptionsSome.Visible = false;
                _menuCommandBreakOnExceptionsNone.Visible = false;
                _menuCommandBreakOnExceptions.Enabled = true;
                _menuCommandBreakOnExceptionsSome.Enabled = false;
                _menuCommandBreakOnExceptionsNone.Enabled = false;
            }
            else if (_breakOnExceptionsEngine.BreakManager.CurrentState == ExceptionBreakState.AllDisabled)
            {
                _menuCommandBreakOnExceptions.Visible = false;
                _menuCommandBreakOnExceptionsSome.Visible = false;
                _menuCommandBreakOnExceptionsNone.Visible = true;
                _menuCommandBreakOnExceptions.Enabled = false;
                _menuCommandBreakOnExceptionsSome.Enabled = false;
                _menuCommandBreakOnExceptionsNone.Enabled = true;
            }
            else
            {
                _menuCommandBreakOnExceptions.Visible = false;
                _menuCommandBreakOnExceptionsSome.Visible = true;
                _menuCommandBreakOnExceptionsNone.Visible = false;
                _menuCommandBreakOnExceptions.Enabled = false;
                _menuCommandBreakOnExceptionsSome.Enabled = true;
                _menuCommandBreakOnExceptionsNone.Enabled = false;
            }

            // On pre-VS14 hosts, the menu command visibility is also copied onto the matching
            // buttons of the toolbar whose Name is "SolvaVex". If the command bars or that toolbar
            // cannot be found, the method returns and the toolbar is left unchanged.
            if(VisualStudioServices.PreVS14)
            {
                var commandBars = VisualStudioServices.Dte.CommandBars as CommandBars;
                if (commandBars == null)
                    return;
                
                CommandBar solvavexToolbar = null;
                foreach (var commandBar in commandBars)
                {
                    var toolbar = commandBar as CommandBar;
                    if (toolbar != null && toolbar.Name == "SolvaVex")
                    {
                        solvavexToolbar = toolbar;
                        break;
                    }
                }
                if (solvavexToolbar == null)
                    return;


                CommandBarButton opt1 = null;
                CommandBarButton opt2 = null;
                CommandBarButton opt3 = null;
                // Picks out the buttons whose Index is 7, 8 and 9 and pairs them, in that order,
                // with the all, some and none commands.
                foreach (var control in solvavexToolbar.Controls)
                {
                    var button = control as CommandBarButton;
                    if (button == null)
                        return;

                    if (button.Index == 7)
                        opt1 = button;

                    if (button.Index == 8)
                        opt2 = button;

                    if (button.Index == 9)
                        opt3 = button;
                }

                // Each button is updated only if it was found, so a missing index leaves that
                // button untouched.
                if (opt1 != null)
                    opt1.Visible = _menuCommandBreakOnExceptions.Visible;

                if (opt2 != null)
                    opt2.Visible = _menuCommandBreakOnExceptionsSome.Visible;

                if (opt3 != null)
                    opt3.Visible = _menuCommandBreakOnExceptionsNone.Visible;
            }
        }

        /// <summary>
        /// Detaches from CurrentStateChanged and unadvises with the stored cookie, undoing the two
        /// subscriptions made in the constructor.
        /// </summary>
        public void Dispose()
        {
            _breakOnExceptionsEngine.BreakManager.CurrentStateChanged -= OnCurrentStateChanged;
            _monitorSelection.UnadviseSelectionEvents(_selectionEventsCookie);
        }

        private void OnCurrentStateChanged(object sender, EventArgs e)
        {
            UpdateBreakOnExceptionsCommandsState();
        }

        /// <summary>
        /// Keeps _currentlyActiveUIContextCookies in step with the shell: any nonzero fActive adds
        /// the cookie, and zero removes it. HashSet ignores a repeated add and a remove of an
        /// absent cookie. Exceptions are logged and returned as E_FAIL instead of being thrown back
        /// across the COM callback.
        /// </summary>
        public int OnCmdUIContextChanged(uint dwCmdUICookie, int fActive)
        {
            try
            {
                if (fActive != 0)
                {
                    _currentlyActiveUIContextCookies.Add(dwCmdUICookie);
                }
                else
                {
                    _currentlyActiveUIContextCookies.Remove(dwCmdUICookie);
                }

                UpdateButtonState();

                return VSConstants.S_OK;
            }
            catch (Exception e)
            {
                Logger.SolvaVex.Error("Unexpected exception:\r\n" + e, e);
                return VSConstants.E_FAIL;
            }
        }

        /// <summary>
        /// Not used by this class; returning S_OK just satisfies the interface.
        /// </summary>
        int IVsSelectionEvents.OnElementValueChanged(uint elementid, object varValueOld, object varValueNew)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Selection changes are ignored; only UI context changes matter here.
        /// </summary>
        int IVsSelectionEvents.OnSelectionChanged(IVsHierarchy pHierOld, uint itemidOld, IVsMultiItemSelect pMISOld, ISelectionContainer pSCOld, IVsHierarchy pHierNew, uint itemidNew, IVsMultiItemSelect pMISNew, ISelectionContainer pSCNew)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Shared click handler for all three commands. It records telemetry first, then toggles
        /// exception breaking in the engine, whichever command was clicked.
        /// </summary>
        private void BreakExceptionsButtonCallback()
        {
            CompositeTelemetryService.Instance.TrackAction(TelemetryAction.BreakOnExceptions, SolvaVexContext.Visualizer);
            _breakOnExceptionsEngine.ToggleExceptions();
        }

    }
}
