using System.ComponentModel.Composition;
using System.Windows;
using DebuggerShared.Services;
using DebuggerShared.Services.Debugger;
using DebuggerShared.UI;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Services
{
    /// <summary>
    /// The debugger options that keep the LINQ analysis from working, and their fix. The analysis runs the query through
    /// SolvaVex's probe, which catches what a lambda throws to record it against its operator: with "Just My Code" on,
    /// an exception thrown in the user's code and caught there, outside it, is one the debugger stops at as
    /// user-unhandled, which ends the evaluation. The fix turns "Just My Code" off (as setter breakpoints do).
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal class ConflictingDebuggerOptionsManager
    {
        private const uint Off = 0;
        private const uint On = 1;

        public bool IsConflictDetected()
        {
            return VisualStudioServices.DebuggerInternal.GetDebuggerOption(DEBUGGER_OPTIONS.DEBUGGER_OPTION_JMC) == On;
        }

        /// <summary>Turns the conflicting options off; unless <paramref name="silently"/>, once the user agreed.</summary>
        public void FixConflicts(bool silently)
        {
            if (!IsConflictDetected())
            {
                return;
            }

            if (!silently)
            {
                var result = SolvaVexMessageBoxWindow.Show(caption: "Debugging a LINQ query",
                    messageBoxText: "The 'Just My Code' debugger option stops the LINQ analysis at exceptions thrown inside the query.\n" +
                                    "'Just My Code' will be disabled in order to analyze the query.",
                    buttons: MessageBoxButton.OKCancel);
                if (result != MessageBoxResult.OK)
                {
                    return;
                }
            }

            VisualStudioServices.DebuggerInternal.SetDebuggerOption(DEBUGGER_OPTIONS.DEBUGGER_OPTION_JMC, Off);
        }
    }
}
