/*
 * Adds 4.0-runtime behaviour on top of ClrVersion35. It maps the 4.0 runtime's reflection type
 * names to reflection object kinds and back. It builds a method-hook table once and caches it. It
 * answers calls into the debugger-related types itself. InternalGetMethodsToHook starts from the
 * 3.5 table, removes some entries and adds new ones; the result is stored in s_methodsToHook,
 * which GetMethodsToHook returns. TryGetHook handles members of Debugger and DebuggableAttribute
 * directly and passes every other method to the base lookup.
 */
using Microsoft.VisualStudio.Debugger.CallStack;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.Debugger.Evaluation;
using Microsoft.VisualStudio.Debugger.Evaluation.ClrCompilation;
using Microsoft.VisualStudio.Debugger.Exceptions;
using Microsoft.VisualStudio.Debugger.Metadata;
using Microsoft.VisualStudio.Debugger.Native;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection.Adds;
using System.Runtime.InteropServices;

namespace Ilrun
{
    class ClrVersion40 : ClrVersion35
    {
        /// <summary>
        /// Full names of the 4.0 runtime's concrete reflection classes; GetReflectionObjectType
        /// matches on them, and the RuntimeAssembly name also keys two hooks below.
        /// </summary>
        const string RuntimeAssemblyTypeName = "System.Reflection.RuntimeAssembly";
        const string RuntimeModuleTypeName = "System.Reflection.RuntimeModule";
        const string RuntimeParameterInfoTypeName = "System.Reflection.RuntimeParameterInfo";

        internal ClrVersion40(IHost host) : base(host)
        {
        }

        // Returns the build number of the runtime.  For instance, version 4.0.30319.1001 would return 30319;
        int GetMscorlibBuildNumber()
        {
            // Asks mscoree's GetFileVersion for the version string of the file behind the system
            // assembly's manifest module, then parses everything after its first five characters;
            // a returned "v4.0.30319" leaves "30319". A failing HRESULT or a FormatException
            // yields 0, and any other parse exception propagates.
            string mscorwksLocation = TypeUniverse.GetSystemAssembly().ManifestModule.FullyQualifiedName;
            char[] buffer = new char[256];
            int cchFilePath;
            int hr = NativeMethods.GetFileVersion(mscorwksLocation, buffer, buffer.Length, out cchFilePath);
            if (hr < 0)
            {
                return 0;
            }

            // The string covers all 256 characters, so it includes the zero characters left after
            // the native text in the freshly allocated buffer.
            string version = new string(buffer);
            try
            {
                return Int32.Parse(version.Substring(5));
            }
            catch (FormatException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Recognises the three 4.0 reflection classes by full name; any other type falls through
        /// to the 3.5 mapping, so names the base already handles keep working.
        /// </summary>
        internal override ReflectionObjectType GetReflectionObjectType(Microsoft.VisualStudio.Debugger.Metadata.Type runtimeType)
        {
            switch (runtimeType.FullName)
            {
                case RuntimeAssemblyTypeName:
                    return ReflectionObjectType.Assembly;
                case RuntimeModuleTypeName:
                    return ReflectionObjectType.Module;
                case RuntimeParameterInfoTypeName:
                    return ReflectionObjectType.ParameterInfo;
            }

            return base.GetReflectionObjectType(runtimeType);
        }

        /// <summary>
        /// Inverse of GetReflectionObjectType for the same three kinds: each maps to its 4.0 known
        /// type, and other kinds defer to the base, so both methods must change together.
        /// </summary>
        internal override KnownType GetTypeForRuntimeReflectionObject(ReflectionObjectType type)
        {
            switch (type)
            {
                case ReflectionObjectType.Assembly:
                    return KnownType.System_Reflection_RuntimeAssembly;

                case ReflectionObjectType.Module:
                    return KnownType.System_Reflection_RuntimeModule;

                case ReflectionObjectType.ParameterInfo:
                    return KnownType.System_Reflection_RuntimeParameterInfo;
            }

            return base.GetTypeForRuntimeReflectionObject(type);
        }

        /// <summary>
        /// SizeParamIndex = 2 ties the marshalled array length to cchBuffer, and In, Out copies the
        /// characters written by the native call back into the managed array.
        /// </summary>
        static class NativeMethods
        {
            [DllImport("mscoree.dll", CharSet = CharSet.Unicode)]
            internal extern static int GetFileVersion([MarshalAs(UnmanagedType.LPWStr), In] string szFilename,
                [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2), In, Out] char[] szBuffer, [In] int cchBuffer, out int dwLength);
        }

        /// <summary>
        /// Returns the 4.0 table built once below; without this override, instances would get
        /// whatever table the base class returns.
        /// </summary>
        protected override Dictionary<HookKey, MethodHookDelegate> GetMethodsToHook()
        {
            return s_methodsToHook;
        }

        /// <summary>
        /// Takes the dictionary returned by ClrVersion35.InternalGetMethodsToHook and edits it in
        /// place. Because 'new' hides the base static, each version calls its parent's builder
        /// explicitly, and derived versions in turn edit what this method returns.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        protected static new Dictionary<HookKey, MethodHookDelegate> InternalGetMethodsToHook()
        {
            Dictionary<HookKey, MethodHookDelegate> result = ClrVersion35.InternalGetMethodsToHook();

            // Dictionary.Add throws on a key that already exists, so any key that appears in the
            // 3.5 table and is also added here must be removed first; Remove on a missing key just
            // returns false.
            result.Remove(new HookKey("System.Enum", "InternalGetEnumValues"));
            result.Remove(new HookKey("System.Environment", "nativeIsWin9x"));
            result.Remove(new HookKey("System.Security.CodeAccessPermission", "DemandInternal"));
            result.Remove(new HookKey("System.Text.StringBuilder", "ToString"));

            // additional or updated hooks for 40 ---------------------------------------------------------------

            result.Add(new HookKey("System.Runtime.CompilerServices.RuntimeHelpers", "GetHashCode"), new MethodHookDelegate(MscorlibHooks.System_Object.InternalGetHashCode));
            result.Add(new HookKey("System.Runtime.Serialization.FormatterServices", "GetEnableUnsafeTypeForwarders"), new MethodHookDelegate(MscorlibHooks.System_Runtime_Serialization_FormatterServices.GetEnableUnsafeTypeForwarders));
            result.Add(new HookKey("System.Type", "op_Equality"), new MethodHookDelegate(MscorlibHooks.System_Type.op_Equality));
            result.Add(new HookKey("System.Type", "op_Inequality"), new MethodHookDelegate(MscorlibHooks.System_Type.op_Inequality));
            result.Add(new HookKey("System.RuntimeTypeHandle", "CreateInstanceForAnotherGenericParameter"), new MethodHookDelegate(MscorlibHooks.System_RuntimeTypeHandle.CreateInstanceForAnotherGenericParameter));
            result.Add(new HookKey("System.RuntimeTypeHandle", "Allocate"), new MethodHookDelegate(MscorlibHooks.System_RuntimeTypeHandle.Allocate));
            result.Add(new HookKey("System.Enum", "GetEnumValues"), new MethodHookDelegate(MscorlibHooks.System_Enum.GetEnumValues));
            result.Add(new HookKey("System.RuntimeType", "GetEnumValues"), new MethodHookDelegate(MscorlibHooks.System_RuntimeType.GetEnumValues));
            result.Add(new HookKey("System.RuntimeType", "IsEnumDefined"), new MethodHookDelegate(MscorlibHooks.System_RuntimeType.IsEnumDefined));
            result.Add(new HookKey("System.Enum", "HasFlag"), new MethodHookDelegate(MscorlibHooks.System_Enum.HasFlag));
            result.Add(new HookKey("System.Enum", "InternalGetValue"), new MethodHookDelegate(MscorlibHooks.System_Enum.InternalGetValue));
            result.Add(new HookKey("System.Globalization.CultureData", "LocaleNameToLCID"), new MethodHookDelegate(MscorlibHooks.System_Globalization_CultureData.LocaleNameToLCID));
            result.Add(new HookKey("System.Globalization.CultureData", "nativeInitCultureData"), new MethodHookDelegate(MscorlibHooks.System_Globalization_CultureData.nativeInitCultureData));
            result.Add(new HookKey("System.Globalization.CultureInfo", "nativeGetDefaultLocaleName"), new MethodHookDelegate(MscorlibHooks.System_Globalization_CultureInfo.nativeGetDefaultLocaleName));
            result.Add(new HookKey("System.Globalization.CultureInfo", "get_CurrentUICulture"), new MethodHookDelegate(MscorlibHooks.System_Globalization_CultureInfo.get_CurrentUICulture));
            result.Add(new HookKey("System.Globalization.CultureInfo", "get_CurrentCulture"), new MethodHookDelegate(MscorlibHooks.System_Globalization_CultureInfo.get_CurrentCulture));
            result.Add(new HookKey(RuntimeAssemblyTypeName, "GetExecutingAssembly"), new MethodHookDelegate(MscorlibHooks.System_Reflection_Assembly.GetExecutingAssembly));
            result.Add(new HookKey(RuntimeAssemblyTypeName, "nLoad"), new MethodHookDelegate(MscorlibHooks.System_Reflection_Assembly.nLoad));
            result.Add(new HookKey("System.Globalization.CultureInfo", "nativeGetResourceFallbackArray"), new MethodHookDelegate(MscorlibHooks.System_Globalization_CultureInfo.nativeGetResourceFallbackArray));
            result.Add(new HookKey("System.Threading.Thread", "get_ManagedThreadId"), new MethodHookDelegate(MscorlibHooks.System_Threading_Thread.get_ManagedThreadId));
            result.Add(new HookKey("System.Exception", "GetStackTrace"), new MethodHookDelegate(MscorlibHooks.System_Exception.GetStackTrace));
            result.Add(new HookKey("System.Environment", "TriggerCodeContractFailure"), new MethodHookDelegate(MscorlibHooks.System_Environment.TriggerCodeContractFailure));
            result.Add(new HookKey("System.BCLDebug", "GetRegistryLoggingValues"), new MethodHookDelegate(MscorlibHooks.System_BCLDebug.GetRegistryLogging));
            result.Add(new HookKey("System.BCLDebug", "Log"), new MethodHookDelegate(MscorlibHooks.System_BCLDebug.Log));
            result.Add(new HookKey("System.BCLDebug", "Trace"), new MethodHookDelegate(MscorlibHooks.System_BCLDebug.Trace));
            result.Add(new HookKey("System.BCLDebug", "CheckEnabled"), new MethodHookDelegate(MscorlibHooks.System_BCLDebug.CheckEnabled));
            result.Add(new HookKey("System.BCLDebug", "Correctness"), new MethodHookDelegate(MscorlibHooks.System_BCLDebug.Correctness));
            // Marshal.SizeOf is dropped and SizeOfHelper gets a hook instead; no Add in this
            // method reuses the SizeOf key, so the removal can sit after the additions.
            result.Remove(new HookKey("System.Runtime.InteropServices.Marshal", "SizeOf"));
            result.Add(new HookKey("System.Runtime.InteropServices.Marshal", "SizeOfHelper"), new MethodHookDelegate(MscorlibHooks.System_Runtime_InteropServices_Marshal.SizeOfHelper));
            result.Add(new HookKey("System.Runtime.InteropServices.Marshal", "GetSystemMaxDBCSCharSize"), new MethodHookDelegate(MscorlibHooks.System_Runtime_InteropServices_Marshal.GetSystemMaxDBCSCharSize));

            return result;
        }

        /// <summary>
        /// Filled when the type is initialised, which also runs ClrVersion35's builder; a duplicate
        /// key in any Add here therefore surfaces as a type-initialisation failure the first time
        /// ClrVersion40 is used.
        /// </summary>
        static Dictionary<HookKey, MethodHookDelegate> s_methodsToHook = InternalGetMethodsToHook();
        /// <summary>
        /// Returns null when there is no declaring type. For Debugger and DebuggableAttribute
        /// members it always builds the answer here and never consults the base table; every other
        /// method goes to base.TryGetHook.
        /// </summary>
        internal override MethodHookDelegate TryGetHook(MethodBase methodIn)
        {
            if (methodIn.DeclaringType == null)
            {
                return null;
            }

            if (methodIn.DeclaringType.IsKnownType(KnownType.System_Diagnostics_Debugger)
                || methodIn.DeclaringType.IsKnownType(KnownType.System_Diagnostics_DebuggableAttribute))
            {
                // Constructor hook: when called without an instance on a non-static method, it
                // allocates a heap object of the declaring type and returns it; when an instance
                // is supplied, it does nothing and returns null.
                if (methodIn.IsConstructor)
                {
                    return (vm, method, args) =>
                    {
                        if (args.This == null && !method.IsStatic)
                        {
                            return vm.SlotFactory.CreateHeapObject(method.DeclaringType);
                        }
                        return null;
                    };
                }

                // Static constructors of these two types get no hook, and the base lookup is
                // skipped as well.
                if (methodIn.IsStaticConstructor())
                {
                    return null;
                }

                switch (methodIn.Name)
                {
                    // Both members report false through a bool slot made by
                    // Utility.GetSlotForBool.
                    case "IsEnabled":
                    case "get_IsInitialized":
                        return (vm, method, args) =>
                        {
                            return Utility.GetSlotForBool(vm.SlotFactory, false);
                        };
                }

                // Any other member of the two types gets a hook that does nothing and returns
                // null.
                return (vm, method, args) =>
                {
                    return null;
                };
            }
            else
            {
                return base.TryGetHook(methodIn);
            }
        }
    }
}
