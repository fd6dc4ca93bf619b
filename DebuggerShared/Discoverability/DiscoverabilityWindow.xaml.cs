using SolvaVex.DebuggerShared.UI;

namespace DebuggerShared.Discoverability
{
    /// <summary>A small window beside a data tip that shows a <see cref="DiscoverabilityViewModelBase"/> hint.</summary>
    public partial class DiscoverabilityWindow : SolvaVexModelessWindow
    {
        public DiscoverabilityWindow()
        {
            InitializeComponent();
        }
    }
}
