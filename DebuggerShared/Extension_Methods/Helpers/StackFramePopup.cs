using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace DebuggerShared.Extension_Methods.Helpers
{
    /// <summary>
    /// The popup a call stack document opens where a frame's method name matches several members: it lists them
    /// (its data context is a <c>StackFramePopupViewModel</c>), and choosing one goes to it; a click outside closes it.
    /// </summary>
    public class StackFramePopup : Popup
    {
        public StackFramePopup()
        {
            StaysOpen = false;
            Placement = PlacementMode.AbsolutePoint;
            var list = new ListBox { DisplayMemberPath = "Name" };
            list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Symbols"));
            list.SetBinding(Selector.SelectedItemProperty, new Binding("SelectedSymbol"));
            Child = list;
        }
    }
}
