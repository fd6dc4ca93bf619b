/*
 * Defines the 4.5.1 hook table as the 4.5 table plus three entries: Enum.GetHashCode,
 * Enum.GetValue and Path.GetFullPath. These entries live in ClrVersion451_Common, so the Arm
 * variant adds the identical set. The table is built once into s_methodsToHook and returned by
 * GetMethodsToHook.
 */
using Microsoft.VisualStudio.Debugger.CallStack;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Ilrun
{
    class ClrVersion451_Common
    {
        /// <summary>
        /// Edits the caller's dictionary in place; Dictionary.Add throws if any of these three keys
        /// is already present.
        /// </summary>
        internal static void AddCommonMethodsToHook(Dictionary<HookKey, MethodHookDelegate> result)
        {
            result.Add(new HookKey("System.Enum", "GetHashCode"), new MethodHookDelegate(MscorlibHooks.System_Enum.GetHashCode));
            result.Add(new HookKey("System.Enum", "GetValue"), new MethodHookDelegate(MscorlibHooks.System_Enum.GetValue));
            result.Add(new HookKey("System.IO.Path", "GetFullPath"), new MethodHookDelegate(MscorlibHooks.System_IO.GetFullPath));
        }
    }

    class ClrVersion451 : ClrVersion45
    {
        internal ClrVersion451(IHost host) : base(host)
        {
        }

        protected override Dictionary<HookKey, MethodHookDelegate> GetMethodsToHook()
        {
            return s_methodsToHook;
        }

        protected static new Dictionary<HookKey, MethodHookDelegate> InternalGetMethodsToHook()
        {
            Dictionary<HookKey, MethodHookDelegate> result = ClrVersion45.InternalGetMethodsToHook();

            ClrVersion451_Common.AddCommonMethodsToHook(result);

            return result;
        }

        static Dictionary<HookKey, MethodHookDelegate> s_methodsToHook = InternalGetMethodsToHook();
    }
}
