/*
 * Builds the interpreter's Slot values for a DefaultHost. Each method picks a concrete Slot class
 * from the type or value it receives and hands it the shared m_host. Host must therefore be set
 * before any method that reads it runs. CLR-version-specific slots for primitives, reflection
 * objects and enum values come through the ClrVersion property, which asks ClrVersionUtility for
 * the host's version on each access. Most methods are virtual, so a derived factory can swap in
 * its own slot classes, and calls such as CreatePointerSlotFromAddressBytes route through those
 * overridable methods.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Diagnostics.Contracts;
using Ilrun;
using System.IO;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;

#pragma warning disable 1591
namespace Ilrun
{
    using TargetUnsignedPointer = System.UInt64;
    using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;
    using FieldInfo = Microsoft.VisualStudio.Debugger.Metadata.FieldInfo;
    using LocalVariableInfo = Microsoft.VisualStudio.Debugger.Metadata.LocalVariableInfo;

    internal class DefaultSlotFactory : ISlotFactory
    {
        /// <summary>
        /// Assigned only through the internal Host setter, never by the constructor, so it stays
        /// null until the owning host sets it. TypeUniverse dereferences it, and every slot created
        /// here is handed it.
        /// </summary>
        DefaultHost m_host;
        /// <summary>
        /// Shared null slot typed as System.Object, built lazily by CreateNullReference() and
        /// returned to every later caller; typed nulls from the overload taking a Type are never
        /// cached.
        /// </summary>
        Slot m_null;

        public DefaultSlotFactory()
        {
        }

        /// <summary>
        /// Reads through m_host on each access, so it always reflects the currently assigned host.
        /// </summary>
        public ITypeUniverse TypeUniverse
        {
            get
            {
                return m_host.TypeUniverse;
            }
        }

        public DefaultHost Host
        {
            get
            {
                return m_host;
            }
            internal set
            {
                m_host = value;
            }
        }

        public virtual Slot CreateBox(Slot value)
        {
            return new BoxSlot(value);
        }

        public virtual Slot CreateStackAllocatedData(int sizeInBytes, Type type, IVirtualStackFrame frame)
        {
            return new StackAllocSlot(sizeInBytes, type, frame, m_host);
        }

        public virtual Slot CreateHeapObject(Type type)
        {
            // If this is a string, we want to treat it like a string and not as a generic object.
            switch (type.GetRawElementType())
            {
                // A string type gets a StringSlot holding the empty string instead of an
                // ObjectSlot; every other type becomes an ObjectSlot of that type.
                case CorElementType.ELEMENT_TYPE_STRING:
                    return new StringSlot(string.Empty, m_host);
                default:
                    return new ObjectSlot(type, m_host);
            }
        }

        public virtual Slot CreateReferenceToValueType(Slot value)
        {
            return new ReferenceToValueTypeSlot(value);
        }

        /// <summary>
        /// Single-dimension, zero-based arrays of primitive elements become a typed
        /// PrimitiveArraySlot sized by dims[0]; anything else, for example int[2,3] or an array of
        /// structs, goes to the general ArraySlot with all dims and lower bounds. lowerBounds[0] is
        /// read only once dims has exactly one entry, because &amp;&amp; stops at the first false
        /// test.
        /// </summary>
        public virtual Slot CreateArray(Type elementType, int[] dims, int[] lowerBounds)
        {
            // Optimize the common case
            if (elementType.IsPrimitive && dims.Length == 1 && lowerBounds[0] == 0)
            {
                int arrayLength = dims[0];
                return CreatePrimitveArraySlot(this.m_host, elementType, arrayLength);
            }

            return new ArraySlot(m_host, elementType, dims, lowerBounds);
        }

        public virtual Slot CreateNullReference()
        {
            // Caches on the first call using the built-in object type; since the call is virtual,
            // a derived factory overriding the Type overload also decides what gets cached here.
            return m_null ?? (m_null = CreateNullReference(TypeUniverse.GetBuiltInType(CorElementType.ELEMENT_TYPE_OBJECT)));
        }

        public virtual Slot CreateNullReference(Type type)
        {
            return new NullSlot(m_host, type);
        }

        /// <summary>
        /// Produces a default-initialised value of type. An enum recurses on its underlying type
        /// and wraps the result in an EnumSlot carrying the enum type, so an enum over int holds a
        /// default int inside.
        /// </summary>
        public virtual Slot CreateValueType(Type type)
        {
            if (type.IsEnum)
            {
                var exprType = Utility.GetUnderlyingEnumType(type);
                return new EnumSlot(CreateValueType(exprType), type);
            }
            else
            {
                PrimitiveType primitiveType = type.GetPrimitiveTypeFromTypeX();
                // ELEMENT_TYPE_END from GetPrimitiveTypeFromTypeX is treated as not primitive.
                // Outside CLR native compilation, RuntimeTypeHandle gets a RuntimeHandleSlot with
                // no referenced type, and every other struct goes to the overridable
                // CreateValueTypeSlot.
                if (primitiveType != PrimitiveType.ELEMENT_TYPE_END)
                    return ClrVersion.GetSlotForPrimitive(primitiveType.GetDefaultValue());
                else if (!Host.IsClrNativeCompilation() && type.IsKnownType(KnownType.System_RuntimeTypeHandle))
                    return new RuntimeHandleSlot(m_host, null, type);
                else
                    return CreateValueTypeSlot(type);
            }
        }

        public virtual Slot CreateValueTypeCopy(Type type, Slot src)
        {
            // Returns src itself only for IntPtr, UIntPtr and RuntimeTypeHandle, so original and
            // copy share one slot; a null result tells the caller this factory produced no copy.
            if (type.IsKnownType(KnownType.System_IntPtr) ||
                type.IsKnownType(KnownType.System_UIntPtr) ||
                type.IsKnownType(KnownType.System_RuntimeTypeHandle))
            {
                // Immutable value types can be handled by simple reference copying.
                return src;
            }
            else
            {
                // Mutable value types require deep copying.
                return null;
            }
        }

        protected virtual Slot CreateValueTypeSlot(Type type)
        {
            return new ValueTypeSlot(type, m_host);
        }

        public virtual Slot GetSlotForEnum(Type enumType, Slot value)
        {
            return new EnumSlot(value, enumType);
        }

        /// <summary>
        /// Converts an object living in the debugger process into an interpreter slot by testing
        /// its runtime type in a fixed order, so the first matching branch wins. value must be
        /// non-null, since value.GetType() on null throws NullReferenceException. Types matching no
        /// branch end at UnsupportedInterpreterOperationException.
        /// </summary>
        public virtual Slot GetSlotForHostObject(object value)
        {
            var valueType = value.GetType();

            // Exact System.Object only; an instance of a subclass does not match here.
            if (valueType == typeof(object))
            {
                return RealObjectSlot.Create(m_host, value);
            }
            else if (value is CultureInfo || value is TextInfo || value is System.Globalization.Calendar)
            {
                return RealObjectSlot.Create(m_host, value);
            }
            else if (value is Type)
            {
                return ClrVersion.GetSlotForType((Type)value);
            }
            else if (value is FieldInfo)
            {
                return ClrVersion.GetSlotForField((FieldInfo)value);
            }
            else if (value is MethodBase)
            {
                return ClrVersion.GetSlotForMethod((MethodBase)value);
            }
            else if (value is Assembly)
            {
                return ClrVersion.GetSlotForAssembly((Assembly)value);
            }
            else if (value is Module)
            {
                return ClrVersion.GetSlotForModule((Module)value);
            }
            else if (value is PropertyInfo)
            {
                var propInfo = (PropertyInfo)value;
                // The slot is typed with the runtime reflection property type that ClrVersion
                // names for this CLR, looked up in the type universe.
                var reflectionType = ClrVersion.GetTypeForRuntimeReflectionObject(ReflectionObjectType.Property);
                return new PropertyInfoSlot(m_host, propInfo, TypeUniverse.GetKnownType(reflectionType));
            }
            else if (value is AssemblyName)
            {
                return RealObjectSlot.Create(m_host, value);
            }
            else if (value is ParameterInfo)
            {
                return new ParameterInfoSlot((ParameterInfo)value, m_host);
            }
            else if (value is string)
            {
                return new StringSlot((string)value, m_host);
            }

            var valueTypeInfo = valueType.GetTypeInfo();

            // Only public enums from the assembly of System.Object or of the aliased metadata Type
            // are marshalled, as an EnumSlot over their underlying primitive value. A public enum
            // from any other assembly skips the remaining else-if branches and reaches the final
            // throw. A non-public enum fails the decimal and primitive tests and also throws.
            if (valueTypeInfo.IsEnum && valueTypeInfo.IsPublic)
            {
                var enumAssembly = valueTypeInfo.Assembly;
                var mscorlibAssembly = typeof(object).GetTypeInfo().Assembly;
                var corlibAssembly = typeof(Type).GetTypeInfo().Assembly;
                if (enumAssembly.Equals(mscorlibAssembly) || enumAssembly.Equals(corlibAssembly))
                {
                    var primitive = new PrimitiveValue(value.GetUnderlyingValueOfEnum());
                    var type = Utility.GetTypeXFromHostType(ClrVersion.TypeUniverse, valueType);
                    // The host enum type must exist in ClrVersion's type universe; a miss is
                    // raised as an asserted interpreter failure instead of building an EnumSlot
                    // with a null type.
                    if (type == null)
                    {
                        throw new AssertedInterpreterExecutionException(string.Format("Host enum type {0} not found", valueType));
                    }
                    return new EnumSlot(ClrVersion.GetSlotForPrimitive(primitive), type);
                }
            }
            else if (value is decimal)
            {
                // Decimal goes through a VM created on each call by Utility.CreateDummyVM for this
                // host, which Utility.GetSlotForDecimal takes as its first argument.
                var dummyVM = Utility.CreateDummyVM(m_host);
                return Utility.GetSlotForDecimal(dummyVM, (decimal)value);
            }
            else if (valueTypeInfo.IsPrimitive)
            {
                // Primitives such as int, bool or double are wrapped in a PrimitiveValue and
                // converted by ClrVersion.
                return ClrVersion.GetSlotForPrimitive(new PrimitiveValue(value));
            }
            else if (value is CustomAttributeData)
            {
                Type type = TypeUniverse.GetKnownType(KnownType.System_Reflection_CustomAttributeData);
                return new CustomAttributeDataSlot(m_host, type, (CustomAttributeData)value);
            }
            else if (value is CustomAttributeTypedArgument)
            {
                Type type = TypeUniverse.GetKnownType(KnownType.System_Reflection_CustomAttributeTypedArgument);
                return new CustomAttributeTypedArgumentSlot(m_host, type, (CustomAttributeTypedArgument)value);
            }

            // Reached by every value that no branch above returned for, including enums rejected
            // by the assembly and visibility test.
            throw new UnsupportedInterpreterOperationException("Unable to marshal host object to interpreter space");
        }

        public Slot CreateTypedReference(Slot reference, Type type)
        {
            return new TypedReferenceSlot(reference, type);
        }

        /// <summary>
        /// Under CLR native compilation the host's native-compilation service builds the slot;
        /// otherwise a RuntimeFunctionSlot wraps method directly.
        /// </summary>
        public Slot GetSlotForRuntimeMethodHandle(MethodBase method)
        {
            if (m_host.IsClrNativeCompilation())
                return m_host.GetClrNcHostService().GetSlotForRuntimeMethodHandle(m_host, method);
            return new RuntimeFunctionSlot(m_host, method);
        }

        public Slot GetSlotForRuntimeTypeHandle(Type type, Type handleType)
        {
            return new RuntimeHandleSlot(m_host, type, handleType);
        }

        public Slot GetSlotForRuntimeFieldHandle(FieldInfo field)
        {
            return new RuntimeFieldSlot(field, m_host);
        }

        /// <summary>
        /// Not cached: each access asks ClrVersionUtility for the version tied to m_host, so it
        /// follows a changed Host.
        /// </summary>
        ClrVersion ClrVersion
        {
            get
            {
                return ClrVersionUtility.GetClrVersion(m_host);
            }
        }

        [Conditional("DEBUG")]
        void AssertCorrectUniverse(Type elementType)
        {
        }

        /// <summary>
        /// Maps the element's raw CorElementType to a CLR element type, for example ELEMENT_TYPE_I4
        /// gives PrimitiveArraySlot&lt;int&gt; and ELEMENT_TYPE_I gives
        /// PrimitiveArraySlot&lt;IntPtr&gt;. It is only reached from CreateArray after IsPrimitive
        /// passed; any raw element type not listed throws AssertedInterpreterExecutionException.
        /// </summary>
        private static Slot CreatePrimitveArraySlot(DefaultHost host, Type elementType, int length)
        {
            switch (elementType.GetRawElementType())
            {
                case CorElementType.ELEMENT_TYPE_BOOLEAN:
                    return new PrimitiveArraySlot<bool>(host, length);
                case CorElementType.ELEMENT_TYPE_U1:
                    return new PrimitiveArraySlot<byte>(host, length);
                case CorElementType.ELEMENT_TYPE_CHAR:
                    return new PrimitiveArraySlot<char>(host, length);
                case CorElementType.ELEMENT_TYPE_R8:
                    return new PrimitiveArraySlot<double>(host, length);
                case CorElementType.ELEMENT_TYPE_R4:
                    return new PrimitiveArraySlot<float>(host, length);
                case CorElementType.ELEMENT_TYPE_I4:
                    return new PrimitiveArraySlot<int>(host, length);
                case CorElementType.ELEMENT_TYPE_I:
                    return new PrimitiveArraySlot<IntPtr>(host, length);
                case CorElementType.ELEMENT_TYPE_I8:
                    return new PrimitiveArraySlot<long>(host, length);
                case CorElementType.ELEMENT_TYPE_I1:
                    return new PrimitiveArraySlot<sbyte>(host, length);
                case CorElementType.ELEMENT_TYPE_I2:
                    return new PrimitiveArraySlot<short>(host, length);
                case CorElementType.ELEMENT_TYPE_U4:
                    return new PrimitiveArraySlot<uint>(host, length);
                case CorElementType.ELEMENT_TYPE_U:
                    return new PrimitiveArraySlot<UIntPtr>(host, length);
                case CorElementType.ELEMENT_TYPE_U8:
                    return new PrimitiveArraySlot<ulong>(host, length);
                case CorElementType.ELEMENT_TYPE_U2:
                    return new PrimitiveArraySlot<ushort>(host, length);
                default:
                    throw new AssertedInterpreterExecutionException("Non-primitive type passed in");
            }
        }

        public virtual Slot CreatePointerSlotFromAddress(Type pointerType, TargetUnsignedPointer addr)
        {
            return new OpaquePointerSlot(m_host, pointerType, addr);
        }

        /// <summary>
        /// Reads a target pointer stored as raw bytes. Exactly 4 bytes are read as UInt32 and
        /// widened, 8 bytes as UInt64, and any other length throws. BitConverter uses this
        /// machine's byte order, so a 4-byte buffer {1,0,0,0} gives 1 on a little-endian host. The
        /// result goes through the virtual CreatePointerSlotFromAddress, so overrides apply.
        /// </summary>
        public Slot CreatePointerSlotFromAddressBytes(Type pointerType, byte[] buffer)
        {
            ulong addr;
            if (buffer.Length == 4)
            {
                addr = BitConverter.ToUInt32(buffer, 0);
            }
            else if (buffer.Length == 8)
            {
                addr = BitConverter.ToUInt64(buffer, 0);
            }
            else
            {
                throw new AssertedInterpreterExecutionException("Unexpected pointer size");
            }
            return CreatePointerSlotFromAddress(pointerType, addr);
        }

        public virtual Slot CreateUntypedAddressSlot(ulong addr, CorElementType integerType)
        {
            // The address is first converted to integerType by PrimitiveImpl.ConvertUnsafe, then
            // wrapped as a primitive slot, with the integer type kept alongside it in the
            // UntypedAddressSlot.
            PrimitiveValue integerValue = PrimitiveImpl.ConvertUnsafe(new PrimitiveValue(addr), integerType);
            return new UntypedAddressSlot(Utility.GetSlotForPrimitive(this, integerValue), integerType);
        }

        /// <summary>
        /// A primitive value read from this process's memory at <paramref name="address"/> (handles the hooks dereference).
        /// </summary>
        public virtual Slot GetSlotForHeapValue(IHost host, ulong address, Type type)
        {
            PrimitiveType primitiveType = PrimitiveImpl.GetPrimitiveTypeFromTypeX(type);
            // Non-primitive types are rejected before memory is touched, so structs and references
            // never cause a read.
            if (primitiveType == PrimitiveType.Invalid)
            {
                throw new InterpreterExecutionException("Only primitive values can be read from memory, not " + type.FullName);
            }
            var bytes = new byte[PrimitiveImpl.GetSize(primitiveType)];
            // The buffer size is the primitive's size from PrimitiveImpl, for example 4 bytes for
            // an int. The unchecked cast keeps the address bits when the value exceeds
            // long.MaxValue, producing a negative long that IntPtr(long) accepts in a 64-bit
            // process.
            System.Runtime.InteropServices.Marshal.Copy(new IntPtr(unchecked((long)address)), bytes, 0, bytes.Length);
            // The raw bytes are decoded by PrimitiveImpl.GetValueFromBytes and wrapped through
            // Utility.GetSlotForPrimitive with this factory.
            return Utility.GetSlotForPrimitive(this, PrimitiveImpl.GetValueFromBytes(primitiveType, bytes));
        }

        /// <summary>
        /// The default host keeps every object on the virtual heap, so an address of a real heap object cannot be read.
        /// </summary>
        public virtual Slot GetSlotForHeapObject(IHost host, ulong address)
        {
            // The message shows the address in lowercase hex with invariant culture, for example
            // 0x1f40 for 8000.
            throw new InterpreterExecutionException(string.Format(CultureInfo.InvariantCulture, "The object at 0x{0:x} is not on the interpreter's heap", address));
        }
    }
}
