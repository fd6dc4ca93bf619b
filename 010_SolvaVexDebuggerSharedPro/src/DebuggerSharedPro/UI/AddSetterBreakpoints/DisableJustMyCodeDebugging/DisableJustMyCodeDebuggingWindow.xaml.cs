/*
 * Dialog window that receives its view model through the constructor, keeps it in a field, and
 * makes it the DataContext before InitializeComponent loads the XAML.
 */
using System.Windows;
using DebuggerShared.UI.AddSetterBreakpoints;
using SolvaVex.DebuggerShared.UI;

namespace SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints
{
    /// <summary>
    /// Interaction logic for DisableJustMyCodeDebuggingWindow.xaml
    /// </summary>
    public partial class DisableJustMyCodeDebuggingWindow : SolvaVexDialogWindow
    {
        private readonly DisableJustMyCodeDebuggingViewModel _viewModel;
        public DisableJustMyCodeDebuggingWindow(DisableJustMyCodeDebuggingViewModel viewModel)
        {
            _viewModel = viewModel;
            DataContext = viewModel;
            InitializeComponent();
        }
    }
}
