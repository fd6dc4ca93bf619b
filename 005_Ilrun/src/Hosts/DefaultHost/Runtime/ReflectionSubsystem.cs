/*
 * Runs reflection calls made by interpreted code against real host reflection objects.
 * InvokeReflection maps the interpreted method's parameter types to host types through Convert,
 * Map and MapKnownHostTypes. It then finds the matching host method on the receiver's runtime
 * type, converts each argument slot with RefMarshaller, invokes the method and turns the result
 * back into a slot. Exceptions thrown by the invoked host method become virtual exceptions unless
 * they are already interpreter exceptions. Parameter or result types that cannot be mapped or
 * converted end the call with an InterpreterExecutionException or ReflectionInvokerException.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Debugger.Metadata;

using System.Reflection.Adds;
using MetadataType = Microsoft.VisualStudio.Debugger.Metadata.Type;
using MetadataMethodBase = Microsoft.VisualStudio.Debugger.Metadata.MethodBase;
using MetadataMethodInfo = Microsoft.VisualStudio.Debugger.Metadata.MethodInfo;
using MetadataModule = Microsoft.VisualStudio.Debugger.Metadata.Module;
using MetadataAssembly = Microsoft.VisualStudio.Debugger.Metadata.Assembly;
using MetadataExceptionHandlingClause = Microsoft.VisualStudio.Debugger.Metadata.ExceptionHandlingClause;
using MetadataTypeCode = Microsoft.VisualStudio.Debugger.Metadata.TypeCode;
using MetadataBindingFlags = Microsoft.VisualStudio.Debugger.Metadata.BindingFlags;
using MetadataExceptionHandlingClauseOptions = Microsoft.VisualStudio.Debugger.Metadata.ExceptionHandlingClauseOptions;
using MetadataMemberTypes = Microsoft.VisualStudio.Debugger.Metadata.MemberTypes;
using MetadataPortableExecutableKinds = Microsoft.VisualStudio.Debugger.Metadata.PortableExecutableKinds;


namespace Ilrun
{

    static class ReflectionSubsystem
    {
        /// <summary>
        /// Converts argument slots to host values for one reflection call and keeps the invoked
        /// method so that a refused argument can be reported against it. Type and assembly slots
        /// decode to their metadata objects, and Version and CultureInfo slots are rebuilt as real
        /// host objects. Non-null delegates are refused.
        /// </summary>
        private class RefMarshaller : HostMarshalerBase
        {
            readonly MetadataMethodBase m_methodBeingInvoked;
            readonly MetadataType m_delegateType;

            internal RefMarshaller(VirtualMachine virtualMachine, MetadataMethodBase methodBeingInvoked)
            {
                m_methodBeingInvoked = methodBeingInvoked;
                // Looked up once per marshaller, so every delegate check for this call tests
                // against the same System.Delegate type.
                m_delegateType = virtualMachine.TypeUniverse.GetKnownType(KnownType.System_Delegate);
            }

            protected override object MarshalTypeSlot(Slot typeSlot)
            {
                // IMPORTANT: This will return a RemotableType instance.    If the method we're invoking doesn't
                // understand RemotableType, this could result in instability.    Furthermore, all objects with type identity
                // (i.e. all Type instances) are cutoff points for evaluation.

                return SlotDecoder.GetAsType(typeSlot);
            }

            protected override object MarshalAssemblySlot(Slot assemblySlot)
            {
                return SlotDecoder.GetAsAssembly(assemblySlot);
            }

            protected override object MarshalComplexObjectSlot(Slot slot)
            {
                MetadataType type = slot.GetTypeX();
                if (type.IsKnownType(KnownType.System_Version))
                {
                    // For System.Version we want to pass a real System.Version object and not a RemotableHandle.    Otherwise, reflection operations
                    // which test whether a System.Version object is assignable (e.g. Assembly.ResolveAssembly) fail because the RemotableMethodType
                    // isn't assignable.

                    VirtualMachine dummyVM = Utility.CreateDummyVM(slot.Host);    // These readonly properties are guaranteed to not take GC transitions
                    // Each getter is looked up by name on the slot's own type and run through the
                    // dummy VM with the slot as its this argument, and each result is decoded as
                    // an Int32.
                    MetadataType versionType = slot.GetTypeX();
                    MetadataMethodBase majorProperty = versionType.GetMethod("get_Major");
                    int major = SlotDecoder.GetAsInt32(dummyVM.ExecuteMethod(majorProperty, new CallArgs(slot)));
                    MetadataMethodBase minorProperty = versionType.GetMethod("get_Minor");
                    int minor = SlotDecoder.GetAsInt32(dummyVM.ExecuteMethod(minorProperty, new CallArgs(slot)));
                    MetadataMethodBase majorRevisionProperty = versionType.GetMethod("get_MajorRevision");
                    int majorRevison = SlotDecoder.GetAsInt32(dummyVM.ExecuteMethod(majorRevisionProperty, new CallArgs(slot)));
                    MetadataMethodBase minorRevisionProperty = versionType.GetMethod("get_MinorRevision");
                    int minorRevison = SlotDecoder.GetAsInt32(dummyVM.ExecuteMethod(minorRevisionProperty, new CallArgs(slot)));
                    MetadataMethodBase buildProperty = versionType.GetMethod("get_Build");
                    int build = SlotDecoder.GetAsInt32(dummyVM.ExecuteMethod(buildProperty, new CallArgs(slot)));
                    // Rebuilds Revision from its two 16-bit halves: majorRevision 1 and
                    // minorRevision 2 give (1 << 16) | 2 = 65538. If both halves are -1, the
                    // result is -1 as well.
                    int revision = (majorRevison << 16) | (minorRevison & 0xffff);
                    // The constructor is chosen by which parts are set. A negative build gives two
                    // parts, a negative revision gives three, and otherwise all four are used. For
                    // example, build 3 with revision -1 becomes new Version(major, minor, 3), so
                    // no negative part reaches the host constructor.
                    return build < 0 ? new System.Version(major, minor) : revision < 0 ? new System.Version(major, minor, build) : new System.Version(major, minor, build, revision);
                }
                else if (type.IsKnownType(KnownType.System_Globalization_CultureInfo))
                {
                    // A fresh dummy VM is created for the CultureInfo conversion, separate from
                    // the one used for Version.
                    return DefaultHostUtility.GetAsCultureInfo(slot, Utility.CreateDummyVM(slot.Host));
                }
                else if (m_delegateType.IsAssignableFrom(slot.GetTypeX()) && !slot.IsNull())
                {
                    throw ReflectionInvokerException.Create(m_methodBeingInvoked);
                }
                else return base.MarshalComplexObjectSlot(slot);
            }

            /// <summary>
            /// Known or built-in types are tried against the fixed host mapping first. Any type
            /// that mapping returns null for, like every other type, is resolved by the base
            /// marshaler.
            /// </summary>
            protected override System.Type GetHostTypeForTypeX(MetadataType type, bool fTypeOnly)
            {
                if (type.IsKnownOrBuiltInType())
                {
                    System.Type result = MapKnownHostTypes(type);
                    if (result != null)
                    {
                        return result;
                    }
                }
                return base.GetHostTypeForTypeX(type, fTypeOnly);
            }
        }

        /// <summary>
        /// Builds the host parameter-type array used to pick the host overload. Every parameter
        /// must be a known or built-in type; otherwise the call is refused before any argument is
        /// converted. An array parameter is mapped through its element type and remade with
        /// MakeArrayType, so an array of T becomes Map(T)[].
        /// </summary>
        static System.Type[] Convert(MetadataMethodBase method)
        {
            ParameterInfo[] parameters = method.GetParameters();
            System.Type[] parameterTypes = new System.Type[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                MetadataType parameterType = parameters[i].ParameterType;
                if (!parameterType.IsKnownOrBuiltInType())
                {
                    throw new InterpreterExecutionException("Unsafe type passed to reflection API");
                }
                if (parameterType.IsArray)
                {
                    System.Type elementType = Map(parameterType.GetElementType());
                    parameterTypes[i] = elementType.MakeArrayType();
                }
                else
                {
                    parameterTypes[i] = Map(parameterType);
                }
            }
            return parameterTypes;
        }

        /// <summary>
        /// Resolves a host type in three steps. It first tries the fixed known-type mapping, then
        /// four reflection type names, and finally a lookup by the same full name in the host
        /// assembly that defines System.Object. That last lookup returns null when the assembly has
        /// no such type.
        /// </summary>
        static System.Type Map(MetadataType t)
        {
            string fullName = t.FullName;
            System.Type result = MapKnownHostTypes(t);
            if (result != null)
            {
                return result;
            }
            else
            {
                switch(fullName)
                {
                /// IMPORTANT: These types are not defined in our normal Type System as we need to tag instances
                /// as RemotableHandles to prevent instability.    Hence handle these types specially to pass them to
                /// an remotable method like Assembly.Load

                    case "System.Reflection.Assembly": return typeof(MetadataAssembly);
                    case "System.Reflection.AssemblyName": return typeof(AssemblyName);
                    case "System.Reflection.Binder": return typeof(Binder);
                    case "System.Reflection.MemberFilter":  return typeof(MemberFilter);
                    default:
                        break;
                }
            }
            // assumption: t is defined in the host's mscorlib at run-time
            return typeof(object).GetTypeInfo().Assembly.GetType(fullName);
        }

        /// <summary>
        /// Returns a host type only for the built-in Type element and for the known types listed in
        /// the switch. Every other type, including known types missing from the switch, yields null
        /// so callers fall back to their own resolution. The five enums named at the top of the
        /// switch map to the metadata library's own enum types.
        /// </summary>
        static System.Type MapKnownHostTypes(MetadataType type)
        {
            if (Utility.IsBuiltInType(type, CorElementType.Type))
            {
                return typeof(MetadataType);
            }
            KnownType knownType;
            // The match is by full name alone, so any type with the same full name as a known type
            // is mapped the same way.
            if (KnownTypeMap.TryGetByName(type.FullName, out knownType))
            {
                // Prevent reflection operations to allow out-of-process instability.
                switch (knownType)
                {

               // Allow certain enumeration pass-through to enable interesting enough reflection operations
               // to work.   As expect calls to property setters to use reflection and in fact would work if we
               // supported enum-pass-through to mscorlib.

                    case KnownType.System_Reflection_TypeCode:
                        return typeof(MetadataTypeCode);
                    case KnownType.System_Reflection_BindingFlags:
                        return typeof(MetadataBindingFlags);
                    case KnownType.System_Reflection_ExceptionHandlingClauseOptions:
                        return typeof(MetadataExceptionHandlingClauseOptions);
                    case KnownType.System_Reflection_MemberTypes:
                        return typeof(MetadataMemberTypes);
                    case KnownType.System_Reflection_PortableExecutableKinds:
                        return typeof(MetadataPortableExecutableKinds);

                    case KnownType.System_Reflection_AssemblyContentType:
                        return typeof(AssemblyContentType);
                    case KnownType.System_Reflection_ParameterModifier:
                        return typeof(ParameterModifier);
                }
            }
            return null;
        }

        /// <summary>
        /// The host method is looked up by name and mapped parameter types on the runtime type of
        /// oThis, not on the interpreted declaring type. If oThis's type has no public method with
        /// exactly that signature, the call ends with ReflectionInvokerException before any
        /// argument is converted.
        /// </summary>
        public static Slot InvokeReflection(VirtualMachine virtualMachine, object oThis, MetadataMethodBase method, CallArgs callArguments)
        {
            string methodName = method.Name;
            System.Type thisType = oThis.GetType();
            System.Type[] parameterTypes = Convert(method);
            System.Reflection.MethodInfo methodInfo = thisType.GetMethod(methodName, parameterTypes);
            if (methodInfo == null)
            {
                throw ReflectionInvokerException.Create(method);
            }
            // A CallArgs with a null Args array counts as zero arguments. The receiver is passed
            // separately as oThis and is never part of Args.
            int nArgs = callArguments.Args == null ? 0 : callArguments.Args.Length;
            object[] paras = new object[nArgs];
            // One marshaller is made per call and carries this method, so a refused delegate
            // argument is reported against it.
            RefMarshaller marshaller = new RefMarshaller(virtualMachine, method);

            for(int i = 0; i < nArgs; i++)
            {
                // All arguments are converted in order before the host method is invoked, so a
                // conversion failure stops the call before any host code runs.
                paras[i] = marshaller.ConvertSlotToValue(callArguments.Args[i]);
            }
            object result;
            try
            {
                result = methodInfo.Invoke(oThis, paras);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                // Only TargetInvocationException is caught here; reflection raises it when the
                // invoked method itself throws. Its inner exception is translated, so interpreted
                // code sees the method's own exception rather than the reflection wrapper. Other
                // errors from Invoke propagate unchanged.
                throw GetVirtualExceptionForLmrException(virtualMachine, e.InnerException);
            }
            Slot resultSlot;
            // The special cases are checked in order. A MemoryStream is copied out with ToArray
            // into an unmanaged memory stream slot. Lists of CustomAttributeData and
            // CustomAttributeTypedArgument get dedicated slot builders, and a
            // StructLayoutAttribute result is refused.
            if (result is System.IO.MemoryStream)
            {
                resultSlot = Utility.GetSlotForUnmanagedMemoryStream(virtualMachine, ((System.IO.MemoryStream)result).ToArray());
            }
            else if (result is System.Collections.Generic.IList<CustomAttributeData>)
            {
                resultSlot = DefaultHostUtility.GetSlotForListOfCustomAttributeData(virtualMachine, (System.Collections.Generic.IList<CustomAttributeData>) result);
            }
            else if (result is System.Collections.Generic.IList<CustomAttributeTypedArgument>)
            {
                resultSlot = DefaultHostUtility.GetSlotForListOfCustomAttributeTypedArgument(virtualMachine, (System.Collections.Generic.IList<CustomAttributeTypedArgument>)result);
            }
            else if (result is System.Runtime.InteropServices.StructLayoutAttribute)
            {
                throw ReflectionInvokerException.Create(method);
            }
            else
            {
                try
                {
                    // All other results, including null, go through the generic object converter.
                    // A result it cannot represent is reported as a failed reflection invocation
                    // of this method.
                    resultSlot = Utility.GetSlotForObject(virtualMachine, result);
                }
                catch (UnsupportedInterpreterOperationException)
                {
                    throw ReflectionInvokerException.Create(method);
                }
            }
            return resultSlot;
        }

        /// <summary>
        /// Interpreter exceptions are returned as they are so they are not wrapped a second time.
        /// Any other host exception is rebuilt as a virtual exception whose message comes from the
        /// DefaultHost.
        /// </summary>
        private static Exception GetVirtualExceptionForLmrException(VirtualMachine vm, Exception lmrException)
        {
            if (lmrException is InterpreterException)
            {
                return lmrException;
            }
            else
            {
                string message = GetVirtualExceptionMessage(vm, lmrException);
                return DefaultHostUtility.GetExceptionFromHostException(vm, lmrException, message);
            }
        }

        private static string GetVirtualExceptionMessage(VirtualMachine vm, Exception lmrException)
        {
            // The cast requires vm.Host to be a DefaultHost; the message text is produced there.
            return ((DefaultHost)vm.Host).GetVirtualExceptionMessageForLmrException(vm, lmrException);
        }
    }

}
