/*
 * Shows the new-snapshot dialog modally and returns the user's choice. The view model's
 * CloseRequested event closes the window. The exported provider lets other components open the
 * dialog through MEF without referencing the window type.
 */
using SolvaVex.DebuggerShared.UI;
using SolvaVex.DebuggerSharedPro.Visualizer.Dialogs.Options;
using System.ComponentModel.Composition;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Dialogs.NewSnapshot
{
    /// <summary>
    /// Interaction logic for NewSnapshotWindow.xaml
    /// </summary>
    public partial class NewSnapshotWindow : SolvaVexDialogWindow
    {
        public NewSnapshotWindow()
        {
            InitializeComponent();
        }

        public static NewSnapshotResult? ShowNewSnapshotWindowModal()
        {
            var dataContext = new NewSnapshotViewModel();
            var window = new NewSnapshotWindow() { DataContext = dataContext };
            // The handler ignores the result it is passed. The caller reads Result from the view
            // model once the modal call returns.
            dataContext.CloseRequested += (res) => { window.Close(); };
            window.ShowModal();
            // Null unless Continue was pressed.
            return dataContext.Result;
        }
    }


    [Export(typeof(INewSnapshotWindowProviderProvider))]
    public class NewSnapshotWindowProvider : INewSnapshotWindowProviderProvider
    {
        public NewSnapshotResult? ShowNewSnapshotWindow()
        {
            return SolvaVex.DebuggerSharedPro.Visualizer.Dialogs.NewSnapshot.NewSnapshotWindow.ShowNewSnapshotWindowModal();
        }
    }
}
