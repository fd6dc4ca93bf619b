namespace SolvaVex.DebuggerSharedPro.Visualizer.PredictEndOfMethod
{
    public partial class PredictEndOfMethodView
    {
        public PredictEndOfMethodView()
        {
            InitializeComponent();
        }
    }
}
