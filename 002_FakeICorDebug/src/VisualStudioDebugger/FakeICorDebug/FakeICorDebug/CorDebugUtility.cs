using Ilrun;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    static class CorDebugUtility
    {
        internal static CorAppDomain GetAppDomainForSlot(Slot slot)
        {
            return Plumbing.GetAssemblyResolver(slot.GetTypeX()).AppDomain;
        }

        /// <summary>The indices of the element at a position, counted row by row (the last index runs fastest); a position
        /// outside the array is an invalid argument.</summary>
        internal static int[] GetIndicesFromPosition(Slot array, int position)
        {
            if (position < 0 || position >= array.GetArrayLength())
                throw new CorDebugFailureException(HResult.E_INVALIDARG);
            int[] dims = array.GetDimensions();
            int[] lowerBounds = array.GetLowerBounds();
            var indices = new int[dims.Length];
            for (int i = dims.Length - 1; i >= 0; i--)
            {
                indices[i] = lowerBounds[i] + position % dims[i];
                position /= dims[i];
            }
            return indices;
        }

        internal static CorClass GetCorClassForTypeX(Microsoft.VisualStudio.Debugger.Metadata.Type type)
        {
            return new CorClass(type);
        }

        internal static CorModule CorModule(Module module)
        {
            return new CorModule(module);
        }
    }
}
