namespace SolvaVex.CloudDebugger.Protocol
{
    public class OzParticipant
    {
    }
}
