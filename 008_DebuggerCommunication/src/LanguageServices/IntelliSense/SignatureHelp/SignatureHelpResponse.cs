using System.Collections.Generic;

namespace SolvaVex.CloudDebugger.Protocol.Intellisense.SignatureHelp
{
    public class SignatureHelpResponse
    {
        public IEnumerable<SignatureHelpItem> Signatures { get; set; }
        public int ActiveSignature { get; set; }
        public int ActiveParameter { get; set; }
    }
}
