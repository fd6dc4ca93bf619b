/*
 * Opens the options dialog modally with a new OptionsViewModel built for the requested tab and
 * compare-tools finder. Once the modal call returns, it tells the view model that the window has
 * closed.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.BugHit;
using DebuggerShared.Commands.Compare;
using DebuggerShared.Package.Menus.MenuCommands;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Dialogs.Options;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Dialogs.Options
{
    /// <summary>
    /// Interaction logic for OptionsWindow.xaml
    /// </summary>
    public partial class OptionsWindow : SolvaVex.DebuggerShared.UI.SolvaVexDialogWindow
    {
        public OptionsWindow()
        {
            InitializeComponent();
        }

        public static void ShowOptions(OptionsTabEnum initialTab, ICompareToolsFinder compareToolsFinder)
        {
            var optionsWindow = new OptionsWindow();
            // A new view model for each opening, so every opening starts from a new temporary
            // settings object.
            var dataContext = new OptionsViewModel(initialTab, compareToolsFinder);
            optionsWindow.DataContext = dataContext;
            optionsWindow.ShowModal();
            // Runs only after ShowModal returns.
            dataContext.OnWindowClosed();
        }
    }
}
