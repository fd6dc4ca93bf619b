namespace DebuggerShared.Services.DebugVisualizers
{
    /// <summary>A debugger visualizer that can show a value (its name, as the debugger lists it).</summary>
    public class DebuggerVisualization
    {
        public DebuggerVisualization(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
