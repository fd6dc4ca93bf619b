namespace SolvaVex.CloudDebugger.Protocol
{
    public class OzTextChangeEvent
    {
    }
}
