namespace SolvaVex.DebuggerSharedPro.Hud.PartDataTip
{
    /// <summary>
    /// A part data tip that shows its view model's values (<c>WatchTreeViewModel</c>) in a watch tree, framed as a pinned
    /// value is, with borders to resize it by.
    /// </summary>
    public partial class WatchTreePartDataTipWindow : PartDataTipWindow
    {
        public WatchTreePartDataTipWindow()
        {
            InitializeComponent();
            InitControls(WatchControlOfPart, PinnedControl);
        }
    }
}
