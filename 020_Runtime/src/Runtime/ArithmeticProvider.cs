using System.Reflection.Adds;

namespace Ilrun
{
    /// <summary>
    /// The IL arithmetic, comparison and conversion instructions on slots: the operands are read as primitive values,
    /// the operation is done by <see cref="PrimitiveImpl"/>, and the result is a new primitive slot. Pointer slots add
    /// offsets by pointer arithmetic, and references compare by identity.
    /// </summary>
    internal class ArithmeticProvider : IArithmeticProvider
    {
        public Slot Add(VirtualMachine vm, Slot s1, Slot s2) { return AddWorker(vm, s1, s2, ArithmeticFlags.Signed); }
        public Slot AddOvf(VirtualMachine vm, Slot s1, Slot s2) { return AddWorker(vm, s1, s2, ArithmeticFlags.OverflowCheck); }
        public Slot AddOvfUn(VirtualMachine vm, Slot s1, Slot s2) { return AddWorker(vm, s1, s2, ArithmeticFlags.OverflowCheck | ArithmeticFlags.Unsigned); }
        public Slot Sub(VirtualMachine vm, Slot s1, Slot s2) { return SubWorker(vm, s1, s2, ArithmeticFlags.Signed); }
        public Slot SubOvf(VirtualMachine vm, Slot s1, Slot s2) { return SubWorker(vm, s1, s2, ArithmeticFlags.OverflowCheck); }
        public Slot SubOvfUn(VirtualMachine vm, Slot s1, Slot s2) { return SubWorker(vm, s1, s2, ArithmeticFlags.OverflowCheck | ArithmeticFlags.Unsigned); }
        public Slot Mul(VirtualMachine vm, Slot s1, Slot s2) { return Result(vm, PrimitiveImpl.Multiply(Value(s1), Value(s2), ArithmeticFlags.Signed)); }
        public Slot MulOvf(VirtualMachine vm, Slot s1, Slot s2) { return Result(vm, PrimitiveImpl.Multiply(Value(s1), Value(s2), ArithmeticFlags.OverflowCheck)); }
        public Slot MulOvfUn(VirtualMachine vm, Slot s1, Slot s2) { return Result(vm, PrimitiveImpl.Multiply(Value(s1), Value(s2), ArithmeticFlags.OverflowCheck | ArithmeticFlags.Unsigned)); }
        public Slot Div(VirtualMachine vm, Slot s1, Slot s2) { return Result(vm, PrimitiveImpl.Divide(Value(s1), Value(s2), ArithmeticFlags.Signed)); }
        public Slot DivUn(VirtualMachine vm, Slot s1, Slot s2) { return Result(vm, PrimitiveImpl.Divide(Value(s1), Value(s2), ArithmeticFlags.Unsigned)); }
        public Slot Rem(VirtualMachine vm, Slot s1, Slot s2) { return Result(vm, PrimitiveImpl.Modulus(Value(s1), Value(s2), ArithmeticFlags.Signed)); }
        public Slot RemUn(VirtualMachine vm, Slot s1, Slot s2) { return Result(vm, PrimitiveImpl.Modulus(Value(s1), Value(s2), ArithmeticFlags.Unsigned)); }
        public Slot Neg(VirtualMachine vm, Slot s) { return Result(vm, PrimitiveImpl.Negate(Value(s), ArithmeticFlags.Signed)); }
        public Slot Not(VirtualMachine vm, Slot s) { return Result(vm, PrimitiveImpl.BitNot(Value(s), ArithmeticFlags.Signed)); }
        public Slot Xor(VirtualMachine vm, Slot s1, Slot s2) { return Result(vm, PrimitiveImpl.BitXor(Value(s1), Value(s2), ArithmeticFlags.Signed)); }
        public Slot Shl(VirtualMachine vm, Slot s1, Slot s2) { return Result(vm, PrimitiveImpl.BitShiftLeft(Value(s1), Value(s2), ArithmeticFlags.Signed)); }
        public Slot Shr(VirtualMachine vm, Slot s1, Slot s2) { return Result(vm, PrimitiveImpl.BitShiftRight(Value(s1), Value(s2), ArithmeticFlags.Signed)); }
        public Slot ShrUn(VirtualMachine vm, Slot s1, Slot s2) { return Result(vm, PrimitiveImpl.BitShiftRight(Value(s1), Value(s2), ArithmeticFlags.Unsigned)); }

        public Slot And(VirtualMachine vm, Slot s1, Slot s2)
        {
            PrimitiveValue pv1 = Value(s1), pv2 = Value(s2);
            return Result(vm, new PrimitiveValue(pv1.ValueAsUInt64 & pv2.ValueAsUInt64, BitwiseType(pv1, pv2)));
        }

        public Slot Or(VirtualMachine vm, Slot s1, Slot s2)
        {
            PrimitiveValue pv1 = Value(s1), pv2 = Value(s2);
            return Result(vm, new PrimitiveValue(pv1.ValueAsUInt64 | pv2.ValueAsUInt64, BitwiseType(pv1, pv2)));
        }

        public bool Beq(VirtualMachine vm, Slot s1, Slot s2)
        {
            if (!IsNumeric(s1) || !IsNumeric(s2))
            {
                return vm.Host.AreSlotsEqual(s1, s2);
            }
            return PrimitiveImpl.IsEqual(Value(s1), Value(s2), ArithmeticFlags.Signed);
        }

        public bool BneUn(VirtualMachine vm, Slot s1, Slot s2) { return !Beq(vm, s1, s2); }
        public bool Bge(VirtualMachine vm, Slot s1, Slot s2) { return PrimitiveImpl.IsGreaterThanOrEqual(Value(s1), Value(s2), ArithmeticFlags.Signed); }
        public bool Bgt(VirtualMachine vm, Slot s1, Slot s2) { return PrimitiveImpl.IsGreaterThan(Value(s1), Value(s2), ArithmeticFlags.Signed); }
        public bool Ble(VirtualMachine vm, Slot s1, Slot s2) { return PrimitiveImpl.IsLessThanOrEqual(Value(s1), Value(s2), ArithmeticFlags.Signed); }
        public bool Blt(VirtualMachine vm, Slot s1, Slot s2) { return PrimitiveImpl.IsLessThan(Value(s1), Value(s2), ArithmeticFlags.Signed); }

        // The .un comparisons are true for unordered floating point operands (a NaN), as ECMA-335 says.
        public bool BgeUn(VirtualMachine vm, Slot s1, Slot s2) { return !PrimitiveImpl.IsLessThan(Value(s1), Value(s2), ArithmeticFlags.Unsigned) || Unordered(s1, s2); }
        public bool BgtUn(VirtualMachine vm, Slot s1, Slot s2)
        {
            if (!IsNumeric(s1) || !IsNumeric(s2))
            {
                // cgt.un on references is the "is not null" test.
                return !vm.Host.AreSlotsEqual(s1, s2);
            }
            return !PrimitiveImpl.IsLessThanOrEqual(Value(s1), Value(s2), ArithmeticFlags.Unsigned) || Unordered(s1, s2);
        }
        public bool BleUn(VirtualMachine vm, Slot s1, Slot s2) { return !PrimitiveImpl.IsGreaterThan(Value(s1), Value(s2), ArithmeticFlags.Unsigned) || Unordered(s1, s2); }
        public bool BltUn(VirtualMachine vm, Slot s1, Slot s2) { return !PrimitiveImpl.IsGreaterThanOrEqual(Value(s1), Value(s2), ArithmeticFlags.Unsigned) || Unordered(s1, s2); }

        public bool BrTrue(VirtualMachine vm, Slot s)
        {
            return IsNumeric(s) ? PrimitiveImpl.IsTrue(Value(s)) : !s.IsNull();
        }

        public bool BrFalse(VirtualMachine vm, Slot s) { return !BrTrue(vm, s); }

        public Slot ConvertUnsafe(VirtualMachine vm, Slot s, CorElementType targetType)
        {
            return Result(vm, PrimitiveImpl.ConvertUnsafe(Value(s), (PrimitiveType)targetType));
        }

        public Slot ConvertSafe(VirtualMachine vm, Slot s, CorElementType targetType)
        {
            return Result(vm, PrimitiveImpl.ConvertSafe(Value(s), (PrimitiveType)targetType));
        }

        /// <summary>conv.ovf.*.un: the source integer is read as unsigned before the checked conversion.</summary>
        public Slot ConvertSafeUnsigned(VirtualMachine vm, Slot s, CorElementType targetType)
        {
            PrimitiveValue pv = Value(s);
            PrimitiveType unsigned = PrimitiveImpl.GetArithmeticType(pv.PrimType, true);
            if (!PrimitiveImpl.IsFloatingPoint(pv.PrimType) && unsigned != pv.PrimType)
            {
                pv = new PrimitiveValue(pv, unsigned);
            }
            return Result(vm, PrimitiveImpl.ConvertSafe(pv, (PrimitiveType)targetType));
        }

        private static Slot AddWorker(VirtualMachine vm, Slot s1, Slot s2, ArithmeticFlags flags)
        {
            if (s1.UsesPointerArithmeticSemantics)
            {
                return s1.PointerAdd(SlotDecoder.GetAsInt32(s2));
            }
            if (s2.UsesPointerArithmeticSemantics)
            {
                return s2.PointerAdd(SlotDecoder.GetAsInt32(s1));
            }
            return Result(vm, PrimitiveImpl.Add(Value(s1), Value(s2), flags));
        }

        private static Slot SubWorker(VirtualMachine vm, Slot s1, Slot s2, ArithmeticFlags flags)
        {
            if (s1.UsesPointerArithmeticSemantics && !s2.UsesPointerArithmeticSemantics)
            {
                return s1.PointerAdd(-SlotDecoder.GetAsInt32(s2));
            }
            return Result(vm, PrimitiveImpl.Subtract(Value(s1), Value(s2), flags));
        }

        /// <summary>The type of a bitwise result: the wider operand's stack type.</summary>
        private static PrimitiveType BitwiseType(PrimitiveValue pv1, PrimitiveValue pv2)
        {
            return PrimitiveImpl.GetCompositeType(PrimitiveImpl.GetArithmeticType(pv1.PrimType, false), PrimitiveImpl.GetArithmeticType(pv2.PrimType, false));
        }

        private static bool Unordered(Slot s1, Slot s2)
        {
            return IsNaN(Value(s1)) || IsNaN(Value(s2));
        }

        private static bool IsNaN(PrimitiveValue pv)
        {
            return PrimitiveImpl.IsFloatingPoint(pv.PrimType) && double.IsNaN(pv.ValueAsDouble);
        }

        private static bool IsNumeric(Slot s)
        {
            if (s.IsNull())
            {
                return false;
            }
            Microsoft.VisualStudio.Debugger.Metadata.Type t = s.GetTypeX();
            return t.IsPrimitive || t.IsEnum || t.IsPointer;
        }

        private static PrimitiveValue Value(Slot s)
        {
            return SlotDecoder.GetAsPrimitive(s);
        }

        private static Slot Result(VirtualMachine vm, PrimitiveValue pv)
        {
            return Utility.GetSlotForPrimitive(vm.SlotFactory, pv);
        }
    }
}
