/*
 * Code-behind for the mute control's XAML view, whose constructor only loads the markup.
 */
using System.Windows.Controls;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Mute
{
    /// <summary>
    /// Interaction logic for MuteFluentQueryView.xaml
    /// </summary>
    public partial class MuteFluentQueryView : UserControl
    {
        public MuteFluentQueryView()
        {
            InitializeComponent();
        }
    }
}
