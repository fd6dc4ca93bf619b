namespace DebuggerShared.Visualizer.ContextActions
{
    /// <summary>What a menu item shows in the editor while it is highlighted (e.g. the code it acts on).</summary>
    public interface ISolvaVexBehaviour
    {
        void OnHighlighted();

        void OnUnhighlighted();
    }
}
