using System.Windows;
using SolvaVex.DebuggerSharedPro.UI;

namespace DebuggerShared.Helpers
{
    /// <summary>Closes a window when its dialog view model says it is done.</summary>
    public static class CloseHandler
    {
        public static void Create(Window window, SolvaVexDialogViewModelBase viewModel)
        {
            void OnClosed(bool? dialogResult)
            {
                viewModel.Closed -= OnClosed;
                window.Close();
            }

            viewModel.Closed += OnClosed;
            window.Closed += (sender, e) => viewModel.Closed -= OnClosed;
        }
    }
}
