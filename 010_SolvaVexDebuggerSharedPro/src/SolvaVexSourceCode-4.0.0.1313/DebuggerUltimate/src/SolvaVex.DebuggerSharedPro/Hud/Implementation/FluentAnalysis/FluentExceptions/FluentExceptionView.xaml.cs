/*
 * Code-behind for the fluent exception XAML view; it only loads the markup-defined content.
 */
using System.Windows.Controls;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.FluentExceptions
{
    public partial class FluentExceptionView : UserControl
    {
        public FluentExceptionView()
        {
            InitializeComponent();
        }
    }
}
