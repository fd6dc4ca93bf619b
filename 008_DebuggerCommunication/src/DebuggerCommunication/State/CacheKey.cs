using System;

namespace SolvaVex.CloudDebugger.Protocol.State
{
    public class CacheKey
    {
        public Guid StateGuid { get; set; }
        public string MethodIdentifier { get; set; }
        public OzTextSpan TextSpan { get; set; }
        public string InternalName { get; set; }
        public string ParentInternalName { get; set; }

        public CacheKey()
        {
        }

        public CacheKey(CacheKey other)
        {
            StateGuid = other.StateGuid;
            MethodIdentifier = other.MethodIdentifier;
            TextSpan = other.TextSpan;
            InternalName = other.InternalName;
            ParentInternalName = other.ParentInternalName;
        }
    }
}
