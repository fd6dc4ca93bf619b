using SolvaVex.DebuggerShared.UI;

namespace SolvaVex.DebuggerSharedPro.Visualizer.TracePoints
{
    /// <summary>The editor window of a tracepoint's message, with a preview of what it prints.</summary>
    public partial class TracepointMessageEditorWindow : SolvaVexModelessWindow
    {
        public TracepointMessageEditorWindow()
        {
            InitializeComponent();
        }
    }
}
