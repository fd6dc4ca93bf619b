using SolvaVex.DebuggerShared.UI;

namespace SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints
{
    /// <summary>The editor window of a conditional or setter breakpoint (its view model says which).</summary>
    public partial class BreakpointEditorWindow : SolvaVexModelessWindow
    {
        public BreakpointEditorWindow()
        {
            InitializeComponent();
        }
    }
}
