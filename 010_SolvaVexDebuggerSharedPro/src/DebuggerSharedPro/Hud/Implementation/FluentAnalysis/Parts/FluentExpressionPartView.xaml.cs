/*
 * Code-behind for the fluent expression part view; it only loads the XAML markup.
 */
using System.Windows.Controls;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Parts
{
    /// <summary>
    /// Interaction logic for FluentExpressionPartView.xaml
    /// </summary>
    public partial class FluentExpressionPartView : UserControl
    {
        /// <summary>
        /// InitializeComponent builds the control from its XAML.
        /// </summary>
        public FluentExpressionPartView()
        {
            InitializeComponent();
        }
    }
}
