using System;

namespace SolvaVex.Infrastructure.Common.Services
{
    /// <summary>Properties of the Visual Studio that hosts the extension.</summary>
    public interface IVsProperties
    {
        /// <summary>The version of the running Visual Studio (e.g. 17.0).</summary>
        Version Version { get; }
    }
}
