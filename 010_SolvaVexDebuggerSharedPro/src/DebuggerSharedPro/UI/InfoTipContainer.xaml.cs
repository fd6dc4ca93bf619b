namespace SolvaVex.DebuggerSharedPro.UI
{
    using System.ComponentModel.Composition;
    using System.Windows;

    /// <summary>
    /// Interaction logic for InfoTipContainer.xaml
    /// </summary>
    public partial class InfoTipContainer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InfoTipContainer" /> class.
        /// </summary>
        public InfoTipContainer()
        {
            // Loads the XAML content. Named elements are not available until this has run.
            this.InitializeComponent();
        }
    }
}
