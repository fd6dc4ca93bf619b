/*
 * Moves values between the host and the interpreter's slots and answers questions about metadata
 * types. GetSlotForObject is the main entry point. The VirtualMachine overload rebuilds
 * MemoryStream, Version, Guid and decimal by running the target's own constructors through
 * ExecuteMethod. Every other value goes to the factory overload, which returns null and plain
 * objects directly and copies arrays element by element. Around this sit helpers for several jobs:
 * type classification (built-in, known, system-assembly, delegate, nullable) and mapping host
 * types to target types. Others build custom attributes, emulate reflection-style invocation with
 * boxing of value results, flatten value types to bytes by field layout, and format source-like
 * names using pooled StringBuilders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection.Adds;
using System.Text;
using Microsoft.MetadataReader;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Reflection.Adds.Impl;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;
using TypeCode = Microsoft.VisualStudio.Debugger.Metadata.TypeCode;

namespace Ilrun
{
    internal static class Utility
    {
        /// <summary>
        /// Combines DeclaredOnly with both instance and static and both public and non-public
        /// visibility. A lookup with these flags sees every member declared on the type itself but
        /// nothing inherited from its base types.
        /// </summary>
        private const BindingFlags AllNonInherited = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// PrimitiveImpl first derives the primitive kind from the metadata type. That kind decides
        /// how the bytes are decoded, and the boxed host value is then handed to the factory as a
        /// host object.
        /// </summary>
        public static Slot GetPrimitiveSlotFromBytes(ISlotFactory factory, Type type, byte[] bytes)
        {
            PrimitiveValue pv = PrimitiveImpl.GetValueFromBytes(PrimitiveImpl.GetPrimitiveTypeFromTypeX(type), bytes);
            return factory.GetSlotForHostObject(pv.BoxedValue);
        }

        /// <summary>
        /// Creates a null reference with no type attached. GetSlotForLiteralStaticField instead
        /// uses the factory overload that takes the field type.
        /// </summary>
        public static Slot GetSlotForNull(ISlotFactory factory)
        {
            return factory.CreateNullReference();
        }

        /// <summary>
        /// Bool, int, short and string all take the generic GetSlotForObject path. For these
        /// non-array values it ends in GetSlotForHostObject. A null string therefore becomes a null
        /// reference slot, not a host-object slot.
        /// </summary>
        public static Slot GetSlotForBool(this ISlotFactory factory, bool value)
        {
            return GetSlotForObject(factory, value);
        }

        public static Slot GetSlotForInteger(ISlotFactory factory, int value)
        {
            return GetSlotForObject(factory, value);
        }

        public static Slot GetSlotForShort(ISlotFactory factory, short value)
        {
            return GetSlotForObject(factory, value);
        }

        public static Slot GetSlotForString(this ISlotFactory factory, string value)
        {
            return GetSlotForObject(factory, value);
        }

        /// <summary>
        /// Assemblies, methods, fields and types go straight to GetSlotForHostObject. They skip the
        /// null test and the array copying done by GetSlotForObject.
        /// </summary>
        public static Slot GetSlotForAssembly(ISlotFactory factory, Assembly assembly)
        {
            return factory.GetSlotForHostObject(assembly);
        }

        public static Slot GetSlotForMethod(ISlotFactory factory, MethodBase method)
        {
            return factory.GetSlotForHostObject(method);
        }

        public static Slot GetSlotForField(ISlotFactory factory, FieldInfo field)
        {
            return factory.GetSlotForHostObject(field);
        }

        /// <summary>
        /// Builds a one-dimensional array. The length list has one entry and the lower-bound list
        /// holds a single 0, so element 0 is the first element.
        /// </summary>
        public static Slot GetSlotForArray(ISlotFactory factory, Type elementType, int length)
        {
            return factory.CreateArray(elementType, new int[] { length }, new int[] { 0 });
        }

        public static Slot GetSlotForObject(VirtualMachine virtualMachine, object value)
        {
            // Special handling for objects that need to be constructed in the interpreted address space 

            MemoryStream ms = value as MemoryStream;
            // The checks run in a fixed order and each returns early. A null value matches none of
            // them and reaches the factory overload, which turns it into a null reference.
            if (ms != null)
            {
                return GetSlotForMemoryStream(virtualMachine, ms);
            }

            Version version = value as Version;
            if (version != null)
            {
                return GetSlotForVersion(virtualMachine, version);
            }

            // Guid and decimal are value types, so `as` cannot test for them. They are matched
            // with `is` and then unboxed with a cast.
            if (value is Guid)
            {
                return GetSlotForGuid(virtualMachine, (Guid)value);
            }

            if (value is decimal)
            {
                return GetSlotForDecimal(virtualMachine, (decimal)value);
            }

            return GetSlotForObject(virtualMachine.SlotFactory, value);
        }

        /// <summary>
        /// decimal.GetBits yields four ints, which are copied into a fresh target int[] one element
        /// at a time. That array is passed to the target Decimal(int[]) constructor. No instance is
        /// allocated first, unlike GetSlotForGuid, so the slot returned by ExecuteMethod is itself
        /// the result.
        /// </summary>
        internal static Slot GetSlotForDecimal(VirtualMachine virtualMachine, decimal value)
        {
            int[] bits = decimal.GetBits(value);
            Type decimalType = virtualMachine.TypeUniverse.GetKnownType(KnownType.System_Decimal);
            Type intType = virtualMachine.TypeUniverse.GetBuiltInType(CorElementType.I4);
            ConstructorInfo ci = decimalType.GetConstructor(new Type[] { intType.MakeArrayType() });
            Slot sBits = GetSlotForArray(virtualMachine.SlotFactory, intType, bits.Length);
            for (int i = 0; i < bits.Length; ++i)
            {
                sBits.StoreElement(i, GetSlotForInteger(virtualMachine.SlotFactory, bits[i]));
            }
            return virtualMachine.ExecuteMethod(ci, new CallArgs(null, new Slot[] { sBits }));
        }
        /// <summary>
        /// Null becomes a null reference. A host array becomes a target array of the same length,
        /// with its element type mapped through GetTypeXFromHostType. Each element then goes
        /// through this method again, so jagged arrays are converted at every level. For example,
        /// new byte[] { 1, 2 } gives a two-element target byte array whose elements are host-object
        /// slots for 1 and 2. Elements use this factory-only overload, so a Guid or Version inside
        /// an array is stored as a host object and not rebuilt through a constructor.
        /// </summary>
        public static Slot GetSlotForObject(ISlotFactory factory, object value)
        {
            ITypeUniverse universe = factory.TypeUniverse;
            if (value == null)
            {
                return GetSlotForNull(factory);
            }
            Array arrayValue = value as Array;
            if (arrayValue != null)
            {
                Type type = GetTypeXFromHostType(universe, arrayValue.GetType().GetElementType());
                Slot slotArray = GetSlotForArray(factory, type, arrayValue.Length);
                for (int i = 0; i < arrayValue.Length; i++)
                {
                    object element = arrayValue.GetValue(i);
                    Slot elementAsSlot = GetSlotForObject(factory, element);
                    slotArray.StoreElement(i, elementAsSlot);
                }
                return slotArray;
            }
            return factory.GetSlotForHostObject(value);
        }

        /// <summary>
        /// The host Guid is turned into its 16-byte form and copied into a target byte[], which is
        /// passed to the target Guid(byte[]) constructor. The constructor runs against a
        /// default-valued instance slot created beforehand. That same slot is returned, and
        /// ExecuteMethod's own result is ignored.
        /// </summary>
        public static Slot GetSlotForGuid(VirtualMachine virtualMachine, Guid hostValue)
        {
            ITypeUniverse universe = virtualMachine.TypeUniverse;
            byte[] hostBytes = hostValue.ToByteArray();

            Type guidType = universe.GetKnownType(KnownType.System_Guid);
            ConstructorInfo guidCtor = guidType.GetConstructor(new Type[] { universe.GetBuiltInType(CorElementType.U1).MakeArrayType() });
            Slot guidInstance = VirtualMachine.GetDefaultValueForType(guidType, virtualMachine.SlotFactory);
            // Even though the Guid type is a value field we're allocating it as an object with a pointer
            // to its fields.   We do this because calling a function with such an object is 
            // more convenient than having to copy it off the stack and create a by-ref.
            Slot hostBytesAsSlot = GetSlotForObject(virtualMachine.SlotFactory, hostBytes);
            // Passing guidInstance as the this argument lets the constructor fill in the pre-made
            // slot in place.
            virtualMachine.ExecuteMethod(guidCtor, new CallArgs(guidInstance, new Slot[] { hostBytesAsSlot }));
            return guidInstance;
        }

        /// <summary>
        /// Passes Major, Minor, Build and Revision, in that order, to the target's four-int Version
        /// constructor. CallArgs is built with only Args set, so the instance used as the result is
        /// whatever ExecuteMethod returns.
        /// </summary>
        public static Slot GetSlotForVersion(VirtualMachine virtualMachine, Version version)
        {
            ITypeUniverse universe = virtualMachine.TypeUniverse;
            Type versionType = universe.GetKnownType(KnownType.System_Version);
            Type intType = universe.GetBuiltInType(CorElementType.I4);
            ConstructorInfo versionCtor = versionType.GetConstructor(new Type[] { intType, intType, intType, intType });

            CallArgs callArgs = new CallArgs();
            callArgs.Args = new Slot[4];
            callArgs.Args[0] = GetSlotForInteger(virtualMachine.SlotFactory, version.Major);
            callArgs.Args[1] = GetSlotForInteger(virtualMachine.SlotFactory, version.Minor);
            callArgs.Args[2] = GetSlotForInteger(virtualMachine.SlotFactory, version.Build);
            callArgs.Args[3] = GetSlotForInteger(virtualMachine.SlotFactory, version.Revision);
            Slot versionInstance = virtualMachine.ExecuteMethod(versionCtor, callArgs);
            return versionInstance;
        }

        /// <summary>
        /// ToArray copies the whole content of the host stream, whatever its current Position. The
        /// copy becomes a target byte[], and the target MemoryStream is then built around it,
        /// starting at position 0.
        /// </summary>
        public static Slot GetSlotForMemoryStream(VirtualMachine virtualMachine, MemoryStream stream)
        {
            ITypeUniverse universe = virtualMachine.TypeUniverse;
            byte[] streamBytes = stream.ToArray();
            Slot streamBytesSlot = GetSlotForObject(virtualMachine.SlotFactory, streamBytes);
            Type memoryStreamType = universe.GetKnownType(KnownType.System_IO_MemoryStream);
            Type byteArrayType = universe.GetBuiltInType(CorElementType.U1).MakeArrayType();
            ConstructorInfo streamCtor = memoryStreamType.GetConstructor(new Type[] { byteArrayType });
            // Allocation and construction are separate steps here. The raw object is allocated
            // first, then the MemoryStream(byte[]) constructor runs with it as this, and that same
            // slot is returned.
            Slot streamInstance = virtualMachine.DirectAllocateObject(memoryStreamType);
            virtualMachine.ExecuteMethod(streamCtor, new CallArgs(streamInstance, new Slot[] { streamBytesSlot }));
            return streamInstance;
        }

        // Basically, this wraps the passed bytes in an UnmanagedMemoryStream.  To do so we need to get a pointer to them and new up
        // an unmanaged stream from that.
        public static Slot GetSlotForUnmanagedMemoryStream(VirtualMachine virtualMachine, byte[] data)
        {
            // The length is widened to long because the constructor chosen below takes (byte*,
            // long).
            Slot lengthSlot = GetSlotForObject(virtualMachine.SlotFactory, (long)data.Length);
            Slot dataSlot = GetSlotForObject(virtualMachine.SlotFactory, data);

            // The address of element 0 of the target copy is used, so the stream reads the
            // interpreter's array and not the host byte[].
            Slot pointerToFirstArrayEltSlot = dataSlot.GetElementAddress(0);
            Type byteType = virtualMachine.TypeUniverse.GetBuiltInType(CorElementType.U1);
            Type pByteType = byteType.MakePointerType();
            // The element address is retyped as byte* so its type matches the constructor's first
            // parameter exactly.
            Slot pByteSlot = pointerToFirstArrayEltSlot.ConvertToPointer(pByteType);

            Type unmanagedMemoryStreamType = virtualMachine.TypeUniverse.GetKnownType(KnownType.System_IO_UnmanagedMemoryStream);
            ConstructorInfo ci = unmanagedMemoryStreamType.GetConstructor(new Type[] { pByteType, virtualMachine.TypeUniverse.GetBuiltInType(CorElementType.I8) });
            return virtualMachine.ExecuteMethod(ci, new CallArgs(null, new Slot[] { pByteSlot, lengthSlot }));
        }

        /// <summary>
        /// Wraps a slot holding the underlying integral value so it carries the given enum type.
        /// </summary>
        public static Slot GetSlotForEnum(ISlotFactory factory, Type enumType, Slot value)
        {
            return factory.GetSlotForEnum(enumType, value);
        }

        public static Slot GetSlotForType(ISlotFactory factory, Type type)
        {
            return factory.GetSlotForHostObject(type);
        }

        /// <summary>
        /// Same as GetPrimitiveSlotFromBytes but starts from an already decoded PrimitiveValue.
        /// </summary>
        internal static Slot GetSlotForPrimitive(ISlotFactory fac, PrimitiveValue pv) 
        {
            return fac.GetSlotForHostObject(pv.BoxedValue);
        }

        // Gets a slot for a literal field.  This can't be the result of a call to Type.InvokeMember so we have to 
        // process this directly.
        internal static Slot GetSlotForLiteralStaticField(ISlotFactory factory, FieldInfo fieldInfo)
        {
            // For an enum-typed field the raw constant is its underlying integral value, so it is
            // wrapped back into the enum type below. A null constant gets a null reference typed
            // as the field type, so the slot still knows its declared type.
            object constVal = fieldInfo.GetRawConstantValue();

            if (constVal == null)
            {
                return factory.CreateNullReference(fieldInfo.FieldType);
            }

            if (fieldInfo.FieldType.IsEnum)
            {
                Slot sunderlyingVal = factory.GetSlotForHostObject(constVal);
                return factory.GetSlotForEnum(fieldInfo.FieldType, sunderlyingVal);
            }
            return factory.GetSlotForHostObject(constVal);
        }

        public static int ParameterCount(MethodBase method)
        {
            return method.GetParameters().Length;
        }

        /// <summary>
        /// Copies each ParameterType in declaration order. A method with no parameters yields an
        /// empty array, which InvokeMethodViaReflection compares against the argument count.
        /// </summary>
        public static Type[] GetParameterTypes(MethodBase method)
        {
            ParameterInfo[] parms = method.GetParameters();
            int parmCount = parms.Length;
            Type[] parameterTypes = new Type[parms.Length];
            for (int i = 0; i < parmCount; ++i)
            {
                parameterTypes[i] = parms[i].ParameterType;
            }
            return parameterTypes;
        }

        /// <summary>
        /// typeof(MulticastDelegate) is a host type, not a metadata Type, so only its full name is
        /// used. The base chain is searched for a system-assembly type with that name.
        /// MulticastDelegate itself counts as a delegate, since the search starts at tx.
        /// </summary>
        public static bool IsDelegate(Type tx)
        {
            return HasBaseClass(tx, typeof(MulticastDelegate).FullName);
        }

        public static bool HasReturnValue(MethodBase method)
        {
            // Constructors are not MethodInfo instances and don't have return values
            MethodInfo mi = method as MethodInfo;
            // Compared against the built-in Void of the method's own type universe. A void method
            // and any constructor both give false.
            return mi != null && !IsBuiltInType(mi.ReturnType, CorElementType.Void);
        }

        /// <summary>
        /// Checks tx itself before its base types. The recursion ends when BaseType is null, which
        /// is reached after Object or on an interface.
        /// </summary>
        private static bool HasBaseClass(Type tx, string name)
        {
            if (IsMscorlib(tx) && tx.FullName.Equals(name))
            {
                return true;
            }

            Type tx2 = tx.BaseType;
            return tx2 != null && HasBaseClass(tx2, name);
        }

        /// <summary>
        /// Pointer types are judged by their element type, so int* counts when int does, while
        /// function pointers never count. Any other member counts when its module's assembly equals
        /// the system assembly of its type universe. A generic type must also have every generic
        /// argument counting, so List&lt;int&gt; qualifies but List&lt;MyType&gt; does not. Members
        /// that are not types are judged on their assembly alone.
        /// </summary>
        public static bool IsMscorlib(MemberInfo member)
        {
            Type tx = member as Type;
            if (tx != null && tx.IsPointer)
            {
                if (tx.IsFunctionPointer())
                {
                    return false;
                }
                else
                {
                    return IsMscorlib(tx.GetElementType());
                }
            }

            Assembly assembly = member.Module.Assembly;
            if (assembly.Equals(LmrPlumbing.GetTypeUniverseForAssembly(assembly).GetSystemAssembly()))
            {
                if (tx != null)
                {
                    if (tx.IsGenericType)
                    {
                        foreach (Type t in ((Type)tx).GetGenericArguments())
                        {
                            if (!IsMscorlib(t))
                            {
                                return false;
                            }
                        }
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes only one level of element type, so int[] is judged as int and int[][] as int[].
        /// A type passes if it is primitive or if its full name is in CorTypeMap. That name lookup
        /// involves no assembly check.
        /// </summary>
        public static bool IsBuiltInType(Type type)
        {
            if (type.HasElementType)
            {
                type = type.GetElementType();
            }

            return type.IsPrimitive || CorTypeMap.ContainsName(type.FullName);
        }

        /// <summary>
        /// Compares by identity with the built-in type of the universe that owns this type. A type
        /// from a different universe never matches.
        /// </summary>
        public static bool IsBuiltInType(Type type, CorElementType builtInType)
        {
            ITypeUniverse tu = LmrPlumbing.GetTypeUniverseForType(type);
            return type.Equals(tu.GetBuiltInType(builtInType));
        }

        // Compares the type objects, ignoring thier name
        public static bool IsKnownType(this Type type, KnownType knownType)
        {
            // GetKnownTypeNoThrow can return null when the universe cannot supply that known type.
            // This is reported as false rather than as an error.
            ITypeUniverse tu = LmrPlumbing.GetTypeUniverseForType(type);
            Type knownTypeObject = tu.GetKnownTypeNoThrow(knownType);
            if (knownTypeObject == null)
            {
                return false;
            }
            return type.Equals(knownTypeObject);
        }

        /// <summary>
        /// Removes one element level, looks the full name up in KnownTypeMap, then confirms by
        /// identity in the type's own universe. A user type that merely shares a known name fails
        /// the second step.
        /// </summary>
        public static bool IsKnownType(this Type type)
        {
            if (type.HasElementType)
            {
                type = type.GetElementType();
            }
            return IsKnownTypeName(type, type.FullName);
        }

        public static bool IsKnownTypeName(Type type, string fullName)
        {
            KnownType knownType;
            if (!KnownTypeMap.TryGetByName(fullName, out knownType))
            {
                return false;
            }
            return IsKnownType(type, knownType);
        }

        public static bool IsKnownOrBuiltInType(this Type type)
        {
            return IsBuiltInType(type) || IsKnownType(type);
        }

        /// <summary>
        /// Instance is left out of the flags, so only a static parameterless constructor can be
        /// found.
        /// </summary>
        public static ConstructorInfo TryGetStaticConstructor(Type declaringType)
        {
            // cctor's are not declared so we don't have to limit ourselves to that binding flag
            return declaringType.GetConstructor(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new Type[0], null);
        }

        /// <summary>
        /// Methods, static ones included, are not ConstructorInfo and so yield false.
        /// </summary>
        public static bool IsStaticConstructor(this MethodBase method)
        {
            ConstructorInfo ctor = method as ConstructorInfo;
            return ctor != null && ctor.IsStatic;
        }

        public static bool IsPrimitive(CorElementType type)
        {
            return PrimitiveImpl.IsValidPrimitiveType(type);
        }

        internal static bool IsInteger(PrimitiveType type)
        {
            switch (type)
            {
                default: return false;

                case PrimitiveType.Bool:
                case PrimitiveType.Char:
                case PrimitiveType.I1:
                case PrimitiveType.U1:
                case PrimitiveType.I2:
                case PrimitiveType.U2:
                case PrimitiveType.I4:
                case PrimitiveType.U4:
                case PrimitiveType.I8:
                case PrimitiveType.U8:
                case PrimitiveType.I:
                case PrimitiveType.U:
                    return true;
            }
        }

        /// <summary>
        /// The result is a plain numeric cast from PrimitiveType, so each PrimitiveType value must
        /// equal the CorElementType of the same name. A boxed value whose type maps to Invalid
        /// throws.
        /// </summary>
        public static CorElementType GetRawElementType(this object boxedValue)
        {
            PrimitiveType primType = PrimitiveImpl.GetPrimitiveTypeFromSystemType(boxedValue.GetType());
            if (primType == PrimitiveType.Invalid)
            {
                throw new InterpreterExecutionException("boxedValue must represent a boxed primitive");
            }
            return (CorElementType)primType;
        }

        /// <summary>
        /// An enum slot is first reduced to its underlying type, so it yields the bytes of its
        /// integral value. Any other non-primitive slot throws.
        /// </summary>
        public static byte[] GetBytesForPrimitiveSlot(this Slot slot)
        {
            Type typex = slot.GetTypeX();
            if (typex.IsEnum)
            {
                typex = GetUnderlyingEnumType(typex);
            }

            if (PrimitiveImpl.GetPrimitiveTypeFromTypeX(typex) != PrimitiveType.Invalid)
            {
                return PrimitiveImpl.GetBytes(SlotDecoder.GetAsPrimitive(slot));
            }
            throw new InterpreterExecutionException("Slot must represent a primitive value");
        }

        public static int GetPrimitiveTypeSize(CorElementType type)  
        {
            return PrimitiveImpl.GetSize(type);
        }

        /// <summary>
        /// Returns the type of the first field from GetFields() with default flags, meaning public
        /// instance and static fields. Callers use it on enum types to get the integral type that
        /// GetBytesForPrimitiveSlot reads.
        /// </summary>
        public static Type GetUnderlyingEnumType(Type enumType)
        {
            return  enumType.GetFields()[0].FieldType;
        }

        /// <summary>
        /// The order of the tests matters. Primitive kinds come first, then arrays: a rank-1 array
        /// gives SZArray and any higher rank gives Array, so int[,] is Array. By-refs and pointers
        /// follow. Only system-assembly types are then tried by name in CorTypeMap, so a user class
        /// named like a built-in type is not caught. What remains is ValueType for structs and
        /// Class for everything else.
        /// </summary>
        public static CorElementType GetRawElementType(this Type type)
        {
            PrimitiveType primitive = PrimitiveImpl.GetPrimitiveTypeFromTypeX(type);
            if (primitive != PrimitiveType.Invalid)
            {
                return (CorElementType)primitive;
            }
            if (type.IsArray)
            {
                if (type.GetArrayRank() == 1)
                {
                    return CorElementType.SZArray;
                }
                return CorElementType.Array;
            }
            if (type.IsByRef)
            {
                return CorElementType.ByRef;
            }
            if (type.IsPointer)
            {
                return CorElementType.Ptr;
            }
            // Built-in types in mscorlib can be distinguished by their name
            CorElementType result;
            if (IsMscorlib(type))
            {
                if (CorTypeMap.TryGetByName(type.FullName, out result))
                {
                    return result;
                }
            }
            if (type.IsValueType)
            {
                return CorElementType.ValueType;
            }
            // Everything else is a class
            return CorElementType.Class;
        }

        public static Type GetTypeXFromHostType(ITypeUniverse universe, System.Type type)
        {
            // Reflection types of the metadata library itself are mapped to the
            // corresponding types of the target process.
            System.Reflection.Assembly runtimeMetadataAssembly = typeof(Type).GetTypeInfo().Assembly;
            // Host reflection classes from the metadata library's own assembly have no counterpart
            // found by name, so they use the fixed table below. Any type from that assembly
            // missing from the table throws. All other host types are tried by full name three
            // ways, in order: as a built-in element type via CorTypeMap, then as a known type, and
            // finally in the target's system assembly. For example, a host System.Int32 resolves
            // through CorTypeMap to the target's built-in I4.
            if (type.GetTypeInfo().Assembly.Equals(runtimeMetadataAssembly))
            {
                if (type == typeof(FieldInfo))
                {
                    return universe.GetKnownType(KnownType.System_Reflection_FieldInfo);
                }

                if (type == typeof(PropertyInfo))
                {
                    return universe.GetKnownType(KnownType.System_Reflection_PropertyInfo);
                }

                if (type == typeof(ConstructorInfo))
                {
                    return universe.GetKnownType(KnownType.System_Reflection_ConstructorInfo);
                }

                if (type == typeof(ParameterInfo))
                {
                    return universe.GetKnownType(KnownType.System_Reflection_ParameterInfo);
                }

                // The metadata Type class is the one entry in this table that maps to a built-in
                // element type rather than a known type.
                if (type == typeof(Type))
                {
                    return universe.GetBuiltInType(CorElementType.Type);
                }

                if (type == typeof(MethodInfo))
                {
                    return universe.GetKnownType(KnownType.System_Reflection_MethodInfo);
                }

                if (type == typeof(MethodBase))
                {
                    return universe.GetKnownType(KnownType.System_Reflection_MethodBase);
                }

                if (type == typeof(MemberInfo))
                {
                    return universe.GetKnownType(KnownType.System_Reflection_MemberInfo);
                }

                if (type == typeof(Module))
                {
                    return universe.GetKnownType(KnownType.System_Reflection_Module);
                }

                if (type == typeof(AssemblyName))
                {
                    return universe.GetKnownType(KnownType.System_Reflection_AssemblyName);
                }

                if (type == typeof(Assembly))
                {
                    return universe.GetKnownType(KnownType.System_Reflection_Assembly);
                }

                // TypeCode here is the alias from the using directives, so this matches the
                // metadata library's TypeCode, not System.TypeCode.
                if (type == typeof(TypeCode))
                {
                    return universe.GetKnownType(KnownType.System_TypeCode);
                }

                if (type == typeof(BindingFlags))
                {
                    return universe.GetKnownType(KnownType.System_Reflection_BindingFlags);
                }

                if (type == typeof(ExceptionHandlingClauseOptions))
                {
                    return universe.GetKnownType(KnownType.System_Reflection_ExceptionHandlingClauseOptions);
                }

                if (type == typeof(MemberTypes))
                {
                    return universe.GetKnownType(KnownType.System_Reflection_MemberTypes);
                }

                if (type == typeof(ParameterModifier))
                {
                    return universe.GetKnownType(KnownType.System_Reflection_ParameterModifier);
                }

                if (type == typeof(PortableExecutableKinds))
                {
                    return universe.GetKnownType(KnownType.System_Reflection_PortableExecutableKinds);
                }

                if (type == typeof(AssemblyContentType))
                {
                    return universe.GetKnownType(KnownType.System_Reflection_AssemblyContentType);
                }

                throw new UnsupportedInterpreterOperationException(
                    string.Format("Internal reflection type {0} cannot be converted to a type from the target process", type));

            }

            CorElementType clrpt;

            if (CorTypeMap.TryGetByName(type.FullName, out clrpt))
            {
                return universe.GetBuiltInType(clrpt);
            }

            KnownType knownType;
            if (KnownTypeMap.TryGetByName(type.FullName, out knownType))
            {
                // GetKnownTypeNoThrow may return null when the target universe lacks that known
                // type. The null is returned as is, without falling back to the system-assembly
                // lookup.
                Type targetResult = universe.GetKnownTypeNoThrow(knownType);
                return targetResult;
            }

            // Last resort: look up the same full name directly in the target's system assembly.
            return universe.GetSystemAssembly().GetType(type.FullName);
        }

        /// <summary>
        /// Builds a throwaway VirtualMachine for a host. GetValueOfNullableSlot disposes it through
        /// a using block once the nullable has been read.
        /// </summary>
        internal static VirtualMachine CreateDummyVM(IHost host) 
        {
            return new VirtualMachine(host);
        }

        public static byte[] GetBytesForPrimitiveValue(object boxedValue)
        {
            return PrimitiveImpl.GetBytes(new PrimitiveValue(boxedValue));
        }

        /// <summary>
        /// Follows the two reflection overloads by argument count. One argument is read as the
        /// inherit flag, with no filter. Two arguments are read as a filter type followed by the
        /// inherit flag.
        /// </summary>
        internal static Slot GetCustomAttributesAsArraySlot(VirtualMachine vm, MemberInfo member, CallArgs args)
        {
            switch (args.Args.Length)
            {
                case 1:
                    return GetCustomAttributesAsArraySlot(vm, member, null, SlotDecoder.GetAsBoolean(args.Args[0]));
                case 2:
                    return GetCustomAttributesAsArraySlot(vm, member, SlotDecoder.GetAsType(args.Args[0]), SlotDecoder.GetAsBoolean(args.Args[1]));
                default:
                    Assert.Verify(false, "Unsupported overload");
                    return null;
            }
        }

        /// <summary>
        /// Same argument dispatch as the MemberInfo version, but the attributes come from an
        /// assembly.
        /// </summary>
        internal static Slot GetCustomAttributesAsArraySlot(VirtualMachine vm, Assembly assembly, CallArgs args)
        {
            switch (args.Args.Length)
            {
                case 1:
                    return GetCustomAttributesAsArraySlot(vm, assembly, null, SlotDecoder.GetAsBoolean(args.Args[0]));
                case 2:
                    return GetCustomAttributesAsArraySlot(vm, assembly, SlotDecoder.GetAsType(args.Args[0]), SlotDecoder.GetAsBoolean(args.Args[1]));
                default:
                    Assert.Verify(false, "Unsupported overload");
                    return null;
            }
        }

        /// <summary>
        /// An attribute matches when there is no filter or when the filter type is assignable from
        /// the declaring type of the attribute's constructor, which is the attribute class itself.
        /// It returns at the first match without running any constructor.
        /// </summary>
        public static bool IsCustomAttributeDefined(MemberInfo member, Type filterType, bool inherit)
        {
            IList<CustomAttributeData> data = member.GetCustomAttributesData();
            for (int i = 0; i < data.Count; ++i)
            {
                if (filterType == null || filterType.IsAssignableFrom(((MemberInfo)data[i].Constructor).DeclaringType))
                {
                    return true;
                }
            }
            return false;
        }

        // Given a function name, the function name of the custom attribute, and a bool indicating whether or not
        // the attribute should be inherited, returns a managed array of custom attributes (as slots).  
        //
        // This required building a mini-interpreter to create the custom attribute objects since their constructors 
        // can execute user code in theory.  Never mind the constant pool crawling required to get the argument values 
        // for each attribute.  Strange, but true!
        internal static Slot GetCustomAttributesAsArraySlot(VirtualMachine vm, MemberInfo member, Type tFilter, bool fInherit)
        {
            // Reads only the raw attribute records. All construction happens in the shared builder
            // below.
            IList<CustomAttributeData> data = member.GetCustomAttributesData();
            return GetCustomAttributesAsArraySlot(vm, data, tFilter);  
        }

        internal static Slot GetCustomAttributesAsArraySlot(VirtualMachine vm, Assembly assembly, Type tFilter, bool fInherit)
        {
            IList<CustomAttributeData> data = assembly.GetCustomAttributesData();
            return GetCustomAttributesAsArraySlot(vm, data, tFilter);
        }

        /// <summary>
        /// Each attribute record that passes the filter is turned into a live object in four steps.
        /// Positional arguments are converted to slots. The constructor runs with no this, and its
        /// returned instance is kept. Named arguments are then applied to that instance, through
        /// fields directly or through property setters. The kept instances are copied into an
        /// object array sized to how many survived. For example, with filter A and records A("x")
        /// and B, only A's constructor runs and a one-element array is returned.
        /// </summary>
        private static Slot GetCustomAttributesAsArraySlot(VirtualMachine vm, IList<CustomAttributeData> data, Type tFilter)
        {
            // The result array's element type is the built-in Object, not Attribute, so any
            // constructed instance can be stored.
            Type tAttribute = vm.TypeUniverse.GetBuiltInType(CorElementType.Object);
            List<Slot> attributes = new List<Slot>(data.Count);  // Some maybe filtered, but we at least have an upper bound on size now.
            for (int i = 0; i < data.Count; ++i)
            {
                if (tFilter == null || tFilter.IsAssignableFrom(((MemberInfo)data[i].Constructor).DeclaringType))
                {
                    Slot[] args = new Slot[data[i].ConstructorArguments.Count];
                    for (int a = 0; a < args.Length; ++a)
                    {
                        Type argType = data[i].ConstructorArguments[a].ArgumentType;
                        object argValue = data[i].ConstructorArguments[a].Value;
                        Slot argAsSlot = GetSlotForObject(vm.SlotFactory, argValue);
                        // Reflection reports enum arguments as their underlying integral value, so
                        // they are wrapped back into the enum type to match the constructor's
                        // parameter.
                        if (argType.IsEnum)
                        {
                            argAsSlot = GetSlotForEnum(vm.SlotFactory, argType, argAsSlot);
                        }
                        args[a] = argAsSlot;
                    }
                    // No this is passed, so ExecuteMethod itself creates and returns the attribute
                    // instance used below.
                    Slot attribute = vm.ExecuteMethod(data[i].Constructor, new CallArgs(null, args));

                    // all attribute arguments (ConstructorArguments, NamedArguments) point to metadata blobls
                    // into the image of an assembly with a particular lifetime. A detach event that operates on the 
                    // VirtualMachine's rundown has the potential to throw those blobs away.  Since we appoximate
                    // a caching model based on the panic-only model for the debugger, we shouldn't have to worry about
                    // this too much.  We could maintain a reference to all assemblies from which we've seen custom attributes
                    // but that's a lot of memory to manage for little results.
                    foreach (CustomAttributeNamedArgument namedArg in data[i].NamedArguments)
                    {
                        Slot namedArgAsSlot = GetSlotForObject(vm.SlotFactory, namedArg.TypedValue.Value);
                        if (namedArg.TypedValue.ArgumentType.IsEnum)
                        {
                            namedArgAsSlot = GetSlotForEnum(vm.SlotFactory, namedArg.TypedValue.ArgumentType, namedArgAsSlot);
                        }

                        // A named field is written straight into the instance. A named property is
                        // set by running its setter in the interpreter, so any code in the setter
                        // runs as well.
                        FieldInfo tfield = namedArg.MemberInfo as FieldInfo;
                        if (tfield != null)
                        {
                            attribute.SetField(namedArgAsSlot, tfield);
                        }
                        else
                        {
                            PropertyInfo tprop = namedArg.MemberInfo as PropertyInfo;
                            if (tprop != null)
                            {
                                // Passing true to GetSetMethod also returns non-public setters.
                                MethodInfo setterInfo = tprop.GetSetMethod(true);
                                Assert.Verify(setterInfo != null, "Property should have a setter method");
                                vm.ExecuteMethod(setterInfo, new CallArgs(attribute, new Slot[] { namedArgAsSlot }));
                            }
                            else
                            {
                                Assert.Verify(false, "MemberInfo not a field or property");
                            }
                        }
                    }
                    attributes.Add(attribute);
                }
            }

            // Copied into a fixed-size target array only after filtering, so the array length
            // equals the number of attributes actually built.
            Slot sAttributes = GetSlotForArray(vm.SlotFactory, tAttribute, attributes.Count);
            for (int i = 0; i < attributes.Count; ++i)
            {
                sAttributes.StoreElement(i, attributes[i]);
            }

            return sAttributes;
        }

        internal static void GetBytesFromValueType(this Slot sValueType, byte[] bytes, int arrayOffset, int length)
        {
            // Writes the value's bytes into the buffer starting at arrayOffset. Primitive, enum
            // and pointer slots copy length bytes in one step. Structs are walked over all their
            // instance fields, base types included, and each field is written at its layout offset
            // plus arrayOffset. For example, a struct {int a; long b;} with layout offsets 0 and
            // 8, written at arrayOffset 16, puts a at bytes 16 to 19 and b at bytes 24 to 31.
            Type tValueType = sValueType.GetTypeX();
            if (tValueType.IsPrimitive || tValueType.IsEnum || tValueType.IsPointer)
            {
                sValueType.GetBytes(bytes, arrayOffset, 0, length);
                return;
            }
            IObjectLayout layout = sValueType.GetObjectLayout();
            foreach (FieldInfo fieldxi in GetAllInstanceFields(tValueType))
            {
                Type fieldType = fieldxi.FieldType;
                int fieldOffset = layout.GetFieldOffset(fieldxi);
                // A primitive field is copied byte for byte from its own encoding, using that
                // encoding's length.
                if (fieldType.IsPrimitive)
                {
                    byte[] fieldBytes = SlotDecoder.GetBytes(sValueType.GetField(fieldxi));
                    try
                    {
                        Array.Copy(fieldBytes, 0, bytes,
                          fieldOffset + arrayOffset, fieldBytes.Length);
                    }
                    catch (Exception) { throw; }
                }
                else
                {
                    Slot fieldSlot = sValueType.GetField(fieldxi);
                    // A nested struct recurses with its absolute position and its own size, so its
                    // fields land relative to where the field sits in the outer buffer.
                    if (fieldType.IsValueType)
                    {
                        GetBytesFromValueType(fieldSlot, bytes, fieldOffset + arrayOffset, SlotDecoder.GetSize(fieldSlot));
                    }
                    else if (fieldSlot.IsNull())
                    {
                        // A null reference is written as IntPtr.Size zero bytes. A non-null object
                        // reference cannot be flattened and throws below.
                        for (int i = 0; i < IntPtr.Size; i++)
                        {
                            bytes[fieldOffset + arrayOffset + i] = 0;
                        }
                    }
                    else if (fieldSlot.GetTypeX().IsPointer)
                    {
                        // A pointer field is written as IntPtr.Size bytes of its address value.
                        Array.Copy(BitConverter.GetBytes(SlotDecoder.GetAsPointer(fieldSlot)), 0,
                          bytes, fieldOffset + arrayOffset, IntPtr.Size);
                    }
                    else
                    {
                        throw new AssertedInterpreterExecutionException("Can't get the bytes for a non-null object reference");
                    }
                }
            }
        }

        // Gather FieldInfos for the instance fields of this type and its base types
        public static IList<FieldInfo> GetAllInstanceFields(Type type, bool declaredOnly = true, bool considerTransparentProxy = false)
        {
            // Walks from the type up its base chain, collecting the derived type's fields before
            // its base types' fields. The walk stops before System.ValueType, so a struct yields
            // only its own fields and nothing from ValueType or Object. When asked, it also stops
            // at the transparent-proxy type. With declaredOnly false, each level's GetFields call
            // also returns members that level inherits.
            List<FieldInfo> fields = new List<FieldInfo>();
            for (Type current = type; current != null; current = current.BaseType)
            {
                if (considerTransparentProxy && IsKnownType(current, KnownType.System_Runtime_Remoting_Proxies___TransparentProxy))
                {
                    // a transparent proxy's fields are the proxy's own, not those of the object it stands for
                    break;
                }
                if (IsBuiltInType(current, CorElementType.ValueType))
                {
                    // stop looping when we get to types the interpreter has no knowledge of
                    break;
                }
                BindingFlags bFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                if (declaredOnly)
                {
                    bFlags |= BindingFlags.DeclaredOnly;
                }
                FieldInfo[] fs = current.GetFields(bFlags);
                fields.AddRange(fs);
            }
            return fields;
        }

        public static System.Reflection.FieldInfo GetRealTypeField(this System.Type type, string name)
        {
            // Climbs the base chain by hand because GetField with Instance and NonPublic does not
            // return private fields declared on base types. The nearest match wins, and a name
            // found on no level throws.
            for (;type != null; type = type.BaseType)
            {
                System.Reflection.FieldInfo info = type.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);

                if (info != null)
                    return info;
            }
            throw new Exception("The type doedn't contain specified field.");
        }

        // Gather FieldInfos for all static fields
        public static IList<FieldInfo> GetAllStaticFields(Type type)
        {
            // DeclaredOnly is set at every level, so each static field is gathered once, from the
            // type that declares it, walking all the way up to Object.
            List<FieldInfo> fields = new List<FieldInfo>();
            for (Type current = type; current != null; current = current.BaseType)
            {
                FieldInfo[] fs = current.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
                fields.AddRange(fs);
            }
            return fields;
        }

        public static void CopyFromHostToSlotObject(ISlotFactory factory, Slot slot, object srcObj)
        {
            // Every instance field of the slot's target type, inherited ones included, is paired
            // with a host field of the same name. The host field may be anywhere in srcObj's type
            // chain. Its value is read by reflection, converted with GetSlotForObject and stored.
            // Matching is by name only, so a target field with no host counterpart makes
            // GetRealTypeField throw. srcObj must not be null, since GetType is called on it.
            Type dstType = slot.GetTypeX();
            System.Type srcType = srcObj.GetType();
            IList<FieldInfo> fields = Utility.GetAllInstanceFields(dstType, declaredOnly: false);
            foreach (FieldInfo field in fields)
            {
                slot.SetField(
                    Utility.GetSlotForObject(factory, srcType.GetRealTypeField(field.Name).GetValue(srcObj)),
                    field);
            }
        }

        /// <summary>
        /// Looks for a parameterless instance constructor of any visibility. The null check in
        /// InstantiateTypeWithDefaultConstructor shows it can come back null.
        /// </summary>
        internal static ConstructorInfo GetDefaultConstructor(Type type)
        {
            return type.GetConstructor(
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null,
                new Type[0], 
                (ParameterModifier[])null
                );
        }

        internal static Slot InstantiateTypeWithDefaultConstructor(VirtualMachine vm, Type type, bool fAllowNonPublic)
        {
            // If it's a value type, return the default value always
            if (type.IsValueType)
            {
                // Value types never run a constructor here; a default-valued slot is returned.
                return VirtualMachine.GetDefaultValueForType(type, vm.SlotFactory); 
            }

            // If it's a reference type, we need to call the constructor.
            
            // Find the constructor to run
            ConstructorInfo ctor = GetDefaultConstructor(type);
            // A missing constructor, or a non-public one when fAllowNonPublic is false, is raised
            // as the target's MissingMethodException rather than a host exception.
            if (ctor == null || (!fAllowNonPublic && !ctor.IsPublic))
            {
                throw vm.GetBuiltInSystemException(KnownType.System_MissingMethodException, null, null);
            }

            // CallArgs is built with no this or arguments set, so the instance is whatever
            // ExecuteMethod returns.
            CallArgs callArgs = new CallArgs();
            return vm.ExecuteMethod(ctor, callArgs);
        }

        // Invokes the specified method with the given parameters *as though* it was being invoked via Type.InvokeMember().
        // This involves checking certain things that the method will take care of for us like conversion.   Additionally,
        // there is policy that is observed for invocation via Type.InvokeMember that gets observed here.  Note that
        // Type.InvokeMember with BindingFlags.InvokeMethod must be a method.
        internal static Slot InvokeMethodViaReflection(VirtualMachine vm, MethodBase method, Slot sThis, Slot sArgArray)
        {
            // A null target argument array means a call with no arguments. Otherwise the elements
            // are read out in index order.
            Slot[] args = new Slot[sArgArray.IsNull() ? 0 : sArgArray.GetArrayLength()];
            for (int i = 0; i < args.Length; i++)
            {
                args[i] = sArgArray.GetElement(i);
            }
            return InvokeMethodViaReflection(vm, method, sThis, args);
        }

        internal static Slot InvokeMethodViaReflection(VirtualMachine vm, MethodBase method, Slot sThis, Slot[] args)
        {
            // Checks run in a fixed order, each raising a different target exception. Open
            // generics raise InvalidOperationException. A wrong this raises TargetException. A
            // wrong argument count raises TargetParameterCountException. A wrong argument type
            // raises ArgumentException, reported with its index.
            if (method.DeclaringType.ContainsGenericParameters || method.ContainsGenericParameters)
            {
                throw vm.GetBuiltInSystemException(KnownType.System_InvalidOperationException, "Can't invoke method with uninstantiated generic parameters", null);
            }

            if (!method.IsStatic)
            {
                if (sThis.IsNull())
                {
                    throw vm.GetBuiltInSystemException(KnownType.System_Reflection_TargetException, "'this' shouldn't be null when invoking non-static method", null);
                }

                // A non-null this must also pass Stuff.IsInst against the method's declaring type.
                if (!Stuff.IsInst(sThis, method.DeclaringType, doNotLog: false))
                {
                    throw vm.GetBuiltInSystemException(KnownType.System_Reflection_TargetException, "'this' parameter not instance of type", null);
                }
            }
            else
            {
                // A static method must receive a null this. A non-null one throws instead of being
                // ignored.
                if (!sThis.IsNull())
                {
                    throw vm.GetBuiltInSystemException(KnownType.System_Reflection_TargetException, "'this' should be null when invoking static method", null);
                }
            }

            Type[] parms = GetParameterTypes(method);
            if (parms.Length != args.Length)
            {
                throw vm.GetBuiltInSystemException(KnownType.System_Reflection_TargetParameterCountException, "Number of call arguments must match method", null);
            }

            Slot[] methodParms = new Slot[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                // Every argument must pass Stuff.IsInst against its parameter type before any
                // unboxing happens.
                if (!Stuff.IsInst(args[i], parms[i], doNotLog: false))
                {
                    throw vm.GetBuiltInSystemException(KnownType.System_ArgumentException, "Parameter " + i + " is not of the correct argument type", null);
                }

                if (parms[i].IsValueType)
                {
                    // Value types require a dereference since we're actually just storing a pointer to
                    // one/box but the callee contract requires that it receive an underlying value type *not* a fake by-ref/out
                    methodParms[i] = args[i].GetUnboxValue();
                }
                else
                {
                    methodParms[i] = args[i];
                }
            }
            // A null this slot becomes a C# null in CallArgs, which is how static calls are made
            // elsewhere in this class.
            CallArgs cargs = new CallArgs(sThis.IsNull() ? null : sThis, methodParms);

            Slot returnval;
            try
            {
                returnval = vm.ExecuteMethod(method, cargs);
            }
            catch (InterpreterException e)
            {
                // Any interpreter exception thrown by the callee is wrapped in the target's
                // TargetInvocationException, and the original exception slot is passed along to
                // it.
                throw vm.GetBuiltInSystemException(KnownType.System_Reflection_TargetInvocationException, null, e.ExceptionSlot);
            }

            // Null results, null slots, reference values and values that are already boxed all
            // pass through unchanged. Only an unboxed value-type result is boxed.
            if (returnval != null && !returnval.IsNull() && returnval.GetTypeX().IsValueType && !returnval.IsBox)
            {
                // This means that the method's supposed to return (and be boxed as) a value type from actual reflection 
                // but it's not a box in the interpreter so box this now.
                returnval = Box(vm, returnval);
            }

            return returnval;
        }

        internal static bool IsNullable(Slot s)
        {
            // Checks the slot's own metadata type.
            return IsNullable(s.GetTypeX());
        }

        /// <summary>
        /// Non-generic types are rejected first. Both Nullable&lt;T&gt; itself and any constructed
        /// Nullable&lt;X&gt; then match, through their shared generic definition.
        /// </summary>
        internal static bool IsNullable(Type t)
        {
            if (!t.IsGenericType)
            {
                return false;
            }
            return IsKnownType(t.GetGenericTypeDefinition(), KnownType.System_Nullable_T);
        }

        internal static bool NullableHasValue(Slot s)
        {
            // Reads the private hasValue field directly and does not run the HasValue getter as
            // GetValueOfNullableSlotHelper does. A nullable type without a field of that exact
            // name makes it throw.
            FieldInfo fi = s.GetTypeX().GetField("hasValue", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (fi == null)
            {
                throw new AssertedInterpreterExecutionException("Why could we not find the \"hasValue\" field?");
            }

            return SlotDecoder.GetAsBoolean(s.GetField(fi));
        }

        public static Slot Box(VirtualMachine vm, Slot slot)
        {
            // Boxes to the slot's own type.
            return Box(vm, slot, slot.GetTypeX());
        }

        internal static Slot Box(VirtualMachine vm, Slot slot, Type type)
        {
            // Reference-typed slots and null slots are returned unchanged; only non-null value
            // types go on to be boxed.
            if (!slot.IsValueType || slot.IsNull())
            {
                return slot;
            }

            // When we're constructing a nullable instance we need special handling.  In most (maybe all?) cases we'll actually
            // still box the non-nullable value type, it just won't be the thing the user asked for.  The caller needs a boxed
            // instance of the type, not an actual nullable type.  Ugh.  This isn't very clean at all and I feel bad for those
            // that have to maintain it, but this is the decision that appears to make the most sense.
            Slot tslot = GetValueOfNullableSlot(vm, slot); 
            // A null return means the slot was not a Nullable. A null slot means the Nullable had
            // no value, so the result is a null reference rather than a box, as with CLR boxing of
            // Nullable<T>.
            if (tslot != null)
            {
                // If the returned nullable slot is in fact null we're done, return it
                if (tslot.IsNull())
                {
                    return tslot; 
                }
                // Otherwise, box the value within the nullable and be done!
                slot = tslot;
            }

            // Note that the passed type is the unboxed value even though the slot might already be boxed
            slot = VirtualMachine.TryAutoMarshalInternal(slot, type);
            // The slot is converted toward the requested type by TryAutoMarshalInternal first, and
            // only then boxed by its own factory.
            return slot.SlotFactory.CreateBox(slot);
        }

        private static Slot GetValueOfNullableSlot(VirtualMachine vm, Slot s)
        {
            // A C# null return means the slot is not a Nullable. For a Nullable the result is
            // either the inner value or a null slot. When no VM is given, a temporary one is built
            // from the slot's host and disposed as soon as the value has been read.
            if (IsNullable(s))
            {
                if (vm == null)
                {
                    using (VirtualMachine newvm = CreateDummyVM(s.Host))
                    {
                        return GetValueOfNullableSlotHelper(newvm, s);
                    }
                }
                else
                {
                    return GetValueOfNullableSlotHelper(vm, s);
                }
            }
            return null;
        }

        private static Slot GetValueOfNullableSlotHelper(VirtualMachine vm, Slot s)
        {
            Type ti = s.GetTypeX();
            // HasValue and then Value are run as getters inside the interpreter, with the nullable
            // slot as this. Value is only read when HasValue is true.
            MethodInfo mi_hasvalue = ti.GetProperty("HasValue").GetGetMethod();

            if (SlotDecoder.GetAsBoolean(vm.ExecuteMethod(mi_hasvalue, new CallArgs(s, new Slot[0]))))
            {
                MethodInfo mi_value = ti.GetProperty("Value").GetGetMethod();
                return vm.ExecuteMethod(mi_value, new CallArgs(s, new Slot[0]));
            }

            return GetSlotForNull(vm.SlotFactory);
        }

        // .Net's Object.Equals doesn't provide special support for comparing null values to null values,
        // so this helper does.   It's necessary to support serialization of custom attributes which can
        // have constructor arguments that are null.
        internal static bool IsEqual(Object o1, Object o2)
        {
            if (o1 == null)
            {
                return o2 == null;
            }
            if (o2 == null)
            {
                return false;
            }
            return o1.Equals(o2);
        }

        // 0 is the this pointer for instance methods
        // all other values are args to the function
        internal static Type GetArgType(MethodBase method, int argIdx)
        {
            // For an instance method M(int a, string b), index 0 gives the declaring type, 1 gives
            // int and 2 gives string. For a static M, index 0 gives int.
            if (!method.IsStatic)
            {
                if (argIdx == 0)
                {
                    // This pointer
                    return method.DeclaringType;
                }
                argIdx--; // This
            }

            return method.GetParameters()[argIdx].ParameterType;
        }


        /// <summary>
        /// Builds the form "ReturnType Declaring.Type.Name&lt;args&gt;(ParamType name, ...)".
        /// Return and parameter types never carry a module prefix; the declaring type does when
        /// includeModule is set. For example, an instance method Foo(int x) on N.C returning string
        /// becomes "string N.C.Foo(int x)". A generic method definition prints empty angle
        /// brackets, while an instantiated one lists its arguments.
        /// </summary>
        public static string FormatMemberName(MemberInfo member, bool includeModule = false)
        {
            // The builder comes from a shared pool, so it must be released on every path once the
            // string has been taken.
            StringBuilder nameBuilder = StringBuilderPool.Get();

            Type definingType = member.DeclaringType;

            MethodInfo method = member as MethodInfo;
            if (method != null)
            {
                AppendTypeName(method.ReturnType, includeModule: false, nameBuilder: nameBuilder);
                nameBuilder.Append(' ');
            }

            if (member.DeclaringType != null)
            {
                AppendTypeName(member.DeclaringType, includeModule, nameBuilder);
                nameBuilder.Append('.');
            }
            nameBuilder.Append(member.Name);

            // Generic methods names need to have their parameters added
            if (method != null && method.IsGenericMethod)
            {
                nameBuilder.Append('<');
                if (!method.IsGenericMethodDefinition)
                {
                    AppendTypeList(definingType, method.GetGenericArguments(), nameBuilder);
                }
                nameBuilder.Append('>');
            }

            // Constructors get a parameter list too, since they are MethodBase. Fields and
            // properties get none.
            MethodBase methodBase = member as MethodBase;
            if (methodBase != null)
            {
                ParameterInfo[] parameters = methodBase.GetParameters();

                // parameters are never null
                nameBuilder.Append('(');
                for (int i = 0; i < parameters.Length; i++)
                {
                    if (i != 0)
                    {
                        nameBuilder.Append(", ");
                    }

                    AppendTypeName(parameters[i].ParameterType, includeModule: false, nameBuilder: nameBuilder);
                    // A parameter with no name is printed as its type alone.
                    if (parameters[i].Name != null)
                    {
                        nameBuilder.Append(' ');
                        nameBuilder.Append(parameters[i].Name);
                    }
                }
                nameBuilder.Append(')');
            }

            string resultName = nameBuilder.ToString();
            
            // The string is taken before the release so the pooled builder can be reused
            // afterwards.
            StringBuilderPool.Release(ref nameBuilder);
            
            return resultName;
        }

        public static string FormatTypeName(Type type, bool includeModule)
        {
            // Same pooled-builder pattern as FormatMemberName, here for a single type name.
            StringBuilder nameBuilder = StringBuilderPool.Get();

            AppendTypeName(type, includeModule, nameBuilder);

            string resultName = nameBuilder.ToString();

            StringBuilderPool.Release(ref nameBuilder);

            return resultName;
        }

        // Name is used for error reporting. Formats the name of any type x as it would be written in source.
        private static void AppendTypeName(Type type, bool includeModule, StringBuilder nameBuilder)
        {
            // A type with an element type prints that element type followed by a suffix. Arrays
            // get '[', one comma per extra dimension and ']', so int[,] prints "int[,]". Pointers
            // get '*', and by-refs get '&', so a by-ref to int[] prints "int[]&".
            if (type.HasElementType)
            {
                AppendTypeName(type.GetElementType(), includeModule, nameBuilder);
                if (type.IsArray)
                {
                    nameBuilder.Append('[');
                    for (int i = 1; i < type.GetArrayRank(); ++i)
                    {
                        nameBuilder.Append(',');
                    }
                    nameBuilder.Append(']');
                    return;
                }
                if (type.IsPointer)
                {
                    nameBuilder.Append('*');
                    return;
                }
                if (type.IsByRef)
                {
                    nameBuilder.Append('&');
                }
                return;
            }

            // Only the kinds listed below print a C# keyword. Others, such as U4, fall through and
            // print their qualified name, so uint appears as "System.UInt32".
            CorElementType corType = GetRawElementType(type);
            switch (corType)
            {
                case CorElementType.Boolean:
                    nameBuilder.Append("bool");
                    return;
                case CorElementType.U1:
                    nameBuilder.Append("byte");
                    return;
                case CorElementType.Char:
                    nameBuilder.Append("char");
                    return;
                case CorElementType.R8:
                    nameBuilder.Append("double");
                    return;
                case CorElementType.R4:
                    nameBuilder.Append("float");
                    return;
                case CorElementType.I4:
                    nameBuilder.Append("int");
                    return;
                case CorElementType.I8:
                    nameBuilder.Append("long");
                    return;
                case CorElementType.Object:
                    nameBuilder.Append("object");
                    return;
                case CorElementType.I1:
                    nameBuilder.Append("sbyte");
                    return;
                case CorElementType.I2:
                    nameBuilder.Append("short");
                    return;
                case CorElementType.String:
                    nameBuilder.Append("string");
                    return;
                case CorElementType.U8:
                    nameBuilder.Append("ulong");
                    return;
                case CorElementType.U2:
                    nameBuilder.Append("ushort");
                    return;
                case CorElementType.Void:
                    nameBuilder.Append("void");
                    return;
            }

            // Display nested names: e.g., Outer.Inner
            bool hasModuleOrDeclaringType = false;
            // Nested types print the outer chain first, joined with '+', so Inner inside N.Outer
            // prints "N.Outer+Inner". Only the outermost type receives the module and namespace
            // prefix.
            Type declaringType = type.DeclaringType;
            if (declaringType != null)
            {
                AppendTypeName(declaringType, includeModule, nameBuilder);

                nameBuilder.Append('+');
                hasModuleOrDeclaringType = true;
            }
            if (!hasModuleOrDeclaringType)
            {
                // With includeModule set, the module name and '!' come before the namespace, as in
                // "Module!N.C".
                if (includeModule)
                {
                    nameBuilder.Append(type.Module.Name);
                    nameBuilder.Append('!');
                }
                if (!string.IsNullOrEmpty(type.Namespace))
                {
                    nameBuilder.Append(type.Namespace);
                    nameBuilder.Append('.');
                }
            }

            nameBuilder.Append(type.Name);

            // Generic arguments are listed only for constructed types. A generic type definition
            // prints empty angle brackets.
            if (type.IsGenericType)
            {
                nameBuilder.Append('<');
                if (!type.IsGenericTypeDefinition)
                {
                    AppendTypeList(type, type.GetGenericArguments(), nameBuilder);
                }
                nameBuilder.Append('>');
            }
        }

        private static void AppendTypeList(Type declaringType, Type[] list, StringBuilder builder)
        {
            // Writes the names separated by ", ". Each argument gets a module prefix only when it
            // lives in a different module from declaringType, so arguments from other modules
            // stand out.
            bool isFirst = true;
            foreach (var type in list)
            {
                if (isFirst)
                {
                    isFirst = false;
                }
                else
                {
                    builder.Append(", ");
                }
                bool includeModule = !declaringType.Module.Equals(type.Module);
                AppendTypeName(type, includeModule, builder);
            }
        }
    }
}
