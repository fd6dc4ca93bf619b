using System;
using System.Reflection;
using System.Reflection.Adds;

using System.Globalization;
using System.Threading;



namespace Ilrun
{
    /// <summary>
    /// Runs an interpreted call by invoking the matching host method through reflection. It
    /// converts arguments to host objects, invokes, and then maps the result, byref arguments and
    /// changed array elements back into slots.
    /// </summary>
    internal class DirectExecuteHook
    {
        bool m_returnRealObject;
        bool m_firstArgIsString; // "this" is a string (a string method run on the host string)
        IObjectMarshaller m_marshaller;
        internal DirectExecuteHook(IObjectMarshaller marshaller)
        {
            m_marshaller = marshaller;
        }

        internal DirectExecuteHook(IObjectMarshaller marshaller, bool returnRealObject = false, bool firstArgIsString = false)
        {
            m_returnRealObject = returnRealObject;
            m_firstArgIsString = firstArgIsString;
            m_marshaller = marshaller;
        }

        /// <summary>
        /// Generic methods are rejected up front because the lookup below matches only on name and
        /// non-generic host parameter types.
        /// </summary>
        public Slot Execute(VirtualMachine vm, Microsoft.VisualStudio.Debugger.Metadata.MethodBase method, CallArgs args)
        {
            if (method.IsGenericMethod)
                throw new InterpreterExecutionException("Direct execute hooks do not support generic methods");

            Microsoft.VisualStudio.Debugger.Metadata.ParameterInfo[] paramInfos = method.GetParameters();

            // Transform all inputs to host objects
            Object[] hostArgs = new Object[args.Args.Length];
            for (int i = 0; i < hostArgs.Length; i++)
            {
                // This indexes paramInfos by argument position, so args.Args must hold exactly one
                // entry per declared parameter and must not include "this".
                hostArgs[i] = ConvertToHostObject(vm, args.Args[i], paramInfos[i].ParameterType);
            }

            // Get this outside so it can be initialized before we call the constructor.
            Type declaringType = ConvertToHostType(method.DeclaringType);

            // Get the method parameters so we can use them in GetMethod and GetConstructor.
            Type[] methodParamTypes = new Type[paramInfos.Length];
            for (int i = 0; i < paramInfos.Length; i++)
            {
                methodParamTypes[i] = ConvertToHostType(paramInfos[i].ParameterType);
            }

            object thisObj;
            // Get the object we will use
            if (method.IsStatic)
            {
                // leave this null
                thisObj = null;
            }
            else
            {
                // when there this methods ("this" in C#), we're dealing with a constructor, so we invoke and return it
                if (args.This == null)
                {
                    // there's no object we could get, it had to be default since there's no valid 'this', lets store it in args.This and return it
                    thisObj = declaringType.GetConstructor(methodParamTypes).Invoke(hostArgs);
                    // A non-static call with no "this" is treated as a constructor. The new object
                    // becomes args.This and is returned right away, so the byref and array
                    // write-backs below never run for constructors.
                    args.This = Utility.GetSlotForObject(vm.Host.SlotFactory, thisObj);
                    return args.This;
                }
                else
                {
                    // When dealing with an invokation. If this is a value type we need to box it.
                    Microsoft.VisualStudio.Debugger.Metadata.Type tDeclaring = method.DeclaringType;
                    Slot slotThis = args.This;
                    // Instance methods on value types receive "this" as a byref. It has to be
                    // loaded before conversion, or the marshaller would see the reference instead
                    // of the struct.
                    if (tDeclaring.IsValueType && slotThis.GetTypeX().IsByRef)
                    {
                        slotThis = slotThis.LoadIndirect();
                    }
                    // With m_firstArgIsString, "this" is decoded straight to a host string and
                    // does not go through the marshaller.
                    thisObj = m_firstArgIsString ? SlotDecoder.GetAsString(slotThis) : ConvertToHostObject(vm, slotThis, tDeclaring);
                }
            }

            MethodInfo mi = null;
            // GetMethod with exact host parameter types is enough here. It cannot choose between
            // op_Explicit overloads that differ only in return type, so those take the manual scan
            // below.
            if (!String.Equals(method.Name, "op_Explicit"))
            {
                mi = declaringType.GetMethod(method.Name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, methodParamTypes, null);
            }
            else
            {
                // op_Explicit overloads can differ by return type alone, we need to compare
                Microsoft.VisualStudio.Debugger.Metadata.MethodInfo lmr = (Microsoft.VisualStudio.Debugger.Metadata.MethodInfo)method;
                foreach (MethodInfo ai in declaringType.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    // we need an EXACT match since there's all sorts of casting possibilities
                    if (String.Equals(ai.Name, lmr.Name)
                        && DefaultHostUtility.TypesEqual(lmr.ReturnType, ai.ReturnType))
                    {
                        ParameterInfo[] ari = ai.GetParameters();
                        if (ari.Length == methodParamTypes.Length)
                        {
                            bool fParamsTheSame = true;
                            // check if they're the exact same arguments
                            for (int i = 0; i < ari.Length; i++)
                            {
                                if (!ari[i].ParameterType.Equals(methodParamTypes[i]))
                                {
                                    fParamsTheSame = false;
                                    break;
                                }
                            }
                            if (fParamsTheSame)
                            {
                                if (mi != null)
                                {
                                    // Two declared methods with the same name, return type and
                                    // exact parameter list cannot be told apart, so the call is
                                    // refused rather than invoking either one.
                                    throw new AmbiguousMatchException();
                                }

                                mi = ai;
                            }
                        }
                    }
                }
            }

            CultureInfo oldCulture = null;
            // The host thread culture is switched to the interpreted culture only for the Invoke.
            // The finally block restores it even when the call throws.
            bool setCulture = NeedCurrentCulture(vm, method, args);
            if (setCulture)
            {
                CultureInfo cultureToUse;
                cultureToUse = DefaultHostUtility.GetCurrentCultureAsHostObjectWithCache(vm);
                oldCulture = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = cultureToUse;
            }

            Exception exceptionThrown = null;
            Object oResult = null;
            try
            {
                oResult = mi.Invoke(thisObj, hostArgs);
            }
            catch (TargetInvocationException tie)
            {
                // Only exceptions thrown by the target are captured here. They are held back so
                // that byref and array write-backs still happen before rethrowing. Reflection
                // failures before the target runs propagate immediately.
                exceptionThrown = tie.InnerException;
            }
            finally
            {
                if (setCulture)
                {
                    System.Threading.Thread.CurrentThread.CurrentCulture = oldCulture;
                }
            }

            // fix up the args that the indices given by the user(byref and such)
            // we're not allowed to leave byrefs as proxy objects, since the user can't
            // reference them later and they only leave the host call, not _the_ call
            for (int i = 0; i < methodParamTypes.Length; i++)
            {
                if (!methodParamTypes[i].IsByRef)
                    continue;

                Object oArg = hostArgs[i];
                // Each byref result is mapped back to a slot and stored only when it differs, so
                // an unchanged argument keeps its original slot.
                Slot slotOfArg = GetSlotForHostObject(vm, args, hostArgs, thisObj, oArg);

                if (!Slot.IsEqual(slotOfArg, args.Args[i].LoadIndirect()))
                {
                    args.Args[i].StoreIndirect(slotOfArg);
                }
            }

            // we need to support arrays getting modified
            for (int iArg = 0; iArg < methodParamTypes.Length; iArg++)
            {
                // see if we are even dealing with an array
                Array arrayArg = hostArgs[iArg] as Array;
                if (arrayArg != null)
                {
                    // an array, it is -- see if we need to do anything to the array in our slot object
                    for (int iElement = 0; iElement < arrayArg.Length; iElement++)
                    {
                        object oElement = arrayArg.GetValue(iElement);
                        Slot slotOfArg = GetSlotForHostObject(vm, args, hostArgs, thisObj, oElement);
                        Slot slotOfElement = args.Args[iArg].GetElement(iElement); // already boxed

                        // An element is rewritten when its type or value differs. Two non-null
                        // strings with equal contents are left alone, so an equal string that is a
                        // different object does not replace the slot.
                        if (!slotOfArg.GetTypeX().Equals(slotOfElement.GetTypeX()) || !Slot.IsEqual(slotOfArg, slotOfElement))
                        {
                            Microsoft.VisualStudio.Debugger.Metadata.Type stringType = vm.TypeUniverse.GetBuiltInType(CorElementType.String);

                            if (!slotOfArg.IsNull() || !slotOfElement.IsNull())
                            {
                                // at least one of them is not null; strings with equal contents are left alone
                                if (!(!slotOfElement.IsNull() && !slotOfArg.IsNull() && slotOfArg.GetTypeX().Equals(stringType)
                                    && slotOfElement.GetTypeX().Equals(stringType) && SlotDecoder.GetAsString(slotOfElement).Equals(SlotDecoder.GetAsString(slotOfArg))))
                                {
                                    slotOfArg = DefaultHostUtility.GetValueToStoreInArray(vm, args.Args[iArg].GetTypeX().GetElementType(), slotOfArg, false);
                                    args.Args[iArg].StoreElement(iElement, slotOfArg);
                                }
                            }
                        }
                    }
                }
            }
            if (exceptionThrown != null)
            {
                // Interpreter exceptions pass through unchanged. Any other host exception is
                // converted into an exception in the interpreted program.
                if (exceptionThrown is BaseInterpreterException)
                {
                    throw exceptionThrown;
                }
                else
                {
                    // otherwise we want to move this to the interpreted thing
                    throw DefaultHostUtility.GetExceptionFromHostException(vm, exceptionThrown, null);
                }
            }

            // The result is mapped before the void check. For methods with no return value the
            // mapped slot is discarded and null is returned.
            Slot toReturn = GetSlotForHostObject(vm, args, hostArgs, thisObj, oResult);

            if (!Utility.HasReturnValue(method))
            {
                return null;
            }

            return toReturn;
        }

        /// <summary>
        /// Given the above very specific methods, types, etc figures out if the current culture is necessary
        /// We deem it unnecessary for:
        ///     A CompareInfo.Compare op that is ordinal
        ///     A TextWriter op that is get_FormatProvider
        ///     A string.Length
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="method"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        private bool NeedCurrentCulture(VirtualMachine vm, Microsoft.VisualStudio.Debugger.Metadata.MethodBase method, CallArgs args)
        {
            switch (method.DeclaringType.FullName)
            {
                case "System.Globalization.CultureInfo.CompareInfo":
                    if (method.Name == "Compare")
                    {
                        // This reads the third argument as the CompareOptions value. Only Ordinal
                        // and OrdinalIgnoreCase skip the culture switch, so combined flags still
                        // set it.
                        CompareOptions options = (CompareOptions)SlotDecoder.GetAsInt32(args.Args[2]);
                        if (options == CompareOptions.OrdinalIgnoreCase
                            || options == CompareOptions.Ordinal)
                        {
                            return false;
                        }
                    }
                    break;
                case "System.IO.TextWriter":
                    if (method.Name == "get_FormatProvider")
                    {
                        return false;
                    }
                    break;
                case "System.String":
                    if (method.Name == "get_Length")
                    {
                        return false;
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// The order of checks matters. Primitives come first so a primitive result always gets a
        /// fresh value slot and never an argument or "this" slot. Reference identity with "this" or
        /// an argument then returns that existing slot, which keeps object identity inside the VM.
        /// </summary>
        private Slot GetSlotForHostObject(VirtualMachine vm, CallArgs args, Object[] hostArgs, Object oThis, Object oResult)
        {
            if (oResult == null)
            {
                return Utility.GetSlotForNull(vm.SlotFactory);
            }

            if (PrimitiveImpl.GetPrimitiveTypeFromSystemType(oResult.GetType().FullName, false) != PrimitiveType.NotPrimitive)
            {
                return Utility.GetSlotForObject(vm.SlotFactory, oResult);
            }

            if (oResult == oThis)
            {
                return args.This;
            }

            for (int i = 0; i < hostArgs.Length; i++)
            {
                if (oResult == hostArgs[i])
                    return args.Args[i];
            }

            ProxyBase pb = oResult as ProxyBase;
            if (pb != null)
            {
                // A proxy created for an argument is unwrapped back to the slot it stands for.
                return pb.Slot;
            }

            if (m_returnRealObject && oResult != null)
            {
                // Only when built with returnRealObject: the host object is kept as-is inside a
                // RealObjectSlot instead of being converted by Utility.GetSlotForObject.
                return RealObjectSlot.Create(vm.Host, oResult);
            }

            return Utility.GetSlotForObject(vm, oResult);
        }

        private object ConvertToHostObject(VirtualMachine vm, Slot s, Microsoft.VisualStudio.Debugger.Metadata.Type expected)
        {
            // give the vm object a chance to check if we can/want to marshall it
            s = vm.TryAutoMarshal(s, expected);

            // TryAutoMarshal runs first, so the marshaller may receive a different slot than the
            // caller passed.
            return m_marshaller.GetAsHostObject(s, expected);
        }

        /// <summary>
        /// Assembly.GetType returns null when the name is not found there, so types outside that
        /// assembly do not resolve to a host type.
        /// </summary>
        internal static Type ConvertToHostType(Microsoft.VisualStudio.Debugger.Metadata.Type type)
        {
            // looks the type up by name in the host's mscorlib, the assembly of typeof(object)
            return Microsoft.VisualStudio.Debugger.Metadata.TypeExtensions.GetTypeInfo(typeof(object)).Assembly.GetType(type.FullName);
        }
    }
}
