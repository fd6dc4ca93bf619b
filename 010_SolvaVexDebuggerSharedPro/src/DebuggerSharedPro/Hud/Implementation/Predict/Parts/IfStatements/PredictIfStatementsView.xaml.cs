/*
 * Code-behind for the user control defined in PredictIfStatementsView.xaml; its constructor loads
 * that markup through InitializeComponent.
 */
namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.Predict.Parts.IfStatements
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for PredictIfStatementsView.xaml
    /// </summary>
    public partial class PredictIfStatementsView : UserControl
    {
        public PredictIfStatementsView()
        {
            InitializeComponent();
        }
    }
}
