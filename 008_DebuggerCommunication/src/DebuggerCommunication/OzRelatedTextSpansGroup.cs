using System.Collections.Generic;

namespace SolvaVex.CloudDebugger.Protocol
{
    public class OzRelatedTextSpansGroup
    {
        public List<OzRelatedTextSpansInMethod> RelatedSpans { get; set; }
    }
}
