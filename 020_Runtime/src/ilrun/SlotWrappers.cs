/*
 * Implements the checks behind interpreted array loads, stores and element-address operations,
 * raising the VM's built-in exceptions rather than host ones. Index slots are first converted to
 * Int32, then ValidateArrayAccess checks null, array type and bounds before any element is
 * touched.
 */
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    static class SlotWrappers
    {
        internal static Slot GetArrayElement(VirtualMachine vm, Slot sArray, Slot sIdx)
        {
            int idx = GetIntegerForSlot(vm, sIdx);

            return GetArrayElement(vm, sArray, idx);
        }
        internal static Slot GetArrayElement(VirtualMachine vm, Slot sArray, int idx)
        {
            ValidateArrayAccess(vm, sArray, idx, 1);

            return sArray.GetElement(idx);
        }
        internal static void StoreArrayElement(VirtualMachine vm, Slot sArray, Slot sIdx, Slot sValue)
        {
            int idx = GetIntegerForSlot(vm, sIdx);

            StoreArrayElement(vm, sArray, idx, sValue);
        }
        /// <summary>
        /// The value is auto-marshaled to the element type before the check, so only values still
        /// not instances of it raise ArrayTypeMismatchException.
        /// </summary>
        internal static void StoreArrayElement(VirtualMachine vm, Slot sArray, int idx, Slot sValue)
        {
            ValidateArrayAccess(vm, sArray, idx, 1);
            Type elemType = sArray.GetTypeX().GetElementType();
            sValue = vm.TryAutoMarshal(sValue, elemType);

            if (!Stuff.IsInst(sValue, elemType))
                throw vm.GetBuiltInSystemException(KnownType.ArrayTypeMismatchException);

            sArray.StoreElement(idx, sValue);
        }

        internal static Slot GetArrayElementAddress(VirtualMachine vm, Slot sArray, Slot sIdx, Type expectedType)
        {
            int idx = GetIntegerForSlot(vm, sIdx);

            return GetArrayElementAddress(vm, sArray, idx, expectedType);
        }
        internal static Slot GetArrayElementAddress(VirtualMachine vm, Slot sArray, int idx, Type expectedType)
        {
            ValidateArrayAccess(vm, sArray, idx, 1);

            if (expectedType != null && !sArray.GetTypeX().GetElementType().IsAssignableFrom(sArray.GetTypeX().GetElementType()))
            {
                throw vm.GetBuiltInSystemException(KnownType.ArrayTypeMismatchException);
            }

            return sArray.GetElementAddress(idx);
        }

        /// <summary>
        /// Checks run null, then not-an-array, then range. The range uses the first dimension's
        /// lower bound with the total length: lower bound 1 and length 5 with startIndex 5, count 1
        /// gives offset 4 and passes; startIndex 6 gives 5 + 1 &gt; 5 and throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal static void ValidateArrayAccess(VirtualMachine vm, Slot sArray, int startIndex, int elementCount)
        {
            if (sArray.IsNull())
            {
                throw vm.GetBuiltInSystemException(KnownType.NullReferenceException);
            }

            if (!sArray.GetTypeX().IsArray)
            {
                throw vm.GetBuiltInSystemException(KnownType.InvalidCastException);
            }

            int length = sArray.GetArrayLength();
            int offset = startIndex - sArray.GetLowerBounds()[0];
            if (offset < 0 || offset + elementCount > length || elementCount < 0)
            {
                throw vm.GetBuiltInSystemException(KnownType.IndexOutOfRangeException);
            }
        }
        /// <summary>
        /// The index count must equal the rank or ArgumentOutOfRangeException is raised; each index
        /// is then shifted by its own lower bound, so bounds [1,0], dimensions [3,2] and indices
        /// [3,1] give offsets 2 and 1, both in range.
        /// </summary>
        internal static void ValidateArrayAccessMD(VirtualMachine vm, Slot sArray, int[] indices)
        {
            if (sArray.IsNull())
            {
                throw vm.GetBuiltInSystemException(KnownType.NullReferenceException);
            }

            if (!sArray.GetTypeX().IsArray)
            {
                throw vm.GetBuiltInSystemException(KnownType.InvalidCastException);
            }

            int[] dimensions = sArray.GetDimensions();
            int[] lowerBounds = sArray.GetLowerBounds();

            if (indices.Length != dimensions.Length)
            {
                throw vm.GetBuiltInSystemException(KnownType.ArgumentOutOfRangeException);
            }

            for (int i = 0; i < indices.Length; i++)
            {
                int d = dimensions[i];
                int index = indices[i] - lowerBounds[i];
                if (index < 0 || index >= d)
                {
                    throw vm.GetBuiltInSystemException(KnownType.IndexOutOfRangeException);
                }
            }
        }
        /// <summary>
        /// Only primitive and enum index slots are accepted; their value is converted to Int32
        /// through GetAsInt32.
        /// </summary>
        static private int GetIntegerForSlot(VirtualMachine vm, Slot sIdx)
        {
            Type idxType = sIdx.GetTypeX();
            if (!idxType.IsEnum && !idxType.IsPrimitive)
            {
                throw vm.GetBuiltInSystemException(KnownType.InvalidCastException);
            }

            var idx = SlotDecoder.GetAsInt32(sIdx);
            return idx;
        }
    }
}
