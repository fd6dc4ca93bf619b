using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    /// <summary>
    /// The interpreter's instruction-level helpers: type checks of slots (isinst/castclass semantics), the extent of
    /// exception clauses, and the opcode tables the disassembler reads.
    /// </summary>
    internal static partial class Stuff
    {
        /// <summary>Whether <paramref name="slot"/> can be stored where a <paramref name="type"/> is expected: null into
        /// any reference type, a value of the type or of a type derived from it, a boxed value of it; with
        /// <paramref name="fAllowTransparentProxy"/>, a transparent proxy stands for any type.</summary>
        internal static bool IsInst(Slot slot, Type type, bool doNotLog = false, bool fAllowTransparentProxy = false)
        {
            Type slotType = slot.GetTypeX();
            if (slot.IsNull())
            {
                return !type.IsValueType || (type.IsGenericType && type.GetGenericTypeDefinition().FullName == "System.Nullable`1");
            }
            if (type.Equals(slotType) || type.IsAssignableFrom(slotType))
            {
                return true;
            }
            if (fAllowTransparentProxy && slot.Host.IsTransparentProxy(slotType))
            {
                return true;
            }
            if ((type.IsPointer || type.IsByRef) && (slotType.IsPointer || slotType.IsByRef || slotType.IsPrimitive))
            {
                return true;
            }
            if ((type.IsPrimitive || type.IsEnum) && (slotType.IsPrimitive || slotType.IsEnum))
            {
                // Enums and their underlying type, and integers of one size, share one stack representation.
                PrimitiveType target = PrimitiveImpl.GetPrimitiveTypeFromTypeX(type.IsEnum ? Utility.GetUnderlyingEnumType(type) : type);
                PrimitiveType source = PrimitiveImpl.GetPrimitiveTypeFromTypeX(slotType.IsEnum ? Utility.GetUnderlyingEnumType(slotType) : slotType);
                return PrimitiveImpl.GetSize(target) == PrimitiveImpl.GetSize(source) && IsFloatingPoint(type) == IsFloatingPoint(slotType);
            }
            if (!doNotLog)
            {
                Log.WriteLine("IsInst      : {0} is not a {1}", slotType, type);
            }
            return false;
        }

        private static bool IsFloatingPoint(Type t)
        {
            return t.FullName == "System.Single" || t.FullName == "System.Double";
        }

        /// <summary>Throws InvalidCastException unless <see cref="IsInst"/> holds.</summary>
        internal static void AssertThrowIsInst(Slot slot, Type type, bool doNotLog, string message = null)
        {
            if (!IsInst(slot, type, doNotLog))
            {
                throw new InvalidCastException(string.Format("Unable to cast a {0} to {1}.{2}", slot.GetTypeX(), type, message == null ? string.Empty : " " + message));
            }
        }

        internal static bool IsInTryBlock(ExceptionHandlingClause clause, int ip)
        {
            return ip >= clause.TryOffset && ip < clause.TryOffset + clause.TryLength;
        }

        /// <summary>Whether <paramref name="ip"/> is in the handler of the clause, or in its filter for a filter clause.</summary>
        internal static bool IsInHandlerBlock(ExceptionHandlingClause clause, int ip)
        {
            if (ip >= clause.HandlerOffset && ip < clause.HandlerOffset + clause.HandlerLength)
            {
                return true;
            }
            return clause.Flags == ExceptionHandlingClauseOptions.Filter && ip >= clause.FilterOffset && ip < clause.HandlerOffset;
        }

        /// <summary>A mnemonic, its operand kind and its encoded size, per opcode.</summary>
        internal sealed class OpCodeTypeInfo
        {
            public OpCodeTypeInfo(string name, OperandType operandType, int size)
            {
                Name = name;
                OperandType = operandType;
                Size = size;
            }

            public string Name { get; }
            public OperandType OperandType { get; }
            public int Size { get; }
        }

        internal static class GenTables
        {
            /// <summary>Indexed by <see cref="ILOpCode"/>.</summary>
            internal static readonly OpCodeTypeInfo[] opCodeTypeInfo = Build();

            private static OpCodeTypeInfo[] Build()
            {
                var table = new OpCodeTypeInfo[(int)ILOpCode.CEE_ILLEGAL + 1];
                var known = new Dictionary<int, OpCodeTypeInfo>
                {
                { 0x000, new OpCodeTypeInfo("nop", OperandType.InlineNone, 1) },
                { 0x001, new OpCodeTypeInfo("break", OperandType.InlineNone, 1) },
                { 0x002, new OpCodeTypeInfo("ldarg.0", OperandType.InlineNone, 1) },
                { 0x003, new OpCodeTypeInfo("ldarg.1", OperandType.InlineNone, 1) },
                { 0x004, new OpCodeTypeInfo("ldarg.2", OperandType.InlineNone, 1) },
                { 0x005, new OpCodeTypeInfo("ldarg.3", OperandType.InlineNone, 1) },
                { 0x006, new OpCodeTypeInfo("ldloc.0", OperandType.InlineNone, 1) },
                { 0x007, new OpCodeTypeInfo("ldloc.1", OperandType.InlineNone, 1) },
                { 0x008, new OpCodeTypeInfo("ldloc.2", OperandType.InlineNone, 1) },
                { 0x009, new OpCodeTypeInfo("ldloc.3", OperandType.InlineNone, 1) },
                { 0x00a, new OpCodeTypeInfo("stloc.0", OperandType.InlineNone, 1) },
                { 0x00b, new OpCodeTypeInfo("stloc.1", OperandType.InlineNone, 1) },
                { 0x00c, new OpCodeTypeInfo("stloc.2", OperandType.InlineNone, 1) },
                { 0x00d, new OpCodeTypeInfo("stloc.3", OperandType.InlineNone, 1) },
                { 0x00e, new OpCodeTypeInfo("ldarg.s", OperandType.ShortInlineVar, 1) },
                { 0x00f, new OpCodeTypeInfo("ldarga.s", OperandType.ShortInlineVar, 1) },
                { 0x010, new OpCodeTypeInfo("starg.s", OperandType.ShortInlineVar, 1) },
                { 0x011, new OpCodeTypeInfo("ldloc.s", OperandType.ShortInlineVar, 1) },
                { 0x012, new OpCodeTypeInfo("ldloca.s", OperandType.ShortInlineVar, 1) },
                { 0x013, new OpCodeTypeInfo("stloc.s", OperandType.ShortInlineVar, 1) },
                { 0x014, new OpCodeTypeInfo("ldnull", OperandType.InlineNone, 1) },
                { 0x015, new OpCodeTypeInfo("ldc.i4.m1", OperandType.InlineNone, 1) },
                { 0x016, new OpCodeTypeInfo("ldc.i4.0", OperandType.InlineNone, 1) },
                { 0x017, new OpCodeTypeInfo("ldc.i4.1", OperandType.InlineNone, 1) },
                { 0x018, new OpCodeTypeInfo("ldc.i4.2", OperandType.InlineNone, 1) },
                { 0x019, new OpCodeTypeInfo("ldc.i4.3", OperandType.InlineNone, 1) },
                { 0x01a, new OpCodeTypeInfo("ldc.i4.4", OperandType.InlineNone, 1) },
                { 0x01b, new OpCodeTypeInfo("ldc.i4.5", OperandType.InlineNone, 1) },
                { 0x01c, new OpCodeTypeInfo("ldc.i4.6", OperandType.InlineNone, 1) },
                { 0x01d, new OpCodeTypeInfo("ldc.i4.7", OperandType.InlineNone, 1) },
                { 0x01e, new OpCodeTypeInfo("ldc.i4.8", OperandType.InlineNone, 1) },
                { 0x01f, new OpCodeTypeInfo("ldc.i4.s", OperandType.ShortInlineI, 1) },
                { 0x020, new OpCodeTypeInfo("ldc.i4", OperandType.InlineI, 1) },
                { 0x021, new OpCodeTypeInfo("ldc.i8", OperandType.InlineI8, 1) },
                { 0x022, new OpCodeTypeInfo("ldc.r4", OperandType.ShortInlineR, 1) },
                { 0x023, new OpCodeTypeInfo("ldc.r8", OperandType.InlineR, 1) },
                { 0x025, new OpCodeTypeInfo("dup", OperandType.InlineNone, 1) },
                { 0x026, new OpCodeTypeInfo("pop", OperandType.InlineNone, 1) },
                { 0x027, new OpCodeTypeInfo("jmp", OperandType.InlineMethod, 1) },
                { 0x028, new OpCodeTypeInfo("call", OperandType.InlineMethod, 1) },
                { 0x029, new OpCodeTypeInfo("calli", OperandType.InlineSig, 1) },
                { 0x02a, new OpCodeTypeInfo("ret", OperandType.InlineNone, 1) },
                { 0x02b, new OpCodeTypeInfo("br.s", OperandType.ShortInlineBrTarget, 1) },
                { 0x02c, new OpCodeTypeInfo("brfalse.s", OperandType.ShortInlineBrTarget, 1) },
                { 0x02d, new OpCodeTypeInfo("brtrue.s", OperandType.ShortInlineBrTarget, 1) },
                { 0x02e, new OpCodeTypeInfo("beq.s", OperandType.ShortInlineBrTarget, 1) },
                { 0x02f, new OpCodeTypeInfo("bge.s", OperandType.ShortInlineBrTarget, 1) },
                { 0x030, new OpCodeTypeInfo("bgt.s", OperandType.ShortInlineBrTarget, 1) },
                { 0x031, new OpCodeTypeInfo("ble.s", OperandType.ShortInlineBrTarget, 1) },
                { 0x032, new OpCodeTypeInfo("blt.s", OperandType.ShortInlineBrTarget, 1) },
                { 0x033, new OpCodeTypeInfo("bne.un.s", OperandType.ShortInlineBrTarget, 1) },
                { 0x034, new OpCodeTypeInfo("bge.un.s", OperandType.ShortInlineBrTarget, 1) },
                { 0x035, new OpCodeTypeInfo("bgt.un.s", OperandType.ShortInlineBrTarget, 1) },
                { 0x036, new OpCodeTypeInfo("ble.un.s", OperandType.ShortInlineBrTarget, 1) },
                { 0x037, new OpCodeTypeInfo("blt.un.s", OperandType.ShortInlineBrTarget, 1) },
                { 0x038, new OpCodeTypeInfo("br", OperandType.InlineBrTarget, 1) },
                { 0x039, new OpCodeTypeInfo("brfalse", OperandType.InlineBrTarget, 1) },
                { 0x03a, new OpCodeTypeInfo("brtrue", OperandType.InlineBrTarget, 1) },
                { 0x03b, new OpCodeTypeInfo("beq", OperandType.InlineBrTarget, 1) },
                { 0x03c, new OpCodeTypeInfo("bge", OperandType.InlineBrTarget, 1) },
                { 0x03d, new OpCodeTypeInfo("bgt", OperandType.InlineBrTarget, 1) },
                { 0x03e, new OpCodeTypeInfo("ble", OperandType.InlineBrTarget, 1) },
                { 0x03f, new OpCodeTypeInfo("blt", OperandType.InlineBrTarget, 1) },
                { 0x040, new OpCodeTypeInfo("bne.un", OperandType.InlineBrTarget, 1) },
                { 0x041, new OpCodeTypeInfo("bge.un", OperandType.InlineBrTarget, 1) },
                { 0x042, new OpCodeTypeInfo("bgt.un", OperandType.InlineBrTarget, 1) },
                { 0x043, new OpCodeTypeInfo("ble.un", OperandType.InlineBrTarget, 1) },
                { 0x044, new OpCodeTypeInfo("blt.un", OperandType.InlineBrTarget, 1) },
                { 0x045, new OpCodeTypeInfo("switch", OperandType.InlineSwitch, 1) },
                { 0x046, new OpCodeTypeInfo("ldind.i1", OperandType.InlineNone, 1) },
                { 0x047, new OpCodeTypeInfo("ldind.u1", OperandType.InlineNone, 1) },
                { 0x048, new OpCodeTypeInfo("ldind.i2", OperandType.InlineNone, 1) },
                { 0x049, new OpCodeTypeInfo("ldind.u2", OperandType.InlineNone, 1) },
                { 0x04a, new OpCodeTypeInfo("ldind.i4", OperandType.InlineNone, 1) },
                { 0x04b, new OpCodeTypeInfo("ldind.u4", OperandType.InlineNone, 1) },
                { 0x04c, new OpCodeTypeInfo("ldind.i8", OperandType.InlineNone, 1) },
                { 0x04d, new OpCodeTypeInfo("ldind.i", OperandType.InlineNone, 1) },
                { 0x04e, new OpCodeTypeInfo("ldind.r4", OperandType.InlineNone, 1) },
                { 0x04f, new OpCodeTypeInfo("ldind.r8", OperandType.InlineNone, 1) },
                { 0x050, new OpCodeTypeInfo("ldind.ref", OperandType.InlineNone, 1) },
                { 0x051, new OpCodeTypeInfo("stind.ref", OperandType.InlineNone, 1) },
                { 0x052, new OpCodeTypeInfo("stind.i1", OperandType.InlineNone, 1) },
                { 0x053, new OpCodeTypeInfo("stind.i2", OperandType.InlineNone, 1) },
                { 0x054, new OpCodeTypeInfo("stind.i4", OperandType.InlineNone, 1) },
                { 0x055, new OpCodeTypeInfo("stind.i8", OperandType.InlineNone, 1) },
                { 0x056, new OpCodeTypeInfo("stind.r4", OperandType.InlineNone, 1) },
                { 0x057, new OpCodeTypeInfo("stind.r8", OperandType.InlineNone, 1) },
                { 0x058, new OpCodeTypeInfo("add", OperandType.InlineNone, 1) },
                { 0x059, new OpCodeTypeInfo("sub", OperandType.InlineNone, 1) },
                { 0x05a, new OpCodeTypeInfo("mul", OperandType.InlineNone, 1) },
                { 0x05b, new OpCodeTypeInfo("div", OperandType.InlineNone, 1) },
                { 0x05c, new OpCodeTypeInfo("div.un", OperandType.InlineNone, 1) },
                { 0x05d, new OpCodeTypeInfo("rem", OperandType.InlineNone, 1) },
                { 0x05e, new OpCodeTypeInfo("rem.un", OperandType.InlineNone, 1) },
                { 0x05f, new OpCodeTypeInfo("and", OperandType.InlineNone, 1) },
                { 0x060, new OpCodeTypeInfo("or", OperandType.InlineNone, 1) },
                { 0x061, new OpCodeTypeInfo("xor", OperandType.InlineNone, 1) },
                { 0x062, new OpCodeTypeInfo("shl", OperandType.InlineNone, 1) },
                { 0x063, new OpCodeTypeInfo("shr", OperandType.InlineNone, 1) },
                { 0x064, new OpCodeTypeInfo("shr.un", OperandType.InlineNone, 1) },
                { 0x065, new OpCodeTypeInfo("neg", OperandType.InlineNone, 1) },
                { 0x066, new OpCodeTypeInfo("not", OperandType.InlineNone, 1) },
                { 0x067, new OpCodeTypeInfo("conv.i1", OperandType.InlineNone, 1) },
                { 0x068, new OpCodeTypeInfo("conv.i2", OperandType.InlineNone, 1) },
                { 0x069, new OpCodeTypeInfo("conv.i4", OperandType.InlineNone, 1) },
                { 0x06a, new OpCodeTypeInfo("conv.i8", OperandType.InlineNone, 1) },
                { 0x06b, new OpCodeTypeInfo("conv.r4", OperandType.InlineNone, 1) },
                { 0x06c, new OpCodeTypeInfo("conv.r8", OperandType.InlineNone, 1) },
                { 0x06d, new OpCodeTypeInfo("conv.u4", OperandType.InlineNone, 1) },
                { 0x06e, new OpCodeTypeInfo("conv.u8", OperandType.InlineNone, 1) },
                { 0x06f, new OpCodeTypeInfo("callvirt", OperandType.InlineMethod, 1) },
                { 0x070, new OpCodeTypeInfo("cpobj", OperandType.InlineType, 1) },
                { 0x071, new OpCodeTypeInfo("ldobj", OperandType.InlineType, 1) },
                { 0x072, new OpCodeTypeInfo("ldstr", OperandType.InlineString, 1) },
                { 0x073, new OpCodeTypeInfo("newobj", OperandType.InlineMethod, 1) },
                { 0x074, new OpCodeTypeInfo("castclass", OperandType.InlineType, 1) },
                { 0x075, new OpCodeTypeInfo("isinst", OperandType.InlineType, 1) },
                { 0x076, new OpCodeTypeInfo("conv.r.un", OperandType.InlineNone, 1) },
                { 0x079, new OpCodeTypeInfo("unbox", OperandType.InlineType, 1) },
                { 0x07a, new OpCodeTypeInfo("throw", OperandType.InlineNone, 1) },
                { 0x07b, new OpCodeTypeInfo("ldfld", OperandType.InlineField, 1) },
                { 0x07c, new OpCodeTypeInfo("ldflda", OperandType.InlineField, 1) },
                { 0x07d, new OpCodeTypeInfo("stfld", OperandType.InlineField, 1) },
                { 0x07e, new OpCodeTypeInfo("ldsfld", OperandType.InlineField, 1) },
                { 0x07f, new OpCodeTypeInfo("ldsflda", OperandType.InlineField, 1) },
                { 0x080, new OpCodeTypeInfo("stsfld", OperandType.InlineField, 1) },
                { 0x081, new OpCodeTypeInfo("stobj", OperandType.InlineType, 1) },
                { 0x082, new OpCodeTypeInfo("conv.ovf.i1.un", OperandType.InlineNone, 1) },
                { 0x083, new OpCodeTypeInfo("conv.ovf.i2.un", OperandType.InlineNone, 1) },
                { 0x084, new OpCodeTypeInfo("conv.ovf.i4.un", OperandType.InlineNone, 1) },
                { 0x085, new OpCodeTypeInfo("conv.ovf.i8.un", OperandType.InlineNone, 1) },
                { 0x086, new OpCodeTypeInfo("conv.ovf.u1.un", OperandType.InlineNone, 1) },
                { 0x087, new OpCodeTypeInfo("conv.ovf.u2.un", OperandType.InlineNone, 1) },
                { 0x088, new OpCodeTypeInfo("conv.ovf.u4.un", OperandType.InlineNone, 1) },
                { 0x089, new OpCodeTypeInfo("conv.ovf.u8.un", OperandType.InlineNone, 1) },
                { 0x08a, new OpCodeTypeInfo("conv.ovf.i.un", OperandType.InlineNone, 1) },
                { 0x08b, new OpCodeTypeInfo("conv.ovf.u.un", OperandType.InlineNone, 1) },
                { 0x08c, new OpCodeTypeInfo("box", OperandType.InlineType, 1) },
                { 0x08d, new OpCodeTypeInfo("newarr", OperandType.InlineType, 1) },
                { 0x08e, new OpCodeTypeInfo("ldlen", OperandType.InlineNone, 1) },
                { 0x08f, new OpCodeTypeInfo("ldelema", OperandType.InlineType, 1) },
                { 0x090, new OpCodeTypeInfo("ldelem.i1", OperandType.InlineNone, 1) },
                { 0x091, new OpCodeTypeInfo("ldelem.u1", OperandType.InlineNone, 1) },
                { 0x092, new OpCodeTypeInfo("ldelem.i2", OperandType.InlineNone, 1) },
                { 0x093, new OpCodeTypeInfo("ldelem.u2", OperandType.InlineNone, 1) },
                { 0x094, new OpCodeTypeInfo("ldelem.i4", OperandType.InlineNone, 1) },
                { 0x095, new OpCodeTypeInfo("ldelem.u4", OperandType.InlineNone, 1) },
                { 0x096, new OpCodeTypeInfo("ldelem.i8", OperandType.InlineNone, 1) },
                { 0x097, new OpCodeTypeInfo("ldelem.i", OperandType.InlineNone, 1) },
                { 0x098, new OpCodeTypeInfo("ldelem.r4", OperandType.InlineNone, 1) },
                { 0x099, new OpCodeTypeInfo("ldelem.r8", OperandType.InlineNone, 1) },
                { 0x09a, new OpCodeTypeInfo("ldelem.ref", OperandType.InlineNone, 1) },
                { 0x09b, new OpCodeTypeInfo("stelem.i", OperandType.InlineNone, 1) },
                { 0x09c, new OpCodeTypeInfo("stelem.i1", OperandType.InlineNone, 1) },
                { 0x09d, new OpCodeTypeInfo("stelem.i2", OperandType.InlineNone, 1) },
                { 0x09e, new OpCodeTypeInfo("stelem.i4", OperandType.InlineNone, 1) },
                { 0x09f, new OpCodeTypeInfo("stelem.i8", OperandType.InlineNone, 1) },
                { 0x0a0, new OpCodeTypeInfo("stelem.r4", OperandType.InlineNone, 1) },
                { 0x0a1, new OpCodeTypeInfo("stelem.r8", OperandType.InlineNone, 1) },
                { 0x0a2, new OpCodeTypeInfo("stelem.ref", OperandType.InlineNone, 1) },
                { 0x0a3, new OpCodeTypeInfo("ldelem", OperandType.InlineType, 1) },
                { 0x0a4, new OpCodeTypeInfo("stelem", OperandType.InlineType, 1) },
                { 0x0a5, new OpCodeTypeInfo("unbox.any", OperandType.InlineType, 1) },
                { 0x0b3, new OpCodeTypeInfo("conv.ovf.i1", OperandType.InlineNone, 1) },
                { 0x0b4, new OpCodeTypeInfo("conv.ovf.u1", OperandType.InlineNone, 1) },
                { 0x0b5, new OpCodeTypeInfo("conv.ovf.i2", OperandType.InlineNone, 1) },
                { 0x0b6, new OpCodeTypeInfo("conv.ovf.u2", OperandType.InlineNone, 1) },
                { 0x0b7, new OpCodeTypeInfo("conv.ovf.i4", OperandType.InlineNone, 1) },
                { 0x0b8, new OpCodeTypeInfo("conv.ovf.u4", OperandType.InlineNone, 1) },
                { 0x0b9, new OpCodeTypeInfo("conv.ovf.i8", OperandType.InlineNone, 1) },
                { 0x0ba, new OpCodeTypeInfo("conv.ovf.u8", OperandType.InlineNone, 1) },
                { 0x0c2, new OpCodeTypeInfo("refanyval", OperandType.InlineType, 1) },
                { 0x0c3, new OpCodeTypeInfo("ckfinite", OperandType.InlineNone, 1) },
                { 0x0c6, new OpCodeTypeInfo("mkrefany", OperandType.InlineType, 1) },
                { 0x0d0, new OpCodeTypeInfo("ldtoken", OperandType.InlineTok, 1) },
                { 0x0d1, new OpCodeTypeInfo("conv.u2", OperandType.InlineNone, 1) },
                { 0x0d2, new OpCodeTypeInfo("conv.u1", OperandType.InlineNone, 1) },
                { 0x0d3, new OpCodeTypeInfo("conv.i", OperandType.InlineNone, 1) },
                { 0x0d4, new OpCodeTypeInfo("conv.ovf.i", OperandType.InlineNone, 1) },
                { 0x0d5, new OpCodeTypeInfo("conv.ovf.u", OperandType.InlineNone, 1) },
                { 0x0d6, new OpCodeTypeInfo("add.ovf", OperandType.InlineNone, 1) },
                { 0x0d7, new OpCodeTypeInfo("add.ovf.un", OperandType.InlineNone, 1) },
                { 0x0d8, new OpCodeTypeInfo("mul.ovf", OperandType.InlineNone, 1) },
                { 0x0d9, new OpCodeTypeInfo("mul.ovf.un", OperandType.InlineNone, 1) },
                { 0x0da, new OpCodeTypeInfo("sub.ovf", OperandType.InlineNone, 1) },
                { 0x0db, new OpCodeTypeInfo("sub.ovf.un", OperandType.InlineNone, 1) },
                { 0x0dc, new OpCodeTypeInfo("endfinally", OperandType.InlineNone, 1) },
                { 0x0dd, new OpCodeTypeInfo("leave", OperandType.InlineBrTarget, 1) },
                { 0x0de, new OpCodeTypeInfo("leave.s", OperandType.ShortInlineBrTarget, 1) },
                { 0x0df, new OpCodeTypeInfo("stind.i", OperandType.InlineNone, 1) },
                { 0x0e0, new OpCodeTypeInfo("conv.u", OperandType.InlineNone, 1) },
                { 0x0f8, new OpCodeTypeInfo("prefix7", OperandType.InlineNone, 1) },
                { 0x0f9, new OpCodeTypeInfo("prefix6", OperandType.InlineNone, 1) },
                { 0x0fa, new OpCodeTypeInfo("prefix5", OperandType.InlineNone, 1) },
                { 0x0fb, new OpCodeTypeInfo("prefix4", OperandType.InlineNone, 1) },
                { 0x0fc, new OpCodeTypeInfo("prefix3", OperandType.InlineNone, 1) },
                { 0x0fd, new OpCodeTypeInfo("prefix2", OperandType.InlineNone, 1) },
                { 0x0fe, new OpCodeTypeInfo("prefix1", OperandType.InlineNone, 1) },
                { 0x0ff, new OpCodeTypeInfo("prefixref", OperandType.InlineNone, 1) },
                { 0x100, new OpCodeTypeInfo("arglist", OperandType.InlineNone, 2) },
                { 0x101, new OpCodeTypeInfo("ceq", OperandType.InlineNone, 2) },
                { 0x102, new OpCodeTypeInfo("cgt", OperandType.InlineNone, 2) },
                { 0x103, new OpCodeTypeInfo("cgt.un", OperandType.InlineNone, 2) },
                { 0x104, new OpCodeTypeInfo("clt", OperandType.InlineNone, 2) },
                { 0x105, new OpCodeTypeInfo("clt.un", OperandType.InlineNone, 2) },
                { 0x106, new OpCodeTypeInfo("ldftn", OperandType.InlineMethod, 2) },
                { 0x107, new OpCodeTypeInfo("ldvirtftn", OperandType.InlineMethod, 2) },
                { 0x109, new OpCodeTypeInfo("ldarg", OperandType.InlineVar, 2) },
                { 0x10a, new OpCodeTypeInfo("ldarga", OperandType.InlineVar, 2) },
                { 0x10b, new OpCodeTypeInfo("starg", OperandType.InlineVar, 2) },
                { 0x10c, new OpCodeTypeInfo("ldloc", OperandType.InlineVar, 2) },
                { 0x10d, new OpCodeTypeInfo("ldloca", OperandType.InlineVar, 2) },
                { 0x10e, new OpCodeTypeInfo("stloc", OperandType.InlineVar, 2) },
                { 0x10f, new OpCodeTypeInfo("localloc", OperandType.InlineNone, 2) },
                { 0x111, new OpCodeTypeInfo("endfilter", OperandType.InlineNone, 2) },
                { 0x112, new OpCodeTypeInfo("unaligned.", OperandType.ShortInlineI, 2) },
                { 0x113, new OpCodeTypeInfo("volatile.", OperandType.InlineNone, 2) },
                { 0x114, new OpCodeTypeInfo("tail.", OperandType.InlineNone, 2) },
                { 0x115, new OpCodeTypeInfo("initobj", OperandType.InlineType, 2) },
                { 0x116, new OpCodeTypeInfo("constrained.", OperandType.InlineType, 2) },
                { 0x117, new OpCodeTypeInfo("cpblk", OperandType.InlineNone, 2) },
                { 0x118, new OpCodeTypeInfo("initblk", OperandType.InlineNone, 2) },
                { 0x11a, new OpCodeTypeInfo("rethrow", OperandType.InlineNone, 2) },
                { 0x11c, new OpCodeTypeInfo("sizeof", OperandType.InlineType, 2) },
                { 0x11d, new OpCodeTypeInfo("refanytype", OperandType.InlineNone, 2) },
                { 0x11e, new OpCodeTypeInfo("readonly.", OperandType.InlineNone, 2) },
                };
                for (int i = 0; i < table.Length; i++)
                {
                    OpCodeTypeInfo info;
                    table[i] = known.TryGetValue(i, out info) ? info : new OpCodeTypeInfo("illegal", OperandType.InlineNone, 1);
                }
                return table;
            }
        }
    }
}
