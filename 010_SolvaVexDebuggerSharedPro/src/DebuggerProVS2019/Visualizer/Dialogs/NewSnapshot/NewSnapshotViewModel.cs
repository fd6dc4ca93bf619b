/*
 * Backs the new-snapshot dialog. Two nullable flags bound to the view offer a choice between
 * adding the snapshot to the existing session and starting a new one. The cancel and continue
 * commands set IsCancelled and then raise CloseRequested with the resulting choice. After a cancel
 * that choice is null.
 */
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using System;
using System.Windows.Input;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Dialogs.NewSnapshot
{
    class NewSnapshotViewModel : ObservableObject
    {
        /// <summary>
        /// Null whenever IsCancelled is true. It starts true, so closing the window any other way
        /// than Continue also gives null.
        /// </summary>
        public NewSnapshotResult? Result => IsCancelled ? null : (NewSnapshotResult?)ResultInternal;

        /// <summary>
        /// Only AddSnapshotToExistingSession decides the result and CreateNewSession is never read.
        /// For example, true gives AddToExistingSession and false gives NewSession.
        /// </summary>
        private NewSnapshotResult ResultInternal =>
           AddSnapshotToExistingSession.Value ? NewSnapshotResult.AddToExistingSession : NewSnapshotResult.NewSession;

        public bool IsCancelled { get; set; } = true;

        public event Action<NewSnapshotResult?> CloseRequested;

        public bool? _addSnapshotToExistingSession = true;
        public bool? AddSnapshotToExistingSession
        {
            get => _addSnapshotToExistingSession;
            set => Set(ref _addSnapshotToExistingSession, value);
        }

        public bool? _createNewSession = false;
        public bool? CreateNewSession
        {
            get => _createNewSession;
            set => Set(ref _createNewSession, value);
        }

        private ICommand _cancelCommand;
        public ICommand CancelCommand
        {
            get
            {
                // The command is created on first access and cached, so every binding gets the
                // same instance.
                return _cancelCommand ?? (_cancelCommand = new RelayCommand((p) =>
                {
                    IsCancelled = true;
                    CloseRequested?.Invoke(Result);
                }));
            }
        }

        private ICommand _continueCommand;
        public ICommand ContinueCommand
        {
            get
            {
                return _continueCommand ?? (_continueCommand = new RelayCommand((p) =>
                {
                    // IsCancelled is cleared before the event fires, so handlers reading Result
                    // see the chosen option instead of null.
                    IsCancelled = false;
                    CloseRequested?.Invoke(Result);
                }));
            }
        }
    }
}
