/*
 * Turns debuggee metadata objects (types, fields, methods, assemblies and modules) into
 * interpreter slots whose runtime type is the matching reflection type. It also decides which
 * calls the interpreter sends to hand-written hooks instead of interpreting their IL. TryGetHook
 * is the main entry for calls: it checks the static hook table first, then array methods, delegate
 * constructors and reflection methods, in that order. The hook table is built once by
 * InternalGetMethodsToHook into a static dictionary that every instance shares through the virtual
 * GetMethodsToHook. GetSlotForPrimitive builds IntPtr and UIntPtr values by running their pointer
 * constructor in a dummy VM, caching the constructor per instance under a per-thread recursion
 * guard.
 */
namespace Ilrun
{
    using Microsoft.VisualStudio.Debugger.Metadata;
    using System.Collections.Generic;
    using System;
    using System.Reflection.Adds;
    using System.Threading;
    using FieldInfo = Microsoft.VisualStudio.Debugger.Metadata.FieldInfo;

    /// <summary>
    /// CLR Version 3.5 specific code to interpret IL 3.5.  
    /// </summary>
    class ClrVersion35 : ClrVersion
    {
        /// <summary>
        /// Only forwards the host to the base class. Both constructor caches start null and are
        /// filled later by GetSlotForPrimitive.
        /// </summary>
        internal ClrVersion35(IHost host)
            : base(host)
        {
        }

        internal override Slot GetSlotForType(Microsoft.VisualStudio.Debugger.Metadata.Type type)
        {
            // The System.Type known type comes from the universe that owns the given type, not
            // from the base TypeUniverse property used by the field and method variants below. The
            // slot's runtime type therefore lives in the same universe as the type it describes.
            return new TypeSlot(Host, type, LmrPlumbing.GetTypeUniverseForType(type).GetKnownType(KnownType.System_Type));
        }

        internal override Slot GetSlotForField(FieldInfo field)
        {
            // Every field slot gets FieldInfo as its runtime type, whatever the field's declaring
            // type is, so a field read through reflection in interpreted code sees a
            // FieldInfo-typed object.
            return new FieldSlot(Host, field, TypeUniverse.GetKnownType(KnownType.System_Reflection_FieldInfo));
        }

        internal override Slot GetSlotForMethod(Microsoft.VisualStudio.Debugger.Metadata.MethodBase method)
        {
            // Constructors and ordinary methods get different runtime types. This matches the
            // Constructor and Method entries of GetTypeForRuntimeReflectionObject, so a slot made
            // here classifies back to the same kind.
            KnownType slotType = method.IsConstructor ?
                KnownType.System_Reflection_ConstructorInfo :
                KnownType.System_Reflection_MethodInfo;

            return new MethodBaseSlot(Host, method, TypeUniverse.GetKnownType(slotType));
        }

        internal override Slot GetSlotForAssembly(Assembly assembly)
        {
            // The known type comes from the shared mapping rather than being named directly, so an
            // override of GetTypeForRuntimeReflectionObject also changes the type of assembly
            // slots.
            KnownType assemblyType = GetTypeForRuntimeReflectionObject(ReflectionObjectType.Assembly);
            // The type is resolved in the assembly's own universe, which keeps the slot's runtime
            // type consistent with the metadata it wraps.
            Microsoft.VisualStudio.Debugger.Metadata.Type runtimeType = LmrPlumbing.GetTypeUniverseForAssembly(assembly).GetKnownType(assemblyType);
            return new AssemblySlot(Host, assembly, runtimeType);
        }

        internal override Slot GetSlotForModule(Module module)
        {
            // Despite the local's name, this holds the Module known type from the shared mapping.
            // It is resolved in the module's own universe on the next line.
            KnownType assemblyType = GetTypeForRuntimeReflectionObject(ReflectionObjectType.Module);
            ITypeUniverse u = LmrPlumbing.GetTypeUniverseForModule(module);
            return new ModuleSlot(Host, module, u.GetKnownType(assemblyType));
        }

        /// <summary>
        /// Infinite recursion guard for call to GetSlotForPrimitive.
        /// </summary>
        private static InfiniteRecursionGuard IrgGetSlotForPrimitive
        {
            // The backing field is ThreadStatic, so a field initializer would only run on the
            // first thread that touches the class. The null check therefore creates one guard per
            // thread on first use.
            get
            {
                if (s_irgGetSlotForPrimitive == null)
                {
                    // The guard is created with a limit of 10, annotated as stack frames, and a
                    // label naming the guarded method. Each thread gets its own instance, so the
                    // limit is counted per thread.
                    s_irgGetSlotForPrimitive = new InfiniteRecursionGuard(10 /*stack frames*/, "GetSlotForPrimitive");
                }

                return s_irgGetSlotForPrimitive;
            }
        }

        /// <summary>
        /// Native-size integers become real IntPtr/UIntPtr struct slots so that interpreted code
        /// can read their fields. Every other primitive kind is wrapped as is. The guard stays held
        /// for the whole switch, including the interpreted constructor call, so any nested entry
        /// into this method on the same thread counts against the same guard.
        /// </summary>
        internal override Slot GetSlotForPrimitive(PrimitiveValue pv)
        {
            // Guard against infinite recursion
            using (new InfiniteRecursionGuardClient(IrgGetSlotForPrimitive))
            {
                switch (pv.PrimType)
                {
                    // Both native-size kinds share one path. They differ only in the widened
                    // primitive type and the cached constructor chosen below.
                    case PrimitiveType.I:
                    case PrimitiveType.U:
                        {
                            // Build an IntPtr.  IntPtr instances are the only general struct instances we need to supply any value for.
                            // Invoke the constructor that takes a pointer value.
                            Slot intPtrSlot = new ValueTypeSlot(TypeUniverse.GetBuiltInType(pv.PrimType), Host);

                            // Get the constructor only if the value is not zero.
                            if (PrimitiveImpl.IsTrue(pv))
                            {
                                // These two locals are set together by the branch below, so the
                                // widened value type and the constructor always belong to the same
                                // signed or unsigned kind.
                                PrimitiveType primType;
                                ConstructorInfo fieldConstructor;

                                // See IntPtr implementation.
                                if (pv.PrimType == PrimitiveType.I)
                                {
                                    primType = PrimitiveType.I8;
                                    fieldConstructor = m_intPtrConstructor;
                                }
                                else
                                {
                                    // An unsigned native value is widened to an unsigned 64-bit
                                    // value, and the UIntPtr constructor cache is used instead.
                                    primType = PrimitiveType.U8;
                                    fieldConstructor = m_uintPtrConstructor;
                                }

                                // This 64-bit slot is the constructor argument. It is also used to
                                // derive the void* parameter type when the constructor is looked
                                // up.
                                Slot valueSlot = new PrimitiveSlot(PrimitiveImpl.ConvertUnsafe(pv, primType), Host);

                                // Lookup happens only while the cache for this kind is still
                                // empty. If GetConstructor yields null, the cache stays null and
                                // the lookup is tried again on the next nonzero value.
                                if (fieldConstructor == null)
                                {
                                    // The parameter type is built as a pointer to the built-in
                                    // void type, taken from this instance's type universe.
                                    Microsoft.VisualStudio.Debugger.Metadata.Type voidPointerType = TypeUniverse.GetBuiltInType(CorElementType.Void).MakePointerType();
                                    // The value is converted to a pointer only to obtain its type
                                    // for the signature lookup. The converted slot itself is not
                                    // passed to the constructor.
                                    Slot voidPointerSlot = valueSlot.ConvertToPointer(voidPointerType);
                                    // The lookup asks the IntPtr or UIntPtr type for a constructor
                                    // with exactly one parameter, of the void pointer type built
                                    // above.
                                    fieldConstructor = intPtrSlot.GetTypeX().GetConstructor(new Microsoft.VisualStudio.Debugger.Metadata.Type[] { voidPointerSlot.GetTypeX() });
                                    // The cache is written back by kind, so the signed and
                                    // unsigned constructors never overwrite each other.
                                    if (pv.PrimType == PrimitiveType.I)
                                    {
                                        m_intPtrConstructor = fieldConstructor;
                                    }
                                    else
                                    {
                                        m_uintPtrConstructor = fieldConstructor;
                                    }
                                }

                                // A fresh dummy VM runs the constructor with the struct slot as
                                // the instance being built and the 64-bit slot as its argument.
                                // The constructor fills the struct in place, so its result is not
                                // used.
                                Utility.CreateDummyVM(Host).ExecuteMethod(fieldConstructor, new CallArgs(intPtrSlot, valueSlot));
                            }

                            // A zero value skips the constructor entirely and returns the freshly
                            // created, default-valued struct slot.
                            return intPtrSlot;
                        }

                    default:
                        // All non-native primitive kinds, such as I4 or R8, are wrapped directly
                        // with no struct construction.
                        return new PrimitiveSlot(pv, Host);
                }
            }
        }

        internal override bool IsTransparentProxy(Microsoft.VisualStudio.Debugger.Metadata.Type type)
        {
            // The check is a known-type match on the remoting transparent proxy type. Any other
            // type, including one whose name merely resembles it, yields false.
            return Utility.IsKnownType(type, KnownType.System_Runtime_Remoting_Proxies___TransparentProxy);
        }

        /// <summary>
        /// Gives the known reflection type that stands for each kind of reflection object. The slot
        /// factories above and IsRuntimeReflectionObjectType depend on this mapping, so a change
        /// here moves both. Any kind not listed, such as None, yields Unknown.
        /// </summary>
        internal override KnownType GetTypeForRuntimeReflectionObject(ReflectionObjectType type)
        {
            switch (type)
            {
                case ReflectionObjectType.Assembly:
                    return KnownType.System_Reflection_Assembly;
                case ReflectionObjectType.Field:
                    return KnownType.System_Reflection_FieldInfo;
                case ReflectionObjectType.Method:
                    return KnownType.System_Reflection_MethodInfo;
                case ReflectionObjectType.Constructor:
                    return KnownType.System_Reflection_ConstructorInfo;
                case ReflectionObjectType.Module:
                    return KnownType.System_Reflection_Module;
                case ReflectionObjectType.Property:
                    return KnownType.System_Reflection_PropertyInfo;
                case ReflectionObjectType.ParameterInfo:
                    return KnownType.System_Reflection_ParameterInfo;
                case ReflectionObjectType.Type:
                    return KnownType.System_Type;
                default:
                    return KnownType.Unknown;
            }
        }

        internal override ReflectionObjectType GetReflectionObjectType(Microsoft.VisualStudio.Debugger.Metadata.Type runtimeType)
        {
            // The match is on exact full names using the constants at the end of the class. A null
            // FullName matches no case and yields None. Two field type names both map to Field.
            // Module, Assembly and ParameterInfo are matched by their public type names, while the
            // others use runtime type names.
            switch (runtimeType.FullName) {
                case RuntimeConstructorInfoTypeName:
                    return ReflectionObjectType.Constructor;
                case RuntimeMethodInfoTypeName:
                    return ReflectionObjectType.Method;
                case RuntimeAssemblyTypeName:
                    return ReflectionObjectType.Assembly;
                case RuntimeModuleTypeName:
                    return ReflectionObjectType.Module;
                case RtFieldInfoTypeName:
                case RuntimeFieldInfoTypeName:
                    return ReflectionObjectType.Field;
                case RuntimePropertyInfoTypeName:
                    return ReflectionObjectType.Property;
                case RuntimeParameterInfoTypeName:
                    return ReflectionObjectType.ParameterInfo;
                case RuntimeTypeName:
                    return ReflectionObjectType.Type;
                default:
                    return ReflectionObjectType.None;
            }
        }

        /// <summary>
        /// Get the table of method hook requests.
        /// Derived classes should override this method to return their own method
        /// to hook.
        /// </summary>
        /// <returns></returns>
        protected virtual Dictionary<HookKey, MethodHookDelegate> GetMethodsToHook()
        {
            // Returns the one static table itself, not a copy, so every instance and thread reads
            // the same dictionary.
            return s_methodsToHook;
        }

        /// <summary>
        /// Gets the hook for a specific method.
        /// </summary>
        /// <param name="method"></param>
        /// <returns>The MethodHookDelegate associated with the method.</returns>
        private MethodHookDelegate GetHookedMethod(Microsoft.VisualStudio.Debugger.Metadata.MethodBase method)
        {
            // The table comes through the virtual method, so a derived class's own table replaces
            // the static one for all lookups made here.
            Dictionary<HookKey, MethodHookDelegate> methodsToHook = GetMethodsToHook();
            MethodHookDelegate hook;

            // The exact key built from the method is tried first, so a specific entry wins over
            // one that only matches the flagged key.
            if (methodsToHook.TryGetValue(new HookKey(method), out hook))
            {
                return hook;
            }

            // The second key is built from the same method with the flag set. It is tried only
            // after the exact key has failed.
            if (methodsToHook.TryGetValue(new HookKey(method, true), out hook))
            {
                return hook;
            }

            // Neither key matched. TryGetHook then goes on to its array, delegate and reflection
            // rules.
            return null;
        }

        /// <summary>
        /// Checks run in a fixed order: table hooks, then array methods, then delegate
        /// constructors, then reflection methods. An earlier match therefore hides a later one. A
        /// null result means the method is interpreted normally.
        /// </summary>
        internal override MethodHookDelegate TryGetHook(Microsoft.VisualStudio.Debugger.Metadata.MethodBase method)
        {
            // A method without a declaring type gets no hook. This also protects the IsArray and
            // delegate checks below from a null type.
            if (method.DeclaringType == null)
            {
                return null;
            }

            // Let's see if this is one of hooked methods.
            MethodHookDelegate hook = GetHookedMethod(method);
            // A table entry wins even for array or delegate types, so adding a key for such a
            // method overrides the built-in rules below.
            if (hook != null)
            {
                return hook;
            }

            // we want to be able to interpret array methods like Set()
            if (method.DeclaringType.IsArray)
            {
                // Every array constructor shares one hook, whatever its rank or parameter list.
                if (method.IsConstructor)
                {
                    return MscorlibHooks.System_Array.__ctor;
                }

                switch (method.Name) // this is safe because there's a limited set of method names in an array
                {
                    case "Get":
                        return MscorlibHooks.System_Array.Get;
                    case "Set":
                        return MscorlibHooks.System_Array.Set;
                    case "Address":
                        return MscorlibHooks.System_Array.Address;
                    // Any other array method returns null here without reaching the reflection
                    // check below, because this branch always returns.
                    default:
                        return null;
                }
            }
            else if (method.IsConstructor && Utility.IsDelegate(method.DeclaringType) && !Host.IsClrNativeCompilation())
            {
                return HookManager.DelegateConstructorHook;
            }

            // Reached only for non-array types whose methods had no table or delegate match.
            if (IsReflectionMethod(method))
            {
                return MaybeGetReflectionHook(method);
            }

            return null;
        }

        /// <summary>
        /// Returns true for reflection methods that returns values from mscorlib,
        /// even for types whose declaring assembly is not mscorlib, e.g.
        /// typeof(object).Module.Assembly or typeof(object).Assembly.
        /// </summary>
        /// <param name="method"></param>
        /// <returns></returns>
        private bool IsReflectionMethod(Microsoft.VisualStudio.Debugger.Metadata.MethodBase method)
        {
            // The namespace must be non-null before any test is made, so a type with no namespace
            // is never treated as reflection. The namespace test is an exact ordinal match: a type
            // in System.Reflection.Emit, for example, passes only through one of the other two
            // tests.
            Microsoft.VisualStudio.Debugger.Metadata.Type declaringType = method.DeclaringType;
            return declaringType != null &&
                declaringType.Namespace != null &&
                (IsRuntimeReflectionObjectType(declaringType) ||
                 Utility.IsBuiltInType(declaringType, CorElementType.Type) ||
                 declaringType.Namespace.Equals("System.Reflection", StringComparison.Ordinal));
        }

        private bool IsRuntimeReflectionObjectType(Microsoft.VisualStudio.Debugger.Metadata.Type type)
        {
            KnownType knownType;
            // Only types found in the known-type map by full name can pass. Names the map does not
            // hold yield false without comparing anything.
            if (!KnownTypeMap.TryGetByName(type.FullName, out knownType))
            {
                return false;
            }

            // The type is compared against each of the eight reflection kinds through the virtual
            // mapping, so the accepted set follows whatever GetTypeForRuntimeReflectionObject
            // returns in the class in use. The None kind is not tested.
            return IsRuntimeReflectionObjectTypeHelper(knownType, ReflectionObjectType.Type) ||
                IsRuntimeReflectionObjectTypeHelper(knownType, ReflectionObjectType.Method) ||
                IsRuntimeReflectionObjectTypeHelper(knownType, ReflectionObjectType.Constructor) ||
                IsRuntimeReflectionObjectTypeHelper(knownType, ReflectionObjectType.Field) ||
                IsRuntimeReflectionObjectTypeHelper(knownType, ReflectionObjectType.Property) ||
                IsRuntimeReflectionObjectTypeHelper(knownType, ReflectionObjectType.Module) ||
                IsRuntimeReflectionObjectTypeHelper(knownType, ReflectionObjectType.Assembly) ||
                IsRuntimeReflectionObjectTypeHelper(knownType, ReflectionObjectType.ParameterInfo);
        }

        private bool IsRuntimeReflectionObjectTypeHelper(KnownType knownType, ReflectionObjectType t)
        {
            // Unknown is returned only for unlisted kinds, and those are never passed in from the
            // method above.
            return knownType == GetTypeForRuntimeReflectionObject(t);
        }

        private MethodHookDelegate MaybeGetReflectionHook(Microsoft.VisualStudio.Debugger.Metadata.MethodBase method)
        {
            // The result from HookManager is returned as is, so TryGetHook gives back whatever it
            // yields for the method, including null.
            return HookManager.GetHookForPublicReflectionMethod(Host, method);
        }

        /// <summary>
        /// Retrieve the table of all known hooks.
        /// </summary>
        /// <returns></returns>
        protected static Dictionary<HookKey, MethodHookDelegate> InternalGetMethodsToHook()
        {
            // A new dictionary is filled with HookManager's default hooks first, then the entries
            // below. Dictionary.Add throws on a repeated key, so a key already added by the
            // defaults, or added twice here, makes this method throw. Because it runs from the
            // static field initializer, that would fail type initialization of the class.
            Dictionary<HookKey, MethodHookDelegate> methodsToHook = new Dictionary<HookKey, MethodHookDelegate>();
            HookManager.AddDefaultHooks(methodsToHook);
            methodsToHook.Add(new HookKey("System.Enum", "InternalGetEnumValues"), MscorlibHooks.System_Enum.InternalGetEnumValues);
            methodsToHook.Add(new HookKey("System.Enum", "GetUnderlyingType"), MscorlibHooks.System_Enum.GetUnderlyingType);
            methodsToHook.Add(new HookKey("System.Enum", "InternalBoxEnum"), MscorlibHooks.System_Enum.InternalBoxEnum);
            methodsToHook.Add(new HookKey("System.DateTime", "ToString"), MscorlibHooks.System_DateTime.ToString);
            methodsToHook.Add(new HookKey("System.DateTime", "get_Now"), MscorlibHooks.System_DateTime.get_Now);
            methodsToHook.Add(new HookKey("System.Convert", "ToDateTime"), MscorlibHooks.System_Convert.ToDateTime);
            methodsToHook.Add(new HookKey("System.Globalization.CultureInfo", "get_InvariantCulture"), MscorlibHooks.System_Globalization_CultureInfo.get_InvariantCulture);
            methodsToHook.Add(new HookKey("System.Globalization.CultureInfo", "InitUserDefaultCulture"), MscorlibHooks.System_Globalization_CultureInfo.InitUserDefaultCulture);
            methodsToHook.Add(new HookKey("System.Globalization.CultureInfo", "InitUserDefaultUICulture"), MscorlibHooks.System_Globalization_CultureInfo.InitUserDefaultUICulture);
            methodsToHook.Add(new HookKey("System.Globalization.CultureInfo", "nativeSetThreadLocale"), MscorlibHooks.System_Globalization_CultureInfo.nativeSetThreadLocale);
            methodsToHook.Add(new HookKey("System.Globalization.CultureInfo", "nativeSetThreadUILocale"), MscorlibHooks.System_Globalization_CultureInfo.nativeSetThreadUILocale);
            methodsToHook.Add(new HookKey("System.Globalization.CultureInfo", "get_CompareInfo"), MscorlibHooks.System_Globalization_CultureInfo.get_CompareInfo);
            methodsToHook.Add(new HookKey("System.Globalization.CultureInfo", "get_DateTimeFormat"), MscorlibHooks.System_Globalization_CultureInfo.get_DateTimeFormat);
            methodsToHook.Add(new HookKey("System.Globalization.DateTimeFormatInfo", "get_CurrentInfo"), MscorlibHooks.System_Globalization_DateTimeFormatInfo.get_CurrentInfo);
            methodsToHook.Add(new HookKey("System.Globalization.DateTimeFormatInfo", "get_InvariantInfo"), MscorlibHooks.System_Globalization_DateTimeFormatInfo.get_InvariantInfo);
            methodsToHook.Add(new HookKey("System.Globalization.NumberFormatInfo", "get_CurrentInfo"), MscorlibHooks.System_Globalization_NumberFormatInfo.get_CurrentInfo);
            methodsToHook.Add(new HookKey("System.Globalization.NumberFormatInfo", "get_InvariantInfo"), MscorlibHooks.System_Globalization_NumberFormatInfo.get_InvariantInfo);
            methodsToHook.Add(new HookKey("System.Number", "ParseInt32"), MscorlibHooks.System_Number.ParseInt32);
            methodsToHook.Add(new HookKey("System.Number", "TryParseInt32"), MscorlibHooks.System_Number.TryParseInt32);
            methodsToHook.Add(new HookKey("System.ParseNumbers", "LongToString"), MscorlibHooks.System_ParseNumbers.LongToString);
            methodsToHook.Add(new HookKey("System.ParseNumbers", "IntToString"), MscorlibHooks.System_ParseNumbers.IntToString);
            methodsToHook.Add(new HookKey("System.ParseNumbers", "StringToInt"), MscorlibHooks.System_ParseNumbers.StringToInt);
            methodsToHook.Add(new HookKey("System.ParseNumbers", "StringToLong"), MscorlibHooks.System_ParseNumbers.StringToLong);
            methodsToHook.Add(new HookKey("System.Diagnostics.StackTrace", "GetStackFramesInternal"), MscorlibHooks.System_Diagnostics_StackTrace.GetStackFramesInternal);
            methodsToHook.Add(new HookKey("System.Diagnostics.StackFrameHelper", "GetMethodBase"), MscorlibHooks.System_Diagnostics_StackFrameHelper.GetMethodBase);
            // Both the bare name and the property getter name map to the same hook, so either
            // spelling in a call resolves.
            methodsToHook.Add(new HookKey("System.Diagnostics.Debugger", "IsAttached"), MscorlibHooks.System_Diagnostics_Debugger.get_IsAttached);
            methodsToHook.Add(new HookKey("System.Diagnostics.Debugger", "get_IsAttached"), MscorlibHooks.System_Diagnostics_Debugger.get_IsAttached);
            methodsToHook.Add(new HookKey("System.Diagnostics.Debugger", "NotifyOfCrossThreadDependency"), MscorlibHooks.System_Diagnostics_Debugger.NotifyOfCrossThreadDependency);
            methodsToHook.Add(new HookKey("System.Diagnostics.Debugger", "Break"), MscorlibHooks.System_Diagnostics_Debugger.Break);
            methodsToHook.Add(new HookKey("System.AppDomain", "IsUnloadingForcedFinalize"), MscorlibHooks.System_AppDomain.IsUnloadingForcedFinalize);
            methodsToHook.Add(new HookKey("System.Array", "System.Collections.ICollection.get_Count"), MscorlibHooks.System_Array.System__Collections__ICollection__get_Count);
            methodsToHook.Add(new HookKey("System.Array", "Clone"), MscorlibHooks.System_Array.Clone);
            methodsToHook.Add(new HookKey("System.Array", "get_Length"), MscorlibHooks.System_Array.get_Length);
            methodsToHook.Add(new HookKey("System.Array", "GetLength"), MscorlibHooks.System_Array.GetLength);
            methodsToHook.Add(new HookKey("System.Array", "TrySZSort"), MscorlibHooks.System_Array.TrySZSort);
            methodsToHook.Add(new HookKey("System.Array", "get_Rank"), MscorlibHooks.System_Array.get_Rank);
            methodsToHook.Add(new HookKey("System.Array", "TrySZIndexOf"), MscorlibHooks.System_Array.TrySZIndexOf);
            methodsToHook.Add(new HookKey("System.Array", "TrySZBinarySearch"), MscorlibHooks.System_Array.TrySZBinarySearch);
            methodsToHook.Add(new HookKey("System.Array", "InternalGetReference"), MscorlibHooks.System_Array.InternalGetReference);
            methodsToHook.Add(new HookKey("System.Array", "InternalSetValue"), MscorlibHooks.System_Array.InternalSetValue);
            methodsToHook.Add(new HookKey("System.Array", "TrySZReverse"), MscorlibHooks.System_Array.TrySZReverse);
            methodsToHook.Add(new HookKey("System.Array", "Copy"), MscorlibHooks.System_Array.Copy);
            methodsToHook.Add(new HookKey("System.Array", "FastCopy"), MscorlibHooks.System_Array.FastCopy);
            methodsToHook.Add(new HookKey("System.Array", "GetLowerBound"), MscorlibHooks.System_Array.GetLowerBound);
            methodsToHook.Add(new HookKey("System.Array", "GetUpperBound"), MscorlibHooks.System_Array.GetUpperBound);
            methodsToHook.Add(new HookKey("System.Array", "InternalCreate"), MscorlibHooks.System_Array.InternalCreate);
            methodsToHook.Add(new HookKey("System.Array", "Clear"), MscorlibHooks.System_Array.Clear);
            methodsToHook.Add(new HookKey("System.IntPtr", "op_Explicit"), MscorlibHooks.System_IntPtr.op_Explicit_net35);
            methodsToHook.Add(new HookKey("System.TypedReference", "InternalToObject"), MscorlibHooks.System_TypedReference.InternalToObject);
            methodsToHook.Add(new HookKey("System.Runtime.InteropServices.Marshal", "AllocHGlobal"), MscorlibHooks.System_Runtime_InteropServices_Marshal.AllocHGlobal);
            methodsToHook.Add(new HookKey("System.Runtime.InteropServices.Marshal", "FreeHGlobal"), MscorlibHooks.System_Runtime_InteropServices_Marshal.FreeHGlobal);
            methodsToHook.Add(new HookKey("System.Runtime.InteropServices.Marshal", "SizeOf"), MscorlibHooks.System_Runtime_InteropServices_Marshal.SizeOf);
            methodsToHook.Add(new HookKey("System.Security.CodeAccessPermission", "Assert"), MscorlibHooks.System_Security_CodeAccessPermission.Assert);
            methodsToHook.Add(new HookKey("System.Security.CodeAccessPermission", "Demand"), MscorlibHooks.System_Security_CodeAccessPermission.Demand);
            methodsToHook.Add(new HookKey("System.Security.CodeAccessPermission", "DemandInternal"), MscorlibHooks.System_Security_CodeAccessPermission.DemandInternal);
            methodsToHook.Add(new HookKey("System.Security.CodeAccessPermission", "RevertAssert"), MscorlibHooks.System_Security_CodeAccessPermission.RevertAssert);
            methodsToHook.Add(new HookKey("System.Security.CodeAccessPermission", "AssertAllPossible"), MscorlibHooks.System_Security_CodeAccessPermission.AssertAllPossible);
            methodsToHook.Add(new HookKey("System.Threading.Monitor", "Enter"), MscorlibHooks.System_Threading_Monitor.Enter);
            methodsToHook.Add(new HookKey("System.Threading.Monitor", "Exit"), MscorlibHooks.System_Threading_Monitor.Exit);
            methodsToHook.Add(new HookKey("System.Threading.Monitor", "ReliableEnter"), MscorlibHooks.System_Threading_Monitor.ReliableEnter);
            methodsToHook.Add(new HookKey("System.Threading.Interlocked", "CompareExchange"), MscorlibHooks.System_Threading_Interlocked.CompareExchange);
            methodsToHook.Add(new HookKey("System.Threading.Interlocked", "Exchange"), MscorlibHooks.System_Threading_Interlocked.Exchange);
            methodsToHook.Add(new HookKey("System.Threading.Interlocked", "Increment"), MscorlibHooks.System_Threading_Interlocked.Increment);
            methodsToHook.Add(new HookKey("System.Threading.Interlocked", "Decrement"), MscorlibHooks.System_Threading_Interlocked.Decrement);
            methodsToHook.Add(new HookKey("System.Threading.Thread", "BeginCriticalRegion"), MscorlibHooks.System_Threading_Thread.BeginCriticalRegion);
            methodsToHook.Add(new HookKey("System.Threading.Thread", "EndCriticalRegion"), MscorlibHooks.System_Threading_Thread.EndCriticalRegion);
            methodsToHook.Add(new HookKey("System.Threading.Thread", "InternalGetCurrentThread"), MscorlibHooks.System_Threading_Thread.InternalGetCurrentThread);
            methodsToHook.Add(new HookKey("System.Threading.Thread", "MemoryBarrier"), MscorlibHooks.System_Threading_Thread.MemoryBarrier);
            methodsToHook.Add(new HookKey("System.Threading.Thread", "nativeGetSafeCulture"), MscorlibHooks.System_Threading_Thread.nativeGetSafeCulture);
            methodsToHook.Add(new HookKey("System.Threading.Thread", "nativeSetThreadLocale"), MscorlibHooks.System_Threading_Thread.nativeSetThreadLocale);
            methodsToHook.Add(new HookKey("System.Threading.Thread", "nativeSetThreadUILocale"), MscorlibHooks.System_Threading_Thread.nativeSetThreadUILocale);
            methodsToHook.Add(new HookKey("System.Threading.ReaderWriterLock", ".ctor"), MscorlibHooks.System_Threading_ReaderWriterLock.__ctor);
            methodsToHook.Add(new HookKey("System.Threading.ExecutionContext", "Capture"), MscorlibHooks.System_Threading_ExecutionContext.Capture);
            methodsToHook.Add(new HookKey("System.Globalization.TextInfo", "CompareOrdinalIgnoreCase"), MscorlibHooks.System_Globalization_TextInfo.CompareOrdinalIgnoreCase);
            methodsToHook.Add(new HookKey("System.Globalization.TextInfo", "IndexOfStringOrdinalIgnoreCase"), MscorlibHooks.System_Globalization_TextInfo.IndexOfStringOrdinalIgnoreCase);
            methodsToHook.Add(new HookKey("System.Globalization.GlobalizationAssembly", "nativeCreateGlobalizationAssembly"), MscorlibHooks.System_Globalization_GlobalizationAssembly.nativeCreateGlobalizationAssembly);
            methodsToHook.Add(new HookKey("System.Globalization.CompareInfo", "InitializeNativeCompareInfo"), MscorlibHooks.System_Globalization_CompareInfo.InitializeNativeCompareInfo);
            methodsToHook.Add(new HookKey("System.Globalization.CompareInfo", "IndexOfString"), MscorlibHooks.System_Globalization_CompareInfo.IndexOfString);
            methodsToHook.Add(new HookKey("System.Resources.ResourceManager", "GetSatelliteAssembliesFromConfig"), MscorlibHooks.System_Resource_ResourceManager.GetSatelliteAssembliesFromConfig);
            methodsToHook.Add(new HookKey("System.Object", "Equals"), MscorlibHooks.System_Object.Equals);
            methodsToHook.Add(new HookKey("System.Object", "GetType"), MscorlibHooks.System_Object.GetType);
            methodsToHook.Add(new HookKey("System.Object", "MemberwiseClone"), MscorlibHooks.System_Object.MemberwiseClone);
            methodsToHook.Add(new HookKey("System.Object", "InternalGetHashCode"), MscorlibHooks.System_Object.InternalGetHashCode);
            methodsToHook.Add(new HookKey("System.Guid", "NewGuid"), MscorlibHooks.System_Guid.NewGuid);
            // Most GC entry points map to one no-op hook, so interpreted code that calls them has
            // no effect on the debuggee. TryStartNoGCRegion is the one exception with its own
            // hook.
            methodsToHook.Add(new HookKey("System.GC", "AddMemoryPressure"), MscorlibHooks.System_GC.DoNothing);
            methodsToHook.Add(new HookKey("System.GC", "CancelFullGCNotification"), MscorlibHooks.System_GC.DoNothing);
            methodsToHook.Add(new HookKey("System.GC", "Collect"), MscorlibHooks.System_GC.DoNothing);
            methodsToHook.Add(new HookKey("System.GC", "EndNoGCRegion"), MscorlibHooks.System_GC.DoNothing);
            methodsToHook.Add(new HookKey("System.GC", "KeepAlive"), MscorlibHooks.System_GC.DoNothing);
            methodsToHook.Add(new HookKey("System.GC", "RegisterForFullGCNotification"), MscorlibHooks.System_GC.DoNothing);
            methodsToHook.Add(new HookKey("System.GC", "RemoveMemoryPressure"), MscorlibHooks.System_GC.DoNothing);
            methodsToHook.Add(new HookKey("System.GC", "ReRegisterForFinalize"), MscorlibHooks.System_GC.DoNothing);
            methodsToHook.Add(new HookKey("System.GC", "SuppressFinalize"), MscorlibHooks.System_GC.DoNothing);
            methodsToHook.Add(new HookKey("System.GC", "TryStartNoGCRegion"), MscorlibHooks.System_GC.TryStartNoGCRegion);
            methodsToHook.Add(new HookKey("System.GC", "WaitForPendingFinalizers"), MscorlibHooks.System_GC.DoNothing);
            methodsToHook.Add(new HookKey("System.Type", "GetType"), MscorlibHooks.System_Type.GetType);
            methodsToHook.Add(new HookKey("System.Type", "GetTypeCode"), MscorlibHooks.System_Type.GetTypeCode);
            methodsToHook.Add(new HookKey("System.Type", "GetTypeFromHandle"), MscorlibHooks.System_Type.GetTypeFromHandle);
            methodsToHook.Add(new HookKey("System.Runtime.CompilerServices.RuntimeHelpers", "get_OffsetToStringData"), MscorlibHooks.System_Runtime_CompilerServices_RuntimeHelpers.get_OffsetToStringData);
            methodsToHook.Add(new HookKey("System.Runtime.CompilerServices.RuntimeHelpers", "InitializeArray"), MscorlibHooks.System_Runtime_CompilerServices_RuntimeHelpers.InitializeArray);
            methodsToHook.Add(new HookKey("System.Runtime.CompilerServices.RuntimeHelpers", "IsReferenceOrContainsReferences"), MscorlibHooks.System_Runtime_CompilerServices_RuntimeHelpers.IsReferenceOrContainsReferences);
            methodsToHook.Add(new HookKey("System.Runtime.CompilerServices.RuntimeHelpers", "ExecuteCodeWithGuaranteedCleanup"), MscorlibHooks.System_Runtime_CompilerServices_RuntimeHelpers.ExecuteCodeWithGuaranteedCleanup);
            methodsToHook.Add(new HookKey("System.Runtime.CompilerServices.RuntimeHelpers", "ProbeForSufficientStack"), MscorlibHooks.System_Runtime_CompilerServices_RuntimeHelpers.ProbeForSufficientStack);
            methodsToHook.Add(new HookKey("System.Runtime.CompilerServices.RuntimeHelpers", "RunClassConstructor"), MscorlibHooks.System_Runtime_CompilerServices_RuntimeHelpers.RunClassConstructor);
            // These three keys use the Assembly name constant, so changing that constant also
            // moves them. The next key names a different assembly type by a literal string.
            methodsToHook.Add(new HookKey(RuntimeAssemblyTypeName, "GetExecutingAssembly"), MscorlibHooks.System_Reflection_Assembly.GetExecutingAssembly);
            methodsToHook.Add(new HookKey(RuntimeAssemblyTypeName, "nGetExecutingAssembly"), MscorlibHooks.System_Reflection_Assembly.GetExecutingAssembly);
            methodsToHook.Add(new HookKey(RuntimeAssemblyTypeName, "nLoad"), MscorlibHooks.System_Reflection_Assembly.nLoad);
            methodsToHook.Add(new HookKey("System.Reflection.RuntimeAssembly", "get_GlobalAssemblyCache"), MscorlibHooks.System_Reflection_Assembly.GlobalAssemblyCache);
            methodsToHook.Add(new HookKey("System.Reflection.CustomAttributeData", "GetCustomAttributes"), MscorlibHooks.System_Reflection_CustomAttributeData.GetCustomAttributes);
            methodsToHook.Add(new HookKey("System.Reflection.AssemblyName", ".ctor"), MscorlibHooks.System_Reflection_AssemblyName.__ctor);
            methodsToHook.Add(new HookKey("System.Reflection.FieldInfo", "GetFieldFromHandle"), MscorlibHooks.System_Reflection_FieldInfo.GetFieldFromHandle);
            methodsToHook.Add(new HookKey("System.Reflection.MethodBase", "GetMethodFromHandle"), MscorlibHooks.System_Reflection_MethodBase.GetMethodFromHandle);
            methodsToHook.Add(new HookKey("System.Activator", "CreateInstance"), MscorlibHooks.System_Activator.CreateInstance);
            methodsToHook.Add(new HookKey("System.Security.Principal.WindowsIndentity", "Impersonate"), MscorlibHooks.System_Security_Principal_WindowsIdentity.Impersonate);
            methodsToHook.Add(new HookKey("System.Delegate", "InternalEqualTypes"), MscorlibHooks.System_Delegate.InternalEqualTypes);
            methodsToHook.Add(new HookKey("System.Exception", "GetClassName"), MscorlibHooks.System_Exception.GetClassName);
            methodsToHook.Add(new HookKey("System.Exception", "get_StackTrace"), MscorlibHooks.System_Exception.get_StackTrace);
            methodsToHook.Add(new HookKey("System.Exception", "get_Source"), MscorlibHooks.System_Exception.get_Source);
            methodsToHook.Add(new HookKey("System.Exception", "IsImmutableAgileException"), MscorlibHooks.System_Exception.IsImmutableAgileException);
            methodsToHook.Add(new HookKey("System.Exception", "nIsTransient"), MscorlibHooks.System_Exception.nIsTransient);
            methodsToHook.Add(new HookKey("System.Exception", "get_TargetSite"), MscorlibHooks.System_Exception.get_TargetSite);
            methodsToHook.Add(new HookKey("System.Exception", "GetMessageFromNativeResources"), MscorlibHooks.System_Exception.GetMessageFromNativeResources);
            methodsToHook.Add(new HookKey("System.WeakReference", ".ctor"), MscorlibHooks.System_WeakReference.__ctor);
            // The generic WeakReference type is keyed by its arity-suffixed metadata name, and it
            // shares the hooks of the non-generic type.
            methodsToHook.Add(new HookKey("System.WeakReference`1", ".ctor"), MscorlibHooks.System_WeakReference.__ctor);
            methodsToHook.Add(new HookKey("System.WeakReference", "get_Target"), MscorlibHooks.System_WeakReference.get_Target);
            methodsToHook.Add(new HookKey("System.WeakReference`1", "get_Target"), MscorlibHooks.System_WeakReference.get_Target);
            methodsToHook.Add(new HookKey("System.WeakReference", "get_IsAlive"), MscorlibHooks.System_WeakReference.get_IsAlive);
            methodsToHook.Add(new HookKey("System.Text.StringBuilder", "ToString"), MscorlibHooks.System_Text_StringBuilder.ToString);
            methodsToHook.Add(new HookKey("System.Environment", "get_HasShutdownStarted"), MscorlibHooks.System_Environment.get_HasShutdownStarted);
            methodsToHook.Add(new HookKey("System.Environment", "nativeIsWin9x"), MscorlibHooks.System_Environment.nativeIsWin9x);
            methodsToHook.Add(new HookKey("System.Environment", "GetResourceFromDefault"), MscorlibHooks.System_Environment.GetResourceFromDefault);
            methodsToHook.Add(new HookKey("System.Environment", "GetCompatibilityFlag"), MscorlibHooks.System_Environment.GetCompatibilityFlag);
            methodsToHook.Add(new HookKey("System.Environment", "get_ProcessorCount"), MscorlibHooks.System_Environment.get_ProcessorCount);
            methodsToHook.Add(new HookKey("System.String", ".ctor"), MscorlibHooks.System_String.__ctor);
            methodsToHook.Add(new HookKey("System.String", "CreateStringFromEncoding"), MscorlibHooks.System_String.CreateStringFromEncoding);
            methodsToHook.Add(new HookKey("System.String", "FastAllocateString"), MscorlibHooks.System_String.FastAllocateString);
            methodsToHook.Add(new HookKey("System.String", "IsAscii"), MscorlibHooks.System_String.IsAscii);
            methodsToHook.Add(new HookKey("System.String", "nativeCompareOrdinalEx"), MscorlibHooks.System_String.nativeCompareOrdinalEx);
            // Unlike Add, this helper ties the hook to the overload with the listed parameter type
            // names, so other IndexOf overloads stay interpreted.
            HookManager.AddHookForOneOverloadOnly(methodsToHook, "System.String", "IndexOf", new string[] { "System.Char", "System.Int32", "System.Int32" }, MscorlibHooks.System_String.IndexOf);
            HookManager.AddHookForOneOverloadOnly(methodsToHook, "System.String", "IndexOfAny", new string[] { "System.Char[]", "System.Int32", "System.Int32" }, MscorlibHooks.System_String.IndexOfAny);
            methodsToHook.Add(new HookKey("System.Runtime.Remoting.RemotingServices", "IsTransparentProxy"), MscorlibHooks.System_Runtime_Remoting_RemotingServices.IsTransparentProxy);
            methodsToHook.Add(new HookKey("System.Buffer", "BlockCopy"), MscorlibHooks.System_Buffer.BlockCopy);
            methodsToHook.Add(new HookKey("System.Buffer", "InternalBlockCopy"), MscorlibHooks.System_Buffer.InternalBlockCopy);
            methodsToHook.Add(new HookKey("System.Runtime.Serialization.FormatterServices", "nativeGetUninitializedObject"), MscorlibHooks.System_Runtime_Serialization_FormatterServices.nativeGetUninitializedObject);
            methodsToHook.Add(new HookKey("System.Delegate", "InternalAlloc"), MscorlibHooks.System_Delegate.InternalAlloc);
            methodsToHook.Add(new HookKey("System.Delegate", "BindToMethodInfo"), MscorlibHooks.System_Delegate.BindToMethodInfo);
            methodsToHook.Add(new HookKey("System.Delegate", "BindToMethodName"), MscorlibHooks.System_Delegate.BindToMethodName);
            methodsToHook.Add(new HookKey("System.Delegate", "get_Method"), MscorlibHooks.System_Delegate.get_Method);
            methodsToHook.Add(new HookKey("System.Delegate", "get_Target"), MscorlibHooks.System_Delegate.get_Target);
            methodsToHook.Add(new HookKey(RuntimeTypeName, "IsInstanceOfType"), MscorlibHooks.System_RuntimeType.IsInstanceOfType);
            // The field get and set hooks are keyed by the RtFieldInfo constant, which
            // GetReflectionObjectType also classifies as Field.
            methodsToHook.Add(new HookKey(RtFieldInfoTypeName, "InternalGetValue"), MscorlibHooks.System_Reflection_RtFieldInfo.InternalGetValue);
            methodsToHook.Add(new HookKey(RtFieldInfoTypeName, "InternalSetValue"), MscorlibHooks.System_Reflection_RtFieldInfo.InternalSetValue);
            methodsToHook.Add(new HookKey("System.AppDomain", "add_AssemblyResolve"), MscorlibHooks.System_AppDomain.add_AssemblyResolve);
            methodsToHook.Add(new HookKey("System.AppDomain", "remove_AssemblyResolve"), MscorlibHooks.System_AppDomain.remove_AssemblyResolve);
            methodsToHook.Add(new HookKey("System.Security.CodeAccessSecurityEngine", "Check"), MscorlibHooks.System_Security_CodeAccessSecurityEngine.Check);
            methodsToHook.Add(new HookKey("System.Security.SecurityContext", "GetImpersonationFlowMode"), MscorlibHooks.System_Security_SecurityContext.GetImpersonationFlowMode);
            // The XName and XNamespace entries point to a separate hook class for System.Xml.Linq,
            // while all other entries use the mscorlib hooks.
            methodsToHook.Add(new HookKey("System.Xml.Linq.XName", "op_Equality"), LinqXmlHooks.System_Xml_Linq_XName.op_Equality);
            methodsToHook.Add(new HookKey("System.Xml.Linq.XName", "op_Inequality"), LinqXmlHooks.System_Xml_Linq_XName.op_Inequality);
            methodsToHook.Add(new HookKey("System.Xml.Linq.XNamespace", "get_None"), LinqXmlHooks.System_Xml_Linq_XNamespace.get_None);
            methodsToHook.Add(new HookKey("System.Xml.Linq.XNamespace", "get_Xml"), LinqXmlHooks.System_Xml_Linq_XNamespace.get_Xml);
            methodsToHook.Add(new HookKey("System.Xml.Linq.XNamespace", "get_Xmlns"), LinqXmlHooks.System_Xml_Linq_XNamespace.get_Xmlns);
            methodsToHook.Add(new HookKey("System.Xml.Linq.XNamespace", "Get"), LinqXmlHooks.System_Xml_Linq_XNamespace.Get);
            methodsToHook.Add(new HookKey("System.Xml.Linq.XNamespace", "op_Equality"), LinqXmlHooks.System_Xml_Linq_XNamespace.op_Equality);
            methodsToHook.Add(new HookKey("System.Xml.Linq.XNamespace", "op_Inequality"), LinqXmlHooks.System_Xml_Linq_XNamespace.op_Inequality);
            // Write and WriteLine share one hook here, and the Debug and Trace entries below do
            // the same, including their conditional variants.
            methodsToHook.Add(new HookKey("System.Console", "Write"), MscorlibHooks.System_Console.Write);
            methodsToHook.Add(new HookKey("System.Console", "WriteLine"), MscorlibHooks.System_Console.Write);
            methodsToHook.Add(new HookKey("System.Diagnostics.Debug", "Write"), MscorlibHooks.System_Diagnostics_Debug.Write);
            methodsToHook.Add(new HookKey("System.Diagnostics.Debug", "WriteIf"), MscorlibHooks.System_Diagnostics_Debug.Write);
            methodsToHook.Add(new HookKey("System.Diagnostics.Debug", "WriteLine"), MscorlibHooks.System_Diagnostics_Debug.Write);
            methodsToHook.Add(new HookKey("System.Diagnostics.Debug", "WriteLineIf"), MscorlibHooks.System_Diagnostics_Debug.Write);
            methodsToHook.Add(new HookKey("System.Diagnostics.Trace", "Write"), MscorlibHooks.System_Diagnostics_Trace.Write);
            methodsToHook.Add(new HookKey("System.Diagnostics.Trace", "WriteIf"), MscorlibHooks.System_Diagnostics_Trace.Write);
            methodsToHook.Add(new HookKey("System.Diagnostics.Trace", "WriteLine"), MscorlibHooks.System_Diagnostics_Trace.Write);
            methodsToHook.Add(new HookKey("System.Diagnostics.Trace", "WriteLineIf"), MscorlibHooks.System_Diagnostics_Trace.Write);
            methodsToHook.Add(new HookKey("System.Text.RegularExpressions.Regex", "IsMatch"), MscorlibHooks.System_Text_RegularExpressions_Regex.IsMatch);
            // The caller owns the returned dictionary. The static field keeps the one built during
            // type initialization.
            return methodsToHook;
        }

        /// <summary>
        /// If the method passed in is a method of an array generic interface then 
        /// return an interpreted method, otherwise return null.  
        /// </summary>
        /// <param name="method"></param>
        /// <param name="slotType"></param>
        /// <returns></returns>
        internal override RuntimeAddedMethodInfo GetHookedInterfaceMethod(Microsoft.VisualStudio.Debugger.Metadata.MethodBase method, Microsoft.VisualStudio.Debugger.Metadata.Type slotType)
        {
            // Only array slots qualify, and only when the called method is declared on a generic
            // interface. For example, IList<int>.get_Item called on an int[] slot is wrapped with
            // the array type. Any other combination returns null.
            if (slotType.IsArray)
            {
                Microsoft.VisualStudio.Debugger.Metadata.Type baseType = method.DeclaringType;
                if (baseType.IsInterface && baseType.IsGenericType)
                {
                    // The cast assumes the method is a MethodInfo. The wrapper keeps both the
                    // interface method and the concrete array type.
                    return new ArrayRuntimeAddedMethodInfo((Microsoft.VisualStudio.Debugger.Metadata.MethodInfo)method, slotType);
                }
            }

            return null;
        }

        internal override Slot GetFieldOfPrimitive(Slot value, FieldInfo field)
        {
            // A primitive slot stands in for the whole IntPtr-like struct. Reading its value field
            // on the same type returns the slot itself. For example, reading m_value from an
            // IntPtr slot yields that slot. A field from another type or with another name fails.
            if (field.DeclaringType.Equals(value.GetTypeX()) && field.Name.Equals(GetValueFieldName()))
            {
                return value;
            }

            // Raised as an interpreter assertion instead of returning a fallback value, so any
            // other field access on a primitive stops execution.
            throw new AssertedInterpreterExecutionException("Invalid attempt to get field on primitive");
        }

        internal override void GetBytesOfIntPtr(Slot sIntPtr, byte[] buffer, int bufferOffset, int slotOffset, int length)
        {
            // The value field is looked up on the slot's own type, so IntPtr and UIntPtr each
            // resolve their own m_value.
            FieldInfo fieldInfo = GetIntPtrValueField(sIntPtr.GetTypeX());
            // The buffer, offsets and length are passed through unchanged to the field slot's
            // GetBytes, which does the copy.
            sIntPtr.GetField(fieldInfo).GetBytes(buffer, bufferOffset, slotOffset, length);
        }

        private static string GetValueFieldName()
        {
            // Both GetFieldOfPrimitive and GetIntPtrValueField read this name, so the two agree on
            // which field holds the pointer value.
            return "m_value"; // IntPtr and UIntPtr always stored value in this field.
        }
        internal override FieldInfo GetIntPtrValueField(Microsoft.VisualStudio.Debugger.Metadata.Type intPtrType)
        {
            // Only non-public instance fields are searched, so a public or static field with the
            // same name would not be found.
            return intPtrType.GetField(GetValueFieldName(), BindingFlags.Instance | BindingFlags.NonPublic);
        }

        /// <summary>
        /// These names serve two purposes: they are matched against FullName in
        /// GetReflectionObjectType, and several of them form hook-table keys. Editing one changes
        /// both classification and hook lookup.
        /// </summary>
        const string RuntimeFieldInfoTypeName = "System.Reflection.RuntimeFieldInfo";
        const string RtFieldInfoTypeName = "System.Reflection.RtFieldInfo";
        const string RuntimeConstructorInfoTypeName = "System.Reflection.RuntimeConstructorInfo";
        const string RuntimeMethodInfoTypeName = "System.Reflection.RuntimeMethodInfo";
        const string RuntimeTypeName = "System.RuntimeType";
        const string RuntimeModuleTypeName = "System.Reflection.Module";
        const string RuntimeAssemblyTypeName = "System.Reflection.Assembly";
        const string RuntimePropertyInfoTypeName = "System.Reflection.RuntimePropertyInfo";
        const string RuntimeParameterInfoTypeName = "System.Reflection.ParameterInfo";
        const string RuntimeTransparentProxyTypeName = "System.Runtime.Remoting.Proxies.__TransparentProxy";


        /// <summary>
        /// These are per-instance caches of the pointer-taking constructors, one for signed and one
        /// for unsigned. GetSlotForPrimitive fills them lazily on the first nonzero native value of
        /// each kind.
        /// </summary>
        private ConstructorInfo m_intPtrConstructor;
        private ConstructorInfo m_uintPtrConstructor;

        /// <summary>
        /// Each thread gets its own slot, starting null. The IrgGetSlotForPrimitive getter creates
        /// the guard on first use on that thread.
        /// </summary>
        [ThreadStatic()]
        private static InfiniteRecursionGuard s_irgGetSlotForPrimitive;

        /// <summary>
        /// Built once during type initialization and shared by every instance and thread.
        /// GetMethodsToHook returns it by reference, so changing its contents would affect all
        /// lookups.
        /// </summary>
        private static Dictionary<HookKey, MethodHookDelegate> s_methodsToHook = InternalGetMethodsToHook();
    }
}
