/*
 * Code-behind for the recursion annotation control; its constructor only loads the XAML through
 * InitializeComponent.
 */
using System.Windows.Controls;
using DebuggerShared.Package.VisualizerShared;
namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.Recursion
{
    /// <summary>
    /// Interaction logic for RecursionAnnotationView.xaml
    /// </summary>
    public partial class RecursionAnnotationView : UserControl
    {
        
        public RecursionAnnotationView()
        {
            InitializeComponent();
        }
    }

}
