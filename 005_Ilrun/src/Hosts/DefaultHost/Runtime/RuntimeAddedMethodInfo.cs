/*
 * Wraps an existing method descriptor so it can be presented as a method of another declaring type
 * and run by custom code instead of an IL body. RuntimeAddedMethodInfo forwards name, signature,
 * return type, calling convention and module to the wrapped method and reports the substituted
 * declaring type. It clears the Abstract flag and throws InterpreterExecutionException for the
 * remaining reflection queries. ArrayRuntimeAddedMethodInfo implements TryExecute for array
 * receivers by dispatching to helpers on the SZArrayHelper known type, instantiated with the
 * array's element type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Reflection.Adds;
using MetadataType = Microsoft.VisualStudio.Debugger.Metadata.Type;
using MetadataMemberInfo = Microsoft.VisualStudio.Debugger.Metadata.MemberInfo;
using MetadataMethodBase = Microsoft.VisualStudio.Debugger.Metadata.MethodBase;
using MetadataMethodInfo = Microsoft.VisualStudio.Debugger.Metadata.MethodInfo;
using MetadataParameterInfo = Microsoft.VisualStudio.Debugger.Metadata.ParameterInfo;
using MetadataMethodBody = Microsoft.VisualStudio.Debugger.Metadata.MethodBody;
using MetadataModule = Microsoft.VisualStudio.Debugger.Metadata.Module;
using MetadataBindingFlags = Microsoft.VisualStudio.Debugger.Metadata.BindingFlags;
using CustomAttributeData = Microsoft.VisualStudio.Debugger.Metadata.CustomAttributeData;

namespace Ilrun
{
    /// <summary>
    /// Subclasses supply TryExecute, which performs the call given the receiver and arguments and
    /// returns the result slot.
    /// </summary>
    internal abstract class RuntimeAddedMethodInfo : MetadataMethodInfo
    {
        /// <summary>
        /// The wrapped descriptor, the source of the forwarded signature data; its own declaring
        /// type is never reported.
        /// </summary>
        protected readonly MetadataMethodInfo m_method;
        protected readonly MetadataType m_declaringType;
        public abstract Slot TryExecute(VirtualMachine virtualMachine, CallArgs callArguments);

        public RuntimeAddedMethodInfo(MetadataMethodInfo method, MetadataType declaringType)
            : base()
        {
            m_method = method;
            m_declaringType = declaringType;
        }
        public override MetadataType ReturnType
        {
            get
            {
                return m_method.ReturnType;
            }
        }
        public override MetadataMethodInfo MakeGenericMethod(params MetadataType[] types)
        {
            throw new InterpreterExecutionException("Reflection operations are not supported on runtime added method");
        }

        public override MetadataMethodInfo GetBaseDefinition()
        {
            throw new InterpreterExecutionException("Reflection operations are not supported on runtime added method");
        }

        public override MethodAttributes Attributes
        {
            get
            {
                // Abstract is cleared, so even when the wrapped method is abstract, for example an
                // interface method, this descriptor reports itself as having an implementation.
                // All other attribute bits are passed through unchanged.
                return m_method.Attributes & ~MethodAttributes.Abstract;
            }
        }

        public override CallingConventions CallingConvention
        {
            get
            {
                return m_method.CallingConvention;
            }
        }

        public override MetadataParameterInfo[] GetParameters()
        {
            return m_method.GetParameters();
        }

        public override bool IsGenericMethodDefinition
        {
            get
            {
                throw new InterpreterExecutionException("Reflection operations are not supported on runtime added method");
            }
        }

        public override MetadataType[] GetGenericArguments()
        {
            throw new InterpreterExecutionException("Reflection operations are not supported on runtime added method");
        }

        /// <summary>
        /// This is forwarded to the wrapped method, while IsGenericMethodDefinition and
        /// GetGenericArguments throw, so only this generic query gives an answer.
        /// </summary>
        public override bool ContainsGenericParameters
        {
            get
            {
                return m_method.ContainsGenericParameters;
            }
        }

        public override MetadataMethodBody GetMethodBody()
        {
            throw new InterpreterExecutionException("Reflection operations are not supported on runtime added method");
        }

        public override MethodImplAttributes GetMethodImplementationFlags()
        {
            throw new InterpreterExecutionException("Reflection operations are not supported on runtime added method");
        }

        public override System.RuntimeMethodHandle MethodHandle
        {
            get
            {
                throw new InterpreterExecutionException("Reflection operations are not supported on runtime added method");
            }
        }

        public override Microsoft.VisualStudio.Debugger.Metadata.MemberTypes MemberType
        {
            get
            {
                return Microsoft.VisualStudio.Debugger.Metadata.MemberTypes.Method;
            }
        }

        /// <summary>
        /// Returns the type given at construction, not the wrapped method's declaring type, which
        /// is what makes the method appear on the substituted type.
        /// </summary>
        public override MetadataType DeclaringType
        {
            get
            {
                return m_declaringType;
            }
        }

        public override string ToString()
        {
            return m_method.ToString();
        }

        public override string Name
        {
            get
            {
                return m_method.Name;
            }
        }

        public override int MetadataToken
        {
            get
            {
                throw new InterpreterExecutionException("Reflection operations are not supported on runtime added method");
            }
        }

        public override MetadataModule Module
        {
            get
            {
                return m_method.Module;
            }
        }

        public override MetadataType ReflectedType
        {
            get
            {
                throw new InterpreterExecutionException("Reflection operations are not supported on runtime added method");
            }
        }

        public override object[] GetCustomAttributes(bool inherit)
        {
            throw new InterpreterExecutionException("Reflection operations are not supported on runtime added method");
        }

        public override object[] GetCustomAttributes(MetadataType attributeType, bool inherit)
        {
            throw new InterpreterExecutionException("Reflection operations are not supported on runtime added method");
        }

        public override bool IsDefined(MetadataType attributeType, bool inherit)
        {
            throw new InterpreterExecutionException("Reflection operations are not supported on runtime added method");
        }

        public override IList<CustomAttributeData> GetCustomAttributesData()
        {
            throw new InterpreterExecutionException("Reflection operations are not supported on runtime added method");
        }

        public override Microsoft.VisualStudio.Debugger.Metadata.ParameterInfo ReturnParameter
        {
            get
            {
                return m_method.ReturnParameter;
            }
        }

        /// <summary>
        /// Equivalence is decided by Equals alone; the wrapped methods are not compared.
        /// </summary>
        public override bool IsEquivalentTo(MetadataMemberInfo other)
        {
            return this.Equals(other);
        }
    }

    /// <summary>
    /// Executes methods added to single-dimension arrays. GetEnumerator is built by hand from the
    /// nested SZGenericArrayEnumerator type. Every other name is forwarded to the same-named
    /// SZArrayHelper method, made generic over the array's element type.
    /// </summary>
    class ArrayRuntimeAddedMethodInfo : RuntimeAddedMethodInfo
    {
        public ArrayRuntimeAddedMethodInfo(MetadataMethodInfo method, MetadataType declaringType)
            : base(method, declaringType)
        { }

        public override Slot TryExecute(VirtualMachine virtualMachine, CallArgs callArguments)
        {
            Slot firstArg = callArguments.This;
            // The element type comes from the receiver's runtime array type; an Int32[] receiver
            // gives Int32, so helpers are closed as Method<Int32>.
            MetadataType elementType = firstArg.GetTypeX().GetElementType();
            string methodName = Name;
            if (methodName == "GetEnumerator")
            {
                // The enumerator type is the non-public nested SZGenericArrayEnumerator`1 of
                // SZArrayHelper closed over the element type. The first constructor returned is
                // used without checking which overload it is.
                MetadataType enumeratorType = this.GetArrayHelper().GetNestedType("SZGenericArrayEnumerator`1", MetadataBindingFlags.NonPublic).MakeGenericType(elementType);
                MetadataMethodBase constructor = enumeratorType.GetConstructors(MetadataBindingFlags.Instance | MetadataBindingFlags.NonPublic | MetadataBindingFlags.Public)[0];
                // The object is allocated without running a constructor. The constructor is
                // executed on it explicitly below, and the allocated object is what is returned.
                Slot newObject = virtualMachine.DirectAllocateObject(enumeratorType);
                int parameterLength = constructor.GetParameters().Length;
                CallArgs constructorCallArgs;
                // Two constructor shapes are accepted: one taking only the array, or one taking
                // the array and its length. A 5-element array passes the integer 5 as the second
                // argument, and any other parameter count is an error.
                if (parameterLength == 1)
                {
                    constructorCallArgs = new CallArgs(newObject, new Slot[] { firstArg });
                }
                else if (parameterLength == 2)
                {
                    Slot lengthArg = Utility.GetSlotForInteger(virtualMachine.SlotFactory, firstArg.GetArrayLength());
                    constructorCallArgs = new CallArgs(newObject, new Slot[] { firstArg, lengthArg });
                }
                else
                {
                    throw new InterpreterExecutionException("Unknown signature for SZGenericArrayEnumerator..ctor");
                }
                virtualMachine.ExecuteMethod(constructor, constructorCallArgs);
                return newObject;
            }
            else
            {
                // The helper is found by this method's name among public and non-public instance
                // methods. callArguments are passed through unchanged, so the receiver array
                // becomes the helper's this.
                MetadataMethodInfo builtinSZArrayHelperMethod = GetArrayHelper().GetMethod(methodName, MetadataBindingFlags.Instance | MetadataBindingFlags.Public | MetadataBindingFlags.NonPublic);
                if (builtinSZArrayHelperMethod == null)
                {
                    throw new InterpreterExecutionException("Builtin array method " + m_method + " not implemented.");
                }

                // The helper is closed over exactly one type argument, the array's element type.
                builtinSZArrayHelperMethod = builtinSZArrayHelperMethod.MakeGenericMethod(elementType);
                return virtualMachine.ExecuteMethod(builtinSZArrayHelperMethod, callArguments);
            }
        }

        private MetadataType GetArrayHelper()
        {
            return this.GetTypeUniverseForMethod().GetKnownType(KnownType.System_SZArrayHelper);
        }

        /// <summary>
        /// Invoke always throws; this method can only be run through TryExecute.
        /// </summary>
        public override object Invoke(object obj, MetadataBindingFlags invokeAttr, Microsoft.VisualStudio.Debugger.Metadata.Binder binder, object[] parameters, CultureInfo culture)
        {
            throw new InterpreterExecutionException("Invoke not supported on runtime added method");
        }
    }

}
