/*
 * Groups the host services that IHost returns from GetClrNcHostService: method hooks for a type
 * universe, object layouts, method handle slots, and mapping a function pointer slot back to its
 * method.
 */
using System.Collections.Generic;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Reflection.Adds;

namespace Ilrun
{
    internal interface IClrNcHostService
    {
        IEnumerable<MethodHookDescriptor> GetHostMethodHooks(ITypeUniverse typeUniverse);
        IObjectLayout GetObjectLayout(Type type);
        Slot GetSlotForRuntimeMethodHandle(IHost host, MethodBase method);
        MethodBase TryResolveFunctionPointerDestination(Slot functionPointerSlot);
    }
}
