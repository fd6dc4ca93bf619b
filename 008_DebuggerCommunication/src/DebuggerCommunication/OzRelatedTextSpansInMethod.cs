using System.Collections.Generic;

namespace SolvaVex.CloudDebugger.Protocol
{
    public class OzRelatedTextSpansInMethod
    {
        public string MethodIdentifier { get; set; }
        public List<OzTextSpan> RelatedSpans { get; set; }
    }
}
