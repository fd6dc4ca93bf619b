namespace SolvaVex.DebuggerSharedPro.Hud.PartDataTip
{
    /// <summary>The part data tip of Predict's loops and branches: the values of the part, in a watch tree, over its view model's tree.</summary>
    public partial class PredictPartDataTipWindow : PartDataTipWindow
    {
        public PredictPartDataTipWindow()
        {
            InitializeComponent();
            InitControls(WatchControlOfPart, PinnedControl);
        }
    }
}
