namespace DebuggerShared.Hud.InterLine
{
    /// <summary>An annotation that may be shown collapsed: only an enabled one expands.</summary>
    public interface IInterlineExpansionModeDecider
    {
        bool IsEnabled { get; }
    }
}
