using System;

namespace SolvaVex.Infrastructure.Common
{
    [Flags]
    public enum SolvaVexDebuggerMode
    {
        VisualStudio = 1,
        VisualStudioExtension = 2,
        OnDemand = 4,
        Steam = 8,
        NoPredict = 16,
        NODE_SERVER = 32
    }
}
