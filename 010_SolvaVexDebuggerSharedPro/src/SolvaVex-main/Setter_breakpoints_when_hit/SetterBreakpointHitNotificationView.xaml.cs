/*
 * Code-behind for the setter-breakpoint-hit notification control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.SetterBreakpointHit
{
    public partial class SetterBreakpointHitNotificationView : UserControl
    {
        public SetterBreakpointHitNotificationView()
        {
            InitializeComponent();
        }
    }
}
