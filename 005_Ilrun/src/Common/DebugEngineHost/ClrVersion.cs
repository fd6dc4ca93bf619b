/*
 * Sets up how a host-side evaluator intercepts runtime library calls for a runtime whose
 * reflection type objects are RuntimeEENamedType or NativeFormatRuntimeNamedTypeInfo instances.
 * The constructor builds one table that maps class-and-method-name keys to host-side delegates and
 * caches it. GetMethodsToHook then hands that same table to the base class on every request.
 * Built-in hooks for strings, IntPtr, ByReference, Interlocked, culture, arrays and types are
 * entered first, and hooks supplied by the host service fill only the names still free. The
 * reflection overrides make both runtime type-info classes count as System.Type, and they use the
 * runtime's own type class when the type universe has one.
 */
using System.Collections.Generic;
using System.Reflection.Adds;
using System.Threading;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.Debugger.Evaluation.ClrCompilation;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    // ClrVersion implementation that hooks runtime library methods with host-side implementations.
    internal class ClrVersionPN : ClrVersion45
    {
        /// <summary>
        /// These two names serve both as switch cases in GetReflectionObjectType and as HookKey
        /// class names, so the same ToString hook covers instances of either class.
        /// </summary>
        private const string RuntimeTypeName = "Internal.Reflection.Core.NonPortable.RuntimeEENamedType";
        private const string NativeFormatRuntimeNamedTypeInfo = "System.Reflection.Runtime.TypeInfos.NativeFormat.NativeFormatRuntimeNamedTypeInfo";

        /// <summary>
        /// Built once per instance in the constructor, and the same dictionary object is returned
        /// on every GetMethodsToHook call, so any change made to it is seen by every later lookup.
        /// </summary>
        private Dictionary<HookKey, MethodHookDelegate> m_methodsToHook;

        internal ClrVersionPN(IHost host)
            : base(host)
        {
            // base(host) has already run, so Host is set here; building the table queries the
            // host's ClrNc service, which must therefore be reachable when this object is
            // constructed.
            m_methodsToHook = InternalGetMethodsToHook();
        }

        internal override Slot GetSlotForType(Type type)
        {
            // The slot's Type comes from the universe that owns the given type, not from this
            // instance's TypeUniverse, so a type from another universe gets that universe's
            // System.Type.
            return new TypeSlot(Host, type, LmrPlumbing.GetTypeUniverseForType(type).GetKnownType(KnownType.Type));
        }

        internal override KnownType GetTypeForRuntimeReflectionObject(ReflectionObjectType type)
        {
            if (type == ReflectionObjectType.Type)
            {
                // Uses this instance's TypeUniverse, so the answer depends on whether that
                // universe can resolve the runtime's own type class.
                return GetRuntimeTypeKnownType(TypeUniverse);
            }

            return base.GetTypeForRuntimeReflectionObject(type);
        }
        internal override ReflectionObjectType GetReflectionObjectType(Type runtimeType)
        {
            // Matching is by exact full name, and a null FullName falls through to default; any
            // other name, including a generic or nested variant, is handled by the base class.
            switch (runtimeType.FullName)
            {
                // DDBUG: 703171: VSDebugger: Object of type 'System.Reflection.Runtime.TypeInfos.NativeFormat.NativeFormatRuntimeNamedTypeInfo' cannot be converted to type 'System.Reflection.Runtime.TypeInfos.RuntimeTypeInfo'.
                case RuntimeTypeName:
                // Both runtime type-info classes are reported as Type, so objects of either class
                // are handled as reflection Type objects.
                case NativeFormatRuntimeNamedTypeInfo:
                    return ReflectionObjectType.Type;

                default:
                    break;
            }

            return base.GetReflectionObjectType(runtimeType);
        }

        protected override Dictionary<HookKey, MethodHookDelegate> GetMethodsToHook()
        {
            return m_methodsToHook;
        }

        /// <summary>
        /// Prefers the runtime's own named-type class when the universe resolves it without
        /// throwing, and otherwise falls back to KnownType.Type, so callers always receive a known
        /// type.
        /// </summary>
        private KnownType GetRuntimeTypeKnownType(ITypeUniverse typeUniverse)
        {
            // Check to see if the RuntimeType class is available.
            if (typeUniverse.GetKnownTypeNoThrow(KnownType.Internal_Reflection_Core_NonPortable_RuntimeEENamedType) != null)
            {
                return KnownType.Internal_Reflection_Core_NonPortable_RuntimeEENamedType;
            }
            else
            {
                // Shouldn't happen in a "normal" desktop process.
                return KnownType.Type;
            }
        }

        protected Dictionary<HookKey, MethodHookDelegate> InternalGetMethodsToHook()
        {
            // Dictionary.Add throws ArgumentException on a repeated key, so each built-in entry
            // below must be a distinct HookKey.
            Dictionary<HookKey, MethodHookDelegate> methodsToHook = new Dictionary<HookKey, MethodHookDelegate>();

            //
            // mscorlib.dll methods to hook.
            //

            // Hook methods on ByReference<T>.
            methodsToHook.Add(new HookKey("System.Runtime.CompilerServices.ByReference`1", "FromRef"), MscorlibHooks.System_Runtime_CompilerServices_ByReference.FromRef);
            methodsToHook.Add(new HookKey("System.Runtime.CompilerServices.ByReference`1", "Load"), MscorlibHooks.System_Runtime_CompilerServices_ByReference.Load);
            methodsToHook.Add(new HookKey("System.Runtime.CompilerServices.ByReference`1", "AddRaw"), MscorlibHooks.System_Runtime_CompilerServices_ByReference.AddRaw);
            methodsToHook.Add(new HookKey("System.Runtime.CompilerServices.ByReference`1", "SubRaw"), MscorlibHooks.System_Runtime_CompilerServices_ByReference.SubRaw);
            methodsToHook.Add(new HookKey("System.Runtime.CompilerServices.ByReference`1", "UncheckedMul"), MscorlibHooks.System_Runtime_CompilerServices_ByReference.UncheckedMul);
            methodsToHook.Add(new HookKey("System.Runtime.CompilerServices.ByReference`1", "SizeOfTUnsigned"), MscorlibHooks.System_Runtime_CompilerServices_ByReference.SizeOfTUnsigned);
            methodsToHook.Add(new HookKey("System.Runtime.CompilerServices.ByReference`1", "PointerEquals"), MscorlibHooks.System_Runtime_CompilerServices_ByReference.PointerEquals);

            methodsToHook.Add(new HookKey("System.IntPtr", ".ctor"), MscorlibHooks.System_IntPtr.__ctor);
            methodsToHook.Add(new HookKey("System.IntPtr", "ToPointer"), MscorlibHooks.System_IntPtr.ToPointer);
            methodsToHook.Add(new HookKey("System.IntPtr", "ToInt32"), MscorlibHooks.System_IntPtr.ToInt32);
            methodsToHook.Add(new HookKey("System.IntPtr", "ToInt64"), MscorlibHooks.System_IntPtr.ToInt64);
            methodsToHook.Add(new HookKey("System.IntPtr", "op_Explicit"), MscorlibHooks.System_IntPtr.op_Explicit);
            methodsToHook.Add(new HookKey("System.IntPtr", "op_Equality"), MscorlibHooks.System_IntPtr.op_Equality);
            methodsToHook.Add(new HookKey("System.IntPtr", "op_Inequality"), MscorlibHooks.System_IntPtr.op_Inequality);

            // GCHandle.Alloc is routed to the constructor hook on GCHandleSlot, not to a member of
            // MscorlibHooks.
            methodsToHook.Add(new HookKey("System.Runtime.InteropServices.GCHandle", "Alloc"), GCHandleSlot.__ctor);

            methodsToHook.Add(new HookKey("System.String", ".ctor"), MscorlibHooks.System_String.__ctor);
            methodsToHook.Add(new HookKey("System.String", "Substring"), MscorlibHooks.System_String.Substring);
            methodsToHook.Add(new HookKey("System.String", "get_Chars"), MscorlibHooks.System_String.get_Chars);
            methodsToHook.Add(new HookKey("System.String", "FastAllocateString"), MscorlibHooks.System_String.FastAllocateString);
            HookKey key = new HookKey("System.String", "Concat");
            // ParameterTypesForOverloadsToHook lists the parameter type names of the overload this
            // entry targets, here Concat(string, string).
            key.ParameterTypesForOverloadsToHook = new string[] { "System.String", "System.String" };
            methodsToHook.Add(key, MscorlibHooks.System_String.Concat);

            // A new HookKey is created here rather than the stored Concat key being modified,
            // because that key object already sits in the dictionary.
            key = new HookKey("System.String", "IndexOf");
            // Targets the four-parameter IndexOf(string, int, int, StringComparison) overload.
            key.ParameterTypesForOverloadsToHook = new string[] { "System.String", "System.Int32", "System.Int32", "System.StringComparison" };
            methodsToHook.Add(key, MscorlibHooks.System_String.IndexOf_StringComparison);

            methodsToHook.Add(new HookKey("System.Threading.Interlocked", "CompareExchange"), MscorlibHooks.System_Threading_Interlocked.CompareExchange);
            methodsToHook.Add(new HookKey("System.Threading.Interlocked", "Increment"), MscorlibHooks.System_Threading_Interlocked.Increment);
            methodsToHook.Add(new HookKey("System.Threading.Interlocked", "Decrement"), MscorlibHooks.System_Threading_Interlocked.Decrement);
            methodsToHook.Add(new HookKey("System.Threading.Volatile", "Read"), MscorlibHooks.System_Threading_Volatile.Read);
            methodsToHook.Add(new HookKey("System.Threading.Volatile", "Write"), MscorlibHooks.System_Threading_Volatile.Write);

            methodsToHook.Add(new HookKey("System.Object", "GetType"), MscorlibHooks.System_Object.GetType);
            methodsToHook.Add(new HookKey("System.Type", "GetType"), MscorlibHooks.System_Type.GetType);
            methodsToHook.Add(new HookKey("System.Type", "GetTypeCode"), MscorlibHooks.System_Type.GetTypeCode);
            methodsToHook.Add(new HookKey("System.Type", "GetTypeFromHandle"), MscorlibHooks.System_Type.GetTypeFromHandle);

            methodsToHook.Add(new HookKey("System.Environment", "get_ProcessorCount"), MscorlibHooks.System_Environment.get_ProcessorCount);
            methodsToHook.Add(new HookKey("System.Environment", "get_TickCount"), MscorlibHooks.System_Environment.get_TickCount);
            methodsToHook.Add(new HookKey("System.Exception", "get_StackTrace"), MscorlibHooks.System_Exception.get_StackTrace);
            methodsToHook.Add(new HookKey("System.Exception", "get_Source"), MscorlibHooks.System_Exception.get_Source);

            // Both type-info class names map to the same ToString hook, matching the pair that
            // GetReflectionObjectType treats as Type.
            methodsToHook.Add(new HookKey(RuntimeTypeName, "ToString"), MscorlibHooks.Internal_Reflection_Core_NonPortable_RuntimeEENamedType.ToString);
            methodsToHook.Add(new HookKey(NativeFormatRuntimeNamedTypeInfo, "ToString"), MscorlibHooks.Internal_Reflection_Core_NonPortable_RuntimeEENamedType.ToString);

            methodsToHook.Add(new HookKey("System.Globalization.CultureInfo", "get_CurrentUICulture"), MscorlibHooks.System_Globalization_CultureInfo.get_CurrentUICulture);
            methodsToHook.Add(new HookKey("System.Globalization.CultureInfo", "get_CurrentCulture"), MscorlibHooks.System_Globalization_CultureInfo.get_CurrentCulture);
            methodsToHook.Add(new HookKey("System.Globalization.CultureInfo", "get_CompareInfo"), MscorlibHooks.System_Globalization_CultureInfo.get_CompareInfo);
            methodsToHook.Add(new HookKey("System.Globalization.CultureInfo", "get_InvariantCulture"), MscorlibHooks.System_Globalization_CultureInfo.get_InvariantCulture);
            methodsToHook.Add(new HookKey("System.Globalization.DateTimeFormatInfo", "get_CurrentInfo"), MscorlibHooks.System_Globalization_DateTimeFormatInfo.get_CurrentInfo);
            methodsToHook.Add(new HookKey("System.Globalization.DateTimeFormatInfo", "get_InvariantInfo"), MscorlibHooks.System_Globalization_DateTimeFormatInfo.get_InvariantInfo);
            methodsToHook.Add(new HookKey("System.Globalization.NumberFormatInfo", "get_CurrentInfo"), MscorlibHooks.System_Globalization_NumberFormatInfo.get_CurrentInfo);
            methodsToHook.Add(new HookKey("System.Globalization.NumberFormatInfo", "get_InvariantInfo"), MscorlibHooks.System_Globalization_NumberFormatInfo.get_InvariantInfo);

            methodsToHook.Add(new HookKey("System.Array", "get_Length"), MscorlibHooks.System_Array.get_Length);
            methodsToHook.Add(new HookKey("System.Array", "GetValue"), MscorlibHooks.System_Array.GetValue);
            // Array.Copy is served by the PNCopy variant of the array hooks.
            methodsToHook.Add(new HookKey("System.Array", "Copy"), MscorlibHooks.System_Array.PNCopy);
            methodsToHook.Add(new HookKey("System.Array`1", "CopyTo"), MscorlibHooks.System_Array.CopyTo);
            methodsToHook[new HookKey("System.Array`1", "CopyTo")] = MscorlibHooks.System_Array.CopyTo;

            methodsToHook.Add(new HookKey("System.SpecialLdTokenResult", "HasSpecialLdTokenResultBit"), MscorlibHooks.System_SpecialLdTokenResult.HasSpecialLdTokenResultBit);

            methodsToHook.Add(new HookKey("System.Runtime.CompilerServices.RuntimeHelpers", "IsValueTypeWithNoGcRefs"), MscorlibHooks.System_Runtime_CompilerServices_RuntimeHelpers.IsValueTypeWithNoGcRefs);
            methodsToHook.Add(new HookKey("System.Runtime.CompilerServices.RuntimeHelpers", "UncheckedCast"), MscorlibHooks.System_Runtime_CompilerServices_RuntimeHelpers.UncheckedCast);
            methodsToHook.Add(new HookKey("System.Runtime.CompilerServices.RuntimeHelpers", "InitializeArray"), MscorlibHooks.System_Runtime_CompilerServices_RuntimeHelpers.InitializeArray);

            // Unsafe.As shares the RuntimeHelpers.UncheckedCast delegate, so both calls get
            // identical host handling.
            methodsToHook.Add(new HookKey("System.Runtime.CompilerServices.Unsafe", "As"), MscorlibHooks.System_Runtime_CompilerServices_RuntimeHelpers.UncheckedCast);

            methodsToHook.Add(new HookKey("System.Buffer", "Memmove"), MscorlibHooks.System_Buffer.Memmove);

            // The host service resolves its hook descriptors against Host.TypeUniverse.
            IEnumerable<MethodHookDescriptor> hostMethodsToHook = Host.GetClrNcHostService().GetHostMethodHooks(Host.TypeUniverse);
            foreach (MethodHookDescriptor method in hostMethodsToHook)
            {
                // Host keys carry only class and method names, with no parameter types set.
                HookKey key2 = new HookKey(method.ClassName, method.MethodName);
                // Built-in entries take precedence: a host descriptor whose key is already present
                // is dropped without error. When the host list repeats a key, only the first
                // descriptor is kept.
                if (!methodsToHook.ContainsKey(key2))
                {
                    methodsToHook.Add(key2, method.Delegate);
                }
            }

            return methodsToHook;
        }

        /// <summary>
        /// Returning null for every method and slot type means no interface method is ever
        /// redirected to a hook by this version.
        /// </summary>
        internal override RuntimeAddedMethodInfo GetHookedInterfaceMethod(MethodBase method, Type slotType)
        {
            // This is not supported by "mscorlib hooks" version
            return null;
        }

        internal override Microsoft.VisualStudio.Debugger.Metadata.FieldInfo GetIntPtrValueField(Type intPtrType)
        {
            // Looks up "_value" first and falls back to "m_value" only when the first lookup
            // yields null, so IntPtr layouts using either field name are supported. If neither
            // field exists, the result is null.
            return intPtrType.GetField("_value", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance) ??
                   intPtrType.GetField("m_value", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
        }
    }
}
