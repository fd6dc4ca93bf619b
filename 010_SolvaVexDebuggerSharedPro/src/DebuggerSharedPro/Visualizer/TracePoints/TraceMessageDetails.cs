namespace SolvaVex.DebuggerSharedPro.Visualizer.TracePoints
{
    /// <summary>The text of a tracepoint message; its id is the printing tracepoint's revision number, so the messages of
    /// one tracepoint share it.</summary>
    public class TraceMessageDetails
    {
        public TraceMessageDetails(int id, string text)
        {
            Id = id;
            Text = text;
        }

        public int Id { get; }

        public string Text { get; }

        public override string ToString() => Text;
    }
}
