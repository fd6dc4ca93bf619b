namespace SolvaVex.DebuggerSharedPro.Visualizer.TracePoints
{
    /// <summary>The tracepoints tool window: the messages the tracepoints printed, searchable and exportable.</summary>
    public partial class TracepointsControl
    {
        public TracepointsControl()
        {
            InitializeComponent();
        }
    }
}
