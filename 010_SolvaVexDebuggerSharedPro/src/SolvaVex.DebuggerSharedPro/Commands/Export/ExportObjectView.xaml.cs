using System.ComponentModel;
using System.Windows;

namespace SolvaVex.DebuggerSharedPro.Commands.Export
{
    /// <summary>
    /// The export window: a value exported to C#, JSON or XML. It shows itself once its view model is set, tells the
    /// view model when it closes and says when the text shown is cut.
    /// </summary>
    public partial class ExportObjectView
    {
        public ExportObjectView()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;
            Closing += (sender, args) => (DataContext as ExportObjectViewModel)?.ClosingCommand.Execute(null);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is ExportObjectViewModel viewModel)
            {
                viewModel.PropertyChanged += OnViewModelPropertyChanged;
                UpdateCutNotice(viewModel);
                if (!IsVisible)
                {
                    Show();
                }
            }
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ExportObjectViewModel.IsCut))
            {
                Dispatcher.Invoke(() => UpdateCutNotice((ExportObjectViewModel)sender));
            }
        }

        private void UpdateCutNotice(ExportObjectViewModel viewModel)
        {
            CutNotice.Visibility = viewModel.IsCut ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
