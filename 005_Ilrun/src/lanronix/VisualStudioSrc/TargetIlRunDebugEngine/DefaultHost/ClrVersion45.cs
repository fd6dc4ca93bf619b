/*
 * Builds the 4.5 hook table by adding to the dictionary returned by ClrVersion40's builder, and
 * caches it per class. InternalGetMethodsToHook only adds entries, including hooks for AppDomain,
 * JitHelpers, Enum, Buffer, compatibility switches and Internal.Runtime.CompilerServices.Unsafe.
 * s_methodsToHook stores the result at type initialisation, and GetMethodsToHook returns it.
 * ClrVersion451 and ClrVersion45_Arm build their tables by calling this builder, so every entry
 * added here also reaches them.
 */
using Microsoft.VisualStudio.Debugger.CallStack;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ilrun
{
    class ClrVersion45 : ClrVersion40
    {
        internal ClrVersion45(IHost host) : base(host)
        {
        }

        /// <summary>
        /// Returns this class's table; without the override, instances would use whatever
        /// ClrVersion40 returns, which lacks the hooks added below.
        /// </summary>
        protected override Dictionary<HookKey, MethodHookDelegate> GetMethodsToHook()
        {
            return s_methodsToHook;
        }

        /// <summary>
        /// Adds to the 4.0 dictionary in place and removes nothing, so every key below must be
        /// absent from the 4.0 table; otherwise Dictionary.Add throws during type initialisation.
        /// </summary>
        protected static new Dictionary<HookKey, MethodHookDelegate> InternalGetMethodsToHook()
        {
            Dictionary<HookKey, MethodHookDelegate> result = ClrVersion40.InternalGetMethodsToHook();

            result.Add(new HookKey("System.AppDomain", "IsAppXModel"), new MethodHookDelegate(MscorlibHooks.System_AppDomain.IsAppXModel));
            result.Add(new HookKey("System.AppDomain", "IsAppXDesignMode"), new MethodHookDelegate(MscorlibHooks.System_AppDomain.IsAppXDesignMode));
            result.Add(new HookKey("System.Runtime.CompilerServices.JitHelpers", "UnsafeCast"), new MethodHookDelegate(MscorlibHooks.System_Runtime_CompilerServices_JitHelpers.UnsafeCast));
            result.Add(new HookKey("System.Runtime.CompilerServices.JitHelpers", "UnsafeCastToStackPointer"), new MethodHookDelegate(MscorlibHooks.System_Runtime_CompilerServices_JitHelpers.UnsafeCastToStackPointer));
            result.Add(new HookKey("System.Runtime.CompilerServices.JitHelpers", "UnsafeEnumCast"), new MethodHookDelegate(MscorlibHooks.System_Runtime_CompilerServices_JitHelpers.UnsafeEnumCast));
            result.Add(new HookKey("System.Runtime.CompilerServices.JitHelpers", "GetRawSzArrayData"), new MethodHookDelegate(MscorlibHooks.System_Runtime_CompilerServices_JitHelpers.GetRawSzArrayData));
            result.Add(new HookKey("System.Runtime.CompilerServices.JitHelpers", "GetStringHandleOnStack"), new MethodHookDelegate(MscorlibHooks.System_Runtime_CompilerServices_JitHelpers.GetStringHandleOnStack));
            result.Add(new HookKey("System.Runtime.InteropServices.Marshal", "GetInspectableIids"), new MethodHookDelegate(MscorlibHooks.System_Runtime_InteropServices_Marshal.GetInspectableIids));
            result.Add(new HookKey("System.Enum", "GetCachedValuesAndNames"), new MethodHookDelegate(MscorlibHooks.System_Enum.GetCachedValuesAndNames));
            result.Add(new HookKey("System.Resources.ManifestBasedResourceGroveler", "GetNeutralResourcesLanguageAttribute"), new MethodHookDelegate(MscorlibHooks.System_Resource_ManifestBasedResourceGroveler.GetNeutralResourcesLanguageAttribute));
            result.Add(new HookKey("System.Diagnostics.Tracing.FrameworkEventSource", "get_IsInitialized"), new MethodHookDelegate(MscorlibHooks.System_Diagnostics_Tracing_FrameworkEventSource.get_IsInitialized));
            result.Add(new HookKey("System.Security.CodeAccessSecurityEngine", "QuickCheckForAllDemands"), new MethodHookDelegate(MscorlibHooks.System_Security_CodeAccessSecurityEngine.QuickCheckForAllDemands));
            result.Add(new HookKey("System.Reflection.RuntimeAssembly", "IsFrameworkAssembly"), new MethodHookDelegate(MscorlibHooks.System_Reflection_Assembly.IsFrameworkAssembly));
            result.Add(new HookKey("System.Reflection.RuntimeAssembly", "UseRelativeBindForSatellites"), new MethodHookDelegate(MscorlibHooks.System_Reflection_Assembly.UseRelativeBindForSatellites));
            result.Add(new HookKey("System.Threading.Interlocked", "ExchangeAdd"), new MethodHookDelegate(MscorlibHooks.System_Threading_Interlocked.ExchangeAdd));
            result.Add(new HookKey("System.Globalization.CultureInfo", "CanSendCrossDomain"), new MethodHookDelegate(MscorlibHooks.System_Globalization_CultureInfo.CanSendCrossDomain));
            result.Add(new HookKey("System.Environment", "GetResourceFromDefaultUsedFallback"), new MethodHookDelegate(MscorlibHooks.System_Environment.GetResourceFromDefaultUsedFallback));
            result.Add(new HookKey("System.String", "InternalUseRandomizedHashing"), new MethodHookDelegate(MscorlibHooks.System_String.InternalUseRandomizedHashing));
            // __Memcpy is keyed under its own name but shares the System_Buffer.Memcpy delegate,
            // which ClrVersion45_Arm also reuses for a Memcpy overload.
            result.Add(new HookKey("System.Buffer", "__Memcpy"), new MethodHookDelegate(MscorlibHooks.System_Buffer.Memcpy));
            result.Add(new HookKey("System.Buffer", "Memmove"), new MethodHookDelegate(MscorlibHooks.System_Buffer.Memmove));
            result.Add(new HookKey("System.AppContextDefaultValues", "OpenRegKeyNoThrow"), new MethodHookDelegate(MscorlibHooks.System_AppContextDefaultValues.OpenRegKeyNoThrow));
            result.Add(new HookKey("System.AppContextDefaultValues", "ParseTargetFrameworkName"), new MethodHookDelegate(MscorlibHooks.System_AppContextDefaultValues.ParseTargetFrameworkName));
            result.Add(new HookKey("System.Runtime.Versioning.BinaryCompatibility", "get_AppWasBuiltForFramework"), new MethodHookDelegate(MscorlibHooks.System_Runtime_Versioning_BinaryCompatibility.get_AppWasBuiltForFramework));
            result.Add(new HookKey("System.Runtime.Versioning.BinaryCompatibility", "get_AppWasBuiltForVersion"), new MethodHookDelegate(MscorlibHooks.System_Runtime_Versioning_BinaryCompatibility.get_AppWasBuiltForVersion));
            result.Add(new HookKey("System.Runtime.Versioning.CompatibilitySwitch", "GetAppContextOverridesInternalCall"), new MethodHookDelegate(MscorlibHooks.System_Runtime_Versioning_CompatibilitySwitch.GetAppContextOverridesInternalCall));
            result.Add(new HookKey("System.Runtime.Versioning.CompatibilitySwitch", "GetValueInternalCall"), new MethodHookDelegate(MscorlibHooks.System_Runtime_Versioning_CompatibilitySwitch.GetValueInternalCall));

            // These Unsafe entries are keyed only by type and method name, unlike ReadUnaligned
            // below, which is registered per parameter list.
            result.Add(new HookKey("Internal.Runtime.CompilerServices.Unsafe", "As"), new MethodHookDelegate(MscorlibHooks.Internal_Runtime_CompilerServices_Unsafe.As));
            result.Add(new HookKey("Internal.Runtime.CompilerServices.Unsafe", "AreSame"), new MethodHookDelegate(MscorlibHooks.Internal_Runtime_CompilerServices_Unsafe.AreSame));
            result.Add(new HookKey("Internal.Runtime.CompilerServices.Unsafe", "AddByteOffset"), new MethodHookDelegate(MscorlibHooks.Internal_Runtime_CompilerServices_Unsafe.AddByteOffset));
            result.Add(new HookKey("Internal.Runtime.CompilerServices.Unsafe", "Add"), new MethodHookDelegate(MscorlibHooks.Internal_Runtime_CompilerServices_Unsafe.Add));
            // ReadUnaligned is registered twice, each time with one parameter type-name list, so
            // the void* and byte& overloads get separate delegates; two plain Add calls with the
            // same type-and-name key would throw.
            HookManager.AddHookForOneOverloadOnly(result, "Internal.Runtime.CompilerServices.Unsafe", "ReadUnaligned", new string[] { "System.Void*" }, new MethodHookDelegate(MscorlibHooks.Internal_Runtime_CompilerServices_Unsafe.ReadUnaligned));
            HookManager.AddHookForOneOverloadOnly(result, "Internal.Runtime.CompilerServices.Unsafe", "ReadUnaligned", new string[] { "System.Byte&" }, new MethodHookDelegate(MscorlibHooks.Internal_Runtime_CompilerServices_Unsafe.ReadUnaligned_ByteRef));

            return result;
        }

        /// <summary>
        /// Built once at type initialisation. The call chain also runs the 4.0 and 3.5 builders,
        /// and the dictionary they return is edited here.
        /// </summary>
        static Dictionary<HookKey, MethodHookDelegate> s_methodsToHook = InternalGetMethodsToHook();
    }
}
