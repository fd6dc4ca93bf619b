/*
 * Code-behind for the PredictPartView user control; its constructor only loads the XAML content.
 */
using System.Windows;
using System.Windows.Controls;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.Predict.Parts
{
    /// <summary>
    /// Interaction logic for PredictPartView.xaml
    /// </summary>
    public partial class PredictPartView : UserControl
    {
        public PredictPartView()
        {
            InitializeComponent();
        }
    }
}
