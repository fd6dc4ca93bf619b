/*
 * Builds the Arm 4.5 hook table: the ClrVersion45 table plus one hook for the Buffer.Memcpy
 * overload taking (byte*, byte*, int), which reuses the System_Buffer.Memcpy delegate. The table
 * is built once into s_methodsToHook, returned by GetMethodsToHook, and extended by
 * ClrVersion451_Arm.
 */
using Microsoft.VisualStudio.Debugger.CallStack;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Collections.Generic;

namespace Ilrun
{
    class ClrVersion45_Arm : ClrVersion45
    {
        internal ClrVersion45_Arm(IHost host) : base(host)
        {
        }

        protected override Dictionary<HookKey, MethodHookDelegate> GetMethodsToHook()
        {
            return s_methodsToHook;
        }

        protected new static Dictionary<HookKey, MethodHookDelegate> InternalGetMethodsToHook()
        {
            Dictionary<HookKey, MethodHookDelegate> result = ClrVersion45.InternalGetMethodsToHook();

            HookManager.AddHookForOneOverloadOnly(result, "System.Buffer", "Memcpy", new string[] { "System.Byte*", "System.Byte*", "System.Int32" }, new MethodHookDelegate(MscorlibHooks.System_Buffer.Memcpy));
            return result;
        }

        static Dictionary<HookKey, MethodHookDelegate> s_methodsToHook = InternalGetMethodsToHook();
    }
}
