/*
 * Backs the progress window with a caption, a progress value that ExportProgressReport sets, and a
 * cancel command. The CancellationTokenSource is shared with the export's ExportProgressReport, so
 * cancelling here stops the export task and makes the waiting code treat the export as failed.
 */
using System.Threading;
using System.Windows.Input;
using DebuggerShared.Helpers;
using DebuggerShared.Services;

namespace SolvaVex.DebuggerSharedPro.Commands.Export
{
    public class ExportProgressViewModel : ObservableObject
    {
        private readonly CancellationTokenSource _cancellationToken;
        private string _message;
        private double _value;

        public ExportProgressViewModel(string message, CancellationTokenSource cancellationToken)
        {
            _cancellationToken = cancellationToken;
            _message = message;
            CancelCommand = new RelayCommand(Cancel);
        }

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                RaisePropertyChanged(nameof(Message));
            }
        }

        private void Cancel(object o)
        {
            // Cancelling a source that is already cancelled has no further effect, so repeated
            // clicks are harmless.
            _cancellationToken.Cancel();
        }

        public ICommand CancelCommand { get; set; }

        public double Value
        {
            get => _value;
            set
            {
                _value = value;
                RaisePropertyChanged(nameof(Value));
            }
        }
    }
}
