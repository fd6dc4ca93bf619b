namespace SolvaVex.DebuggerSharedPro.Visualizer.Probing
{
    /// <summary>A visualization that draws its own control into the code editor, through its drawing mechanism.</summary>
    public abstract class DrawnVisualization
    {
        protected DrawnVisualization(DrawingMechanism drawer)
        {
            Drawer = drawer;
        }

        protected DrawingMechanism Drawer { get; }
    }
}
