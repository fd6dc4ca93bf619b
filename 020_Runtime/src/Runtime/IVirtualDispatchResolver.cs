/*
 * Maps a virtual method and its receiver slot to the method to call, and can clear a dispatch
 * cache.
 */
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    internal interface IVirtualDispatchResolver
    {
        MethodInfo ResolveVirtual(Slot slotThis, MethodInfo method);
        void ClearDispatchCache();
    }
}
