using System;

namespace SolvaVex.CloudDebugger.Protocol
{
    /// <summary>
    /// Gives implementers a settable Guid identity.
    /// </summary>
    public interface IIdentifiable
    {
        Guid Id { get; set; }
    }
}
