namespace DebuggerShared.Visualizer.Factory
{
    /// <summary>What a command acts on, and where in SolvaVex it was asked for.</summary>
    public abstract class ContextData
    {
        protected ContextData(SolvaVexContext solvaVexContext)
        {
            SolvaVexContext = solvaVexContext;
        }

        public SolvaVexContext SolvaVexContext { get; }
    }
}
