/*
 * Converts interpreter slots into host values: primitives, strings, byte arrays, GUIDs, decimals,
 * cultures, reflection objects and whole object graphs. Most numeric readers go through
 * GetAsPrimitive, which unwraps boxes and enums, falls back to a raw read through GetBytes, and is
 * then narrowed with PrimitiveImpl.ConvertSafe. TryGetAsHostObject walks boxes and arrays
 * recursively, decodes core-library types by name and hands the rest to a CustomSlotMarshaler.
 * Reflection handles and objects share one routine that checks the slot's type before calling the
 * slot's own worker. Decimal and culture decoding run interpreted methods to read their state.
 */
using System;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Globalization;
using System.Runtime.Serialization;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    static class SlotDecoder
    {
        /// <summary>
        /// Pointers and byrefs take a host pointer, 4 or 8 bytes by IntPtr.Size; every other slot
        /// reports its object layout size, which GetBytes(slot) uses as the copy length.
        /// </summary>
        public static int GetSize(Slot slot)
        {
            if (slot.GetTypeX().IsPointer || slot.GetTypeX().IsByRef)
                return System.IntPtr.Size;
            else
                return slot.GetObjectLayout().ObjectSize;

        }
        /// <summary>
        /// The boxed primitive must already hold a byte, because an unboxing cast to byte does no
        /// numeric conversion and fails for any other boxed type.
        /// </summary>
        public static byte GetAsByte(Slot slot) => (byte)GetAsPrimitive(slot).BoxedValue;

        /// <summary>
        /// A null slot yields null rather than an error; a non-null slot of any type other than the
        /// built-in string type raises InterpreterExecutionException.
        /// </summary>
        public static string GetAsString(Slot slot)
        {
            if (slot.IsNull())
                return null;
            if (Utility.IsBuiltInType(slot.GetTypeX(), CorElementType.ELEMENT_TYPE_STRING))
                return slot.GetStringWorker();
            else
                throw new InterpreterExecutionException("Expecting a string");
        }
        /// <summary>
        /// Only one-dimensional arrays are accepted. The copy starts at element 0's address and
        /// bulk-loads lengths[0] bytes, so a 10-element array yields a 10-byte buffer.
        /// </summary>
        public static byte[] GetAsByteArray(Slot slot)
        {
            if (slot.IsNull())
                return null;
            var lengths = slot.GetDimensions();
            if (lengths.Length == 1)
            {
                var address = slot.GetElementAddress(0);
                byte[] buffer = new byte[lengths[0]];
                address.BulkLoadIndirect(0, buffer, 0, buffer.Length);
                return buffer;
            }
            else
                throw new InterpreterExecutionException("Expecting a byte[]");
        }
        /// <summary>
        /// Unlike the string and array readers, a null slot is an error here. The value's 16 raw
        /// bytes go to the Guid(byte[]) constructor, which reads them in Guid's own field layout.
        /// </summary>
        public static System.Guid GetAsGuid(Slot slot)
        {
            if (slot.GetTypeX().FullName != "System.Guid" || slot.IsNull())
                throw new InterpreterExecutionException("Expecting a System.Guid");
            byte[] data = new byte[16];
            slot.GetBytes(data, 0, 0, data.Length);
            return new System.Guid(data);
        }
        /// <summary>
        /// Tried in order: the slot's own primitive view, then the boxed value (recursively), then
        /// a raw byte read. Enums read as their underlying type and pointers or byrefs as native
        /// int, reading PrimitiveImpl.GetSize bytes of that primitive type.
        /// </summary>
        internal static PrimitiveValue GetAsPrimitive(Slot s)
        {
            PrimitiveValue val = s.GetAsPrimitive();
            if (val != null)
                return val;
            if (s.IsBox)
                return GetAsPrimitive(s.GetUnboxValue());
            Type t = s.GetTypeX();
            if (t.IsEnum)
                t = Utility.GetUnderlyingEnumType(t);
            var type = (t.IsPointer || t.IsByRef) ? PrimitiveType.I : PrimitiveImpl.GetPrimitiveTypeFromTypeX(t);
            return PrimitiveImpl.GetValueFromBytes(type, GetBytes(s, PrimitiveImpl.GetSize(type)));

        }
        /// <summary>
        /// The Int64, UInt64, IntPtr and Int32 readers all decode through GetAsPrimitive and then
        /// ConvertSafe to their target primitive type.
        /// </summary>
        public static Int64 GetAsInt64(Slot slot) => (Int64)PrimitiveImpl.ConvertSafe(GetAsPrimitive(slot), PrimitiveType.I8).BoxedValue;

        public static UInt64 GetAsUInt64(Slot slot) => (UInt64)PrimitiveImpl.ConvertSafe(GetAsPrimitive(slot), PrimitiveType.U8).BoxedValue;
        public static IntPtr GetAsIntPtr(Slot slot) => PrimitiveImpl.ConvertSafe(GetAsPrimitive(slot), PrimitiveType.I).ValueAsIntPtr;
        public static Boolean GetAsBoolean(Slot slot)
        {
            // BitConverter.ToBoolean reads only the first copied byte, so any nonzero first byte
            // reads as true.
            if (Utility.IsBuiltInType(slot.GetTypeX(), CorElementType.ELEMENT_TYPE_BOOLEAN))
                return BitConverter.ToBoolean(GetBytes(slot), 0);
            else
                throw new InterpreterExecutionException("Expecting a boolean");

        }

        public static Int32 GetAsInt32(this Slot slot) => (Int32)PrimitiveImpl.ConvertSafe(GetAsPrimitive(slot), PrimitiveType.I4).BoxedValue;
        public static Int64 GetAsPointer(Slot slot) => slot.GetAsPointerWorker();

        public static byte[] GetBytes(Slot slot) => GetBytes(slot, GetSize(slot));
        public static byte[] GetBytes(Slot slot, int size)
        {
            byte[] result = new byte[size];
            slot.GetBytes(result, 0, 0, result.Length);
            return result;
        }
        /// <summary>
        /// Runs the interpreted object's Name getter inside vm, then looks up the host culture with
        /// that name; an unknown name makes the lookup throw.
        /// </summary>
        public static System.Globalization.CultureInfo GetAsCultureInfo(Slot slot,VirtualMachine vm)
        {
            MethodInfo info = slot.GetTypeX().GetProperty("Name").GetGetMethod();
            Slot s = vm.ExecuteMethod(info, new CallArgs(slot));
            return CultureInfo.GetCultureInfo(GetAsString(s));            
        }
        /// <summary>
        /// Returns true with result set when the slot could be converted. Null slots succeed with
        /// null and boxes are unwrapped. Arrays of any element type become object[] with each
        /// element converted recursively, so an int[] of 3 becomes an object[3] of boxed ints; one
        /// failing element fails the whole array with result null. A null marshaler is replaced by
        /// DefaultMarshaler.
        /// </summary>
        public static bool TryGetAsHostObject(Slot slot,CustomSlotMarshaler marshaler, out object result)
        {
            var vm = slot.SlotFactory;
            if(marshaler == null)
                marshaler = DefaultMarshaler;
            if (slot.IsNull())
            {
                result = null;
                return true;
            }
            else if (slot.IsBox)
                return TryGetAsHostObject(slot.GetUnboxValue(),marshaler, out result);
            else
            {
                Type t = slot.GetTypeX();
                if (t.IsArray)
                {
                    var array = new object[slot.GetArrayLength()];
                    for (int i = 0; i < array.Length; i++)
                    {
                        if (!TryGetAsHostObject(slot.GetElement(i),marshaler, out array[i]))
                        {
                            result = null;
                            return false;
                        }
                    }
                    result = array;
                    return true;
                }

                else if (Utility.IsMscorlib(t))
                {
                    if (t.IsPrimitive || t.IsEnum)
                    {
                        result = GetAsPrimitive(slot).BoxedValue;
                        if (t.IsEnum)
                        {
                            // The host enum type is found by full name in the assembly defining
                            // System.Object; if absent the conversion fails. Only Int32-backed
                            // enums are rebuilt here with Enum.ToObject, others go to the
                            // marshaler.
                            var enumType = typeof(Object).GetTypeInfo().Assembly.GetType(t.FullName);
                            if (enumType == null)
                                return false;
                            if (Utility.GetRawElementType(Utility.GetUnderlyingEnumType(t)) == CorElementType.ELEMENT_TYPE_I4)
                                result = Enum.ToObject(enumType, (Int32)result);
                            else
                                return marshaler(slot, out result);
                        }
                        return true;
                    }
                    // Non-primitive core-library types recognised by name. System.Object becomes a
                    // fresh host object, since an exact Object instance has no fields to copy;
                    // other names fall through to the marshaler.
                    switch (t.FullName)
                    {
                        case "System.Decimal":
                            result = GetDecimalValue(slot, t);
                            return true;
                        case "System.String":
                            result = slot.GetStringWorker();
                            return true;
                        case "System.Type":
                            result = GetAsType(slot);
                            return true;
                        case "System.Reflection.Assembly":
                            result = GetAsAssembly(slot);
                            return true;
                        case "System.Object":
                            result = new Object();
                            return true;
                        default:
                            break;
                    }
                }
                return marshaler(slot, out result);
            }
        }
        /// <summary>
        /// Uses the default marshaler, so any type TryGetAsHostObject cannot handle itself raises
        /// InterpreterExecutionException.
        /// </summary>
        public static object GetAsHostObject(Slot slot)
        {
            var vm = slot.SlotFactory;
            object result;
            if (!TryGetAsHostObject(slot, null, out result))
                throw new InterpreterExecutionException("Unable to marshal slot to host space");
            return result;
        }
        /// <summary>
        /// When plain marshaling fails for a class-typed slot, creates targetType without running a
        /// constructor and copies each instance field by name, converting values with the
        /// one-argument overload. Failing non-class slots end in NotImplementedException.
        /// </summary>
        public static object GetAsHostObject(Slot slot, System.Type targetType)
        {
            try
            {
                return GetAsHostObject(slot);
            }
            catch (InterpreterExecutionException)
            {
                Type t = slot.GetTypeX();
                if (t.IsClass)
                {
                    var result = FormatterServices.GetUninitializedObject(targetType);
                    foreach (var field in Utility.GetAllInstanceFields(t))
                    {
                        var realField = Utility.GetRealTypeField(targetType, field.Name);
                        realField.SetValue(result, GetAsHostObject(slot.GetField(field)));
                    }
                    return result;
                }
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Runs Decimal.GetBits in a temporary VM for the slot's host, disposed afterwards; the
        /// null first argument is the absent instance of the static call. The four returned Int32
        /// elements rebuild the host decimal.
        /// </summary>
        private static decimal GetDecimalValue(Slot s, Type t)
        {
            using (var vm = Utility.CreateDummyVM(s.Host))
            {
                var mi = t.GetMethod("GetBits");
                var result = vm.ExecuteMethod(mi, new CallArgs(null, s));
                int[] bits = new int[4];
                for (int i = 0; i < 4; i++)
                    bits[i] = GetAsInt32(result.GetElement(i));
                return new Decimal(bits);
            }
        }
        delegate T GetReflectionObjectWorker<T>(Slot s);

        /// <summary>
        /// Null slots decode to null. The expected type is the built-in Type element for
        /// "System.Type", else a KnownTypeMap lookup, which may leave it null. A non-matching slot
        /// is still accepted when fHandle is set and it is a native int or void*; otherwise the
        /// mismatch goes to Assert.Verify and null is returned.
        /// </summary>
        static T DecodeRuntimeReflectionObjectWorker<T>(Slot slot, GetReflectionObjectWorker<T> worker, string handleTypeName, bool fHandle) where T : class
        {
            if (slot.IsNull())
            {
                return null;
            }
            ITypeUniverse typeUniverse = slot.TypeUniverse;            
            Type type = null;
            if (handleTypeName.Equals("System.Type"))
            {
                type = typeUniverse.GetBuiltInType(CorElementType.ELEMENT_TYPE_TYPE);
            }
            else
            {
                KnownType knowType;
                if (KnownTypeMap.TryGetByName(handleTypeName,out knowType))
                    type = typeUniverse.GetKnownType(knowType); 
            }
            
            if (type == null || !Stuff.IsInst(slot, type) )
            {
                if (fHandle && ( Stuff.IsInst(slot, typeUniverse.GetBuiltInType(CorElementType.ELEMENT_TYPE_I)) || Stuff.IsInst(slot, typeUniverse.GetBuiltInType(CorElementType.ELEMENT_TYPE_VOID).MakePointerType())) )
                {
                    return worker(slot);
                }
                Assert.Verify(false, "RuntimeTypeHandle or IntPtr slot required");
                return null;
            }

            return worker(slot);
        }

        /// <summary>
        /// The three handle decoders pass fHandle true and so also accept raw native-int or void*
        /// slots; the reflection-object decoders below pass false.
        /// </summary>
        public static Microsoft.VisualStudio.Debugger.Metadata.Type DecodeRuntimeTypeHandle(Slot slot)
        {
            return DecodeRuntimeReflectionObjectWorker<Microsoft.VisualStudio.Debugger.Metadata.Type>(slot, (Slot s) => s.GetTypeWorker(), "System.RuntimeTypeHandle", true);
        }

        public static Microsoft.VisualStudio.Debugger.Metadata.FieldInfo DecodeRuntimeFieldHandle(Slot slot)
        {
            return DecodeRuntimeReflectionObjectWorker<Microsoft.VisualStudio.Debugger.Metadata.FieldInfo>(slot, (Slot s) => s.GetFieldWorker(), "System.RuntimeFieldHandle", true);
        }
        public static Microsoft.VisualStudio.Debugger.Metadata.MethodBase DecodeRuntimeMethodHandle(Slot slot)
        {
            return DecodeRuntimeReflectionObjectWorker<Microsoft.VisualStudio.Debugger.Metadata.MethodBase>(slot, (Slot s) => s.GetMethodWorker(), "System.RuntimeMethodHandle", true);
        }
        public static Microsoft.VisualStudio.Debugger.Metadata.Type GetAsType(Slot slot)
        {
            return DecodeRuntimeReflectionObjectWorker<Microsoft.VisualStudio.Debugger.Metadata.Type>(slot, (Slot s) => s.GetTypeWorker(), "System.Type", false);
        }
        public static Microsoft.VisualStudio.Debugger.Metadata.ParameterInfo GetAsParameter(Slot slot)
        {
            return DecodeRuntimeReflectionObjectWorker<Microsoft.VisualStudio.Debugger.Metadata.ParameterInfo>(slot, (Slot s) => s.GetParameterWorker(), "System.Reflection.ParameterInfo", false);
        }
        public static Microsoft.VisualStudio.Debugger.Metadata.Assembly GetAsAssembly(Slot slot)
        {
            return DecodeRuntimeReflectionObjectWorker<Microsoft.VisualStudio.Debugger.Metadata.Assembly>(slot, (Slot s) => s.GetAssemblyWorker(), "System.Reflection.Assembly", false);
        }
        public static Microsoft.VisualStudio.Debugger.Metadata.MethodBase GetAsMethod(Slot slot)
        {
            return DecodeRuntimeReflectionObjectWorker<Microsoft.VisualStudio.Debugger.Metadata.MethodBase>(slot, (Slot s) => s.GetMethodWorker(), "System.Reflection.MethodBase", false);
        }
        public static Microsoft.VisualStudio.Debugger.Metadata.FieldInfo GetAsField(Slot slot)
        {
            return DecodeRuntimeReflectionObjectWorker<Microsoft.VisualStudio.Debugger.Metadata.FieldInfo>(slot, (Slot s) => s.GetFieldWorker(), "System.Reflection.FieldInfo", false);
        }
        public static Microsoft.VisualStudio.Debugger.Metadata.PropertyInfo GetAsProperty(Slot slot)
        {
            return DecodeRuntimeReflectionObjectWorker<Microsoft.VisualStudio.Debugger.Metadata.PropertyInfo>(slot, (Slot s) => s.GetPropertyWorker(), "System.Reflection.PropertyInfo", false);
        }
        public static Microsoft.VisualStudio.Debugger.Metadata.Module GetAsModule(Slot slot)
        {
            return DecodeRuntimeReflectionObjectWorker<Microsoft.VisualStudio.Debugger.Metadata.Module>(slot, (Slot s) => s.GetModuleWorker(), "System.Reflection.Module", false);
        }
        /// <summary>
        /// Always fails with a null result, so unrecognised types are not marshalable unless a
        /// caller supplies its own marshaler.
        /// </summary>
        private static CustomSlotMarshaler DefaultMarshaler = (Slot s,out object r) => { r = null; return false; };        
    }
}
