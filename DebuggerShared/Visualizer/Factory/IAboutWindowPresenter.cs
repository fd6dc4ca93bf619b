namespace DebuggerShared.Visualizer.Factory
{
    /// <summary>Shows SolvaVex's about window (where a trial that ran out is renewed).</summary>
    public interface IAboutWindowPresenter
    {
    }
}
