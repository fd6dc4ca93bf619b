/*
 * Builds the Arm 4.5.1 hook table from the ClrVersion45_Arm table, so it keeps that class's Memcpy
 * overload hook, then adds the same three entries as ClrVersion451 through ClrVersion451_Common,
 * caching the result in s_methodsToHook.
 */
using Microsoft.VisualStudio.Debugger.CallStack;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Collections.Generic;

namespace Ilrun
{
    class ClrVersion451_Arm : ClrVersion45_Arm
    {
        internal ClrVersion451_Arm(IHost host) : base(host)
        {
        }

        protected override Dictionary<HookKey, MethodHookDelegate> GetMethodsToHook()
        {
            return s_methodsToHook;
        }

        protected new static Dictionary<HookKey, MethodHookDelegate> InternalGetMethodsToHook()
        {
            Dictionary<HookKey, MethodHookDelegate> result = ClrVersion45_Arm.InternalGetMethodsToHook();

            ClrVersion451_Common.AddCommonMethodsToHook(result);
            return result;
        }

        static Dictionary<HookKey, MethodHookDelegate> s_methodsToHook = InternalGetMethodsToHook();
    }
}
