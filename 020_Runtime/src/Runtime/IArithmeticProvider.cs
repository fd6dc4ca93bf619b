/*
 * Declares the value operations an interpreter runs on Slot operands: arithmetic, bitwise logic,
 * shifts, branch comparisons and numeric conversions. Every member takes the VirtualMachine first,
 * then one or two Slots. Operations that produce a value return a new Slot. Comparisons and truth
 * tests return a bool that the caller uses to decide a branch.
 */
using System.Reflection.Adds;

namespace Ilrun
{
    internal interface IArithmeticProvider
    {
        Slot Add(VirtualMachine vm, Slot s1, Slot s2);
        /// <summary>
        /// Following CIL opcode naming, Ovf marks the overflow-checked form and Un the form that
        /// reads its operands as unsigned.
        /// </summary>
        Slot AddOvf(VirtualMachine vm, Slot s1, Slot s2);
        Slot AddOvfUn(VirtualMachine vm, Slot s1, Slot s2);
        Slot Div(VirtualMachine vm, Slot s1, Slot s2);
        Slot DivUn(VirtualMachine vm, Slot s1, Slot s2);
        Slot Mul(VirtualMachine vm, Slot s1, Slot s2);
        Slot MulOvf(VirtualMachine vm, Slot s1, Slot s2);
        Slot MulOvfUn(VirtualMachine vm, Slot s1, Slot s2);
        Slot Neg(VirtualMachine vm, Slot s);
        Slot Rem(VirtualMachine vm, Slot s1, Slot s2);
        Slot RemUn(VirtualMachine vm, Slot s1, Slot s2);
        Slot Sub(VirtualMachine vm, Slot s1, Slot s2);
        Slot SubOvf(VirtualMachine vm, Slot s1, Slot s2);
        Slot SubOvfUn(VirtualMachine vm, Slot s1, Slot s2);
        Slot And(VirtualMachine vm, Slot s1, Slot s2);
        Slot Or(VirtualMachine vm, Slot s1, Slot s2);
        Slot Not(VirtualMachine vm, Slot s);
        Slot Shl(VirtualMachine vm, Slot s1, Slot s2);
        Slot Shr(VirtualMachine vm, Slot s1, Slot s2);
        Slot ShrUn(VirtualMachine vm, Slot s1, Slot s2);
        Slot Xor(VirtualMachine vm, Slot s1, Slot s2);
        /// <summary>
        /// Branch predicates report whether the jump is taken instead of yielding a Slot. BneUn has
        /// no signed partner here, and BrTrue and BrFalse each test a single operand.
        /// </summary>
        bool Beq(VirtualMachine vm, Slot s1, Slot s2);
        bool Bge(VirtualMachine vm, Slot s1, Slot s2);
        bool BgeUn(VirtualMachine vm, Slot s1, Slot s2);
        bool Bgt(VirtualMachine vm, Slot s1, Slot s2);
        bool BgtUn(VirtualMachine vm, Slot s1, Slot s2);
        bool Ble(VirtualMachine vm, Slot s1, Slot s2);
        bool BleUn(VirtualMachine vm, Slot s1, Slot s2);
        bool Blt(VirtualMachine vm, Slot s1, Slot s2);
        bool BltUn(VirtualMachine vm, Slot s1, Slot s2);
        bool BneUn(VirtualMachine vm, Slot s1, Slot s2);
        bool BrTrue(VirtualMachine vm, Slot s);
        bool BrFalse(VirtualMachine vm, Slot s);
        /// <summary>
        /// All three conversions name their target by CorElementType, whose primitive codes are the
        /// same numbers as the PrimitiveType members.
        /// </summary>
        Slot ConvertUnsafe(VirtualMachine vm, Slot s, CorElementType targetType);
        Slot ConvertSafe(VirtualMachine vm, Slot s, CorElementType targetType);
        Slot ConvertSafeUnsigned(VirtualMachine vm, Slot s, CorElementType targetType);
    }
}
