namespace SolvaVex.CloudDebugger.Protocol
{
    public class OzTextPosition
    {
        public OzTextPosition(int line, int column)
        {
            Line = line;
            Column = column;
        }

        public int Line { get; set; }
        public int Column { get; set; }
    }
}
