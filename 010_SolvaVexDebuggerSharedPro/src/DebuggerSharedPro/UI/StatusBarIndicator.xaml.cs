namespace SolvaVex.DebuggerSharedPro.UI
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for StatusBarIndicator.xaml
    /// </summary>
    public partial class StatusBarIndicator : UserControl
    {
        public StatusBarIndicator()
        {
            // Builds the control from XAML. Its DataContext is assigned by whoever creates it.
            InitializeComponent();
        }
    }
}
