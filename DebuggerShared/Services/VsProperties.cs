using System;
using System.ComponentModel.Composition;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Services
{
    /// <summary>The running Visual Studio's properties, read from its DTE.</summary>
    [Export(typeof(IVsProperties))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class VsProperties : IVsProperties
    {
        public Version Version => VisualStudioServices.GetVisualStudioVersion();
    }
}
