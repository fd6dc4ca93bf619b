namespace SolvaVex.DebuggerSharedPro.UI
{
    using System;
    using System.ComponentModel.Composition;
    using System.Windows;
    using System.Windows.Input;

    using global::DebuggerShared.Services.ErrorNotification;
    using global::DebuggerShared.Helpers;
    using global::DebuggerShared.Services;
    using global::DebuggerShared.UI;
    using global::DebuggerShared.UI.VsAdaptations;

    using SolvaVex.DebuggerSharedPro.Services;

    /// <summary>
    /// A command that deletes all traceponts back end(AD + call).
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DeleteAllTracepointsCommand : ICommand
    {
        private readonly TracepointsManager _tpManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeleteAllTracepointsCommand"/> class.
        /// </summary>
        ///  <param name="tpManager">
        ///  The TP manager.
        ///  </param>
        [ImportingConstructor]
        public DeleteAllTracepointsCommand(TracepointsManager tpManager)
        {
            // A failure here is logged, not rethrown, so it does not break composition of this
            // shared part.
            try
            {
                this._tpManager = tpManager;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e, WarnOrErrorLevel.Red);
            }
        }

        /// <summary>
        /// Returns true.
        /// </summary>
        /// <param name="parameter">unused param</param>
        /// <returns>System.Boolean.</returns>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Deletes all the traceponts back end(AD + call).
        /// </summary>
        /// <param name="unused">
        /// The unused.
        /// </param>
        public void Execute(object unused)
        {
            // Tracepoints are deleted only after an explicit OK. Cancel or closing the box leaves
            // them untouched.
            var result = SolvaVexMessageBoxWindow.Show("Delete all Tracepoints", "Are you sure you want to delete all Tracepoints?", MessageBoxButton.OKCancel);

            if (result == MessageBoxResult.OK)
            {
                this._tpManager.DeleteAllTracepoints();
            }
        }

        /// <summary>
        /// Event raised when the can execute state changes
        /// </summary>
        public event EventHandler CanExecuteChanged = new EventHandler((a, b) =>
        {
        });
    }
}
