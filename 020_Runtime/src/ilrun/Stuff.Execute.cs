using System;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;
using Op = Ilrun.ILOpCode;

namespace Ilrun
{
    internal static partial class Stuff
    {
        /// <summary>
        /// Interprets the method of <paramref name="frame"/> with <paramref name="args"/> until it returns (its result,
        /// or null for void) or throws an exception its handlers do not catch (an <see cref="InterpreterException"/>).
        /// </summary>
        internal static Slot ExecuteWorker(VirtualMachine vm, IVirtualStackFrame frame, CallArgs args)
        {
            var state = new VirtualState(vm, frame, args);
            while (!state.HasCompleted)
            {
                try
                {
                    Op opCode;
                    ExecuteInstructionWorker(state, out opCode, pendingException: null);
                }
                catch (InvalidOpCodeException)
                {
                    throw vm.GetBuiltInSystemException(KnownType.EE_InvalidProgramException);
                }
                catch (InterpreterException e)
                {
                    state.OnException(e.ExceptionSlot, null);
                }
            }
            return state.ReturnValue;
        }

        /// <summary>
        /// Executes the instruction at the frame's IP and moves the IP past it (or to its branch target).
        /// <paramref name="pendingException"/> is the exception a rethrow in a catch block throws again.
        /// </summary>
        internal static void ExecuteInstructionWorker(VirtualState state, out Op opCode, Slot pendingException)
        {
            VirtualMachine vm = state.VM;
            IVirtualStackFrame frame = state.Frame;
            byte[] il = state.ILCode;
            int ip = frame.IP;
            if (ip < 0 || ip >= il.Length)
            {
                throw new InvalidOpCodeException();
            }

            vm.IncrementInstructionCount();

            // Prefixes run with the instruction they prefix; "constrained." names the type "this" points to.
            Type constrainedType = null;
            int code;
            while (true)
            {
                code = il[ip];
                if (code == 0xFE && il[ip + 1] == ((int)Op.CEE_CONSTRAINED & 0xFF))
                {
                    constrainedType = state.ResolveType(BitConverter.ToInt32(il, ip + 2));
                    ip += 6;
                }
                else if (code == 0xFE && (il[ip + 1] == ((int)Op.CEE_VOLATILE & 0xFF) || il[ip + 1] == ((int)Op.CEE_TAIL & 0xFF) || il[ip + 1] == ((int)Op.CEE_READONLY & 0xFF)))
                {
                    ip += 2;
                }
                else if (code == 0xFE && il[ip + 1] == ((int)Op.CEE_UNALIGNED & 0xFF))
                {
                    ip += 3;
                }
                else
                {
                    break;
                }
            }
            ip++;
            if (code == 0xFE)
            {
                code = 0x100 + il[ip++];
            }
            opCode = (Op)code;
            OpCodeTypeInfo info = code < GenTables.opCodeTypeInfo.Length ? GenTables.opCodeTypeInfo[code] : null;
            if (info == null || info.Name == "illegal")
            {
                throw new InvalidOpCodeException();
            }

            // The operand, and where the next instruction starts.
            long operand = 0;
            int[] switchTargets = null;
            switch (info.OperandType)
            {
                case System.Reflection.Emit.OperandType.ShortInlineBrTarget:
                case System.Reflection.Emit.OperandType.ShortInlineI:
                    operand = (sbyte)il[ip];
                    ip += 1;
                    break;
                case System.Reflection.Emit.OperandType.ShortInlineVar:
                    operand = il[ip];
                    ip += 1;
                    break;
                case System.Reflection.Emit.OperandType.InlineVar:
                    operand = BitConverter.ToUInt16(il, ip);
                    ip += 2;
                    break;
                case System.Reflection.Emit.OperandType.InlineI8:
                case System.Reflection.Emit.OperandType.InlineR:
                    operand = BitConverter.ToInt64(il, ip);
                    ip += 8;
                    break;
                case System.Reflection.Emit.OperandType.InlineSwitch:
                    int count = BitConverter.ToInt32(il, ip);
                    ip += 4;
                    switchTargets = new int[count];
                    for (int i = 0; i < count; i++)
                    {
                        switchTargets[i] = BitConverter.ToInt32(il, ip + 4 * i);
                    }
                    ip += 4 * count;
                    for (int i = 0; i < count; i++)
                    {
                        switchTargets[i] += ip;
                    }
                    break;
                case System.Reflection.Emit.OperandType.InlineNone:
                    break;
                default:
                    // InlineBrTarget, InlineI, ShortInlineR, InlineField, InlineMethod, InlineSig, InlineString,
                    // InlineTok, InlineType: four bytes.
                    operand = BitConverter.ToInt32(il, ip);
                    ip += 4;
                    break;
            }
            int token = (int)operand;
            int target = ip + (int)operand;

            // The IP stays on the instruction while it runs (a call, an exception and a leave look at where they are);
            // it moves past it afterwards unless the instruction moved it.
            try
            {
                if (!Execute(state, opCode, operand, token, target, switchTargets, constrainedType, pendingException))
                {
                    frame.IP = ip;
                }
            }
            catch (Exception e) when (e is ArithmeticException || e is InvalidCastException)
            {
                // Checked arithmetic, division by zero and failed casts (AssertThrowIsInst) raised in the host:
                // the interpreted code sees the same exception.
                throw DefaultHostUtility.GetExceptionFromHostException(vm, e, null);
            }
        }

        /// <returns>Whether the instruction moved the IP itself (a branch taken, leave, endfinally, endfilter).</returns>
        private static bool Execute(VirtualState state, Op opCode, long operand, int token, int target, int[] switchTargets, Type constrainedType, Slot pendingException)
        {
            VirtualMachine vm = state.VM;
            IVirtualStackFrame frame = state.Frame;
            IArithmeticProvider arithmetic = state.ArithmeticProvider;
            switch (opCode)
            {
                case Op.CEE_NOP:
                case Op.CEE_BREAK:
                    break;

                // ---- arguments and locals ----
                case Op.CEE_LDARG_0: state.LdArg(0); CopyValueOnTop(state); break;
                case Op.CEE_LDARG_1: state.LdArg(1); CopyValueOnTop(state); break;
                case Op.CEE_LDARG_2: state.LdArg(2); CopyValueOnTop(state); break;
                case Op.CEE_LDARG_3: state.LdArg(3); CopyValueOnTop(state); break;
                case Op.CEE_LDARG_S:
                case Op.CEE_LDARG: state.LdArg((int)operand); CopyValueOnTop(state); break;
                case Op.CEE_LDARGA_S:
                case Op.CEE_LDARGA: state.LdArgA((int)operand); break;
                case Op.CEE_STARG_S:
                case Op.CEE_STARG: state.StArg((int)operand); break;
                case Op.CEE_LDLOC_0: state.LdLoc(0); CopyValueOnTop(state); break;
                case Op.CEE_LDLOC_1: state.LdLoc(1); CopyValueOnTop(state); break;
                case Op.CEE_LDLOC_2: state.LdLoc(2); CopyValueOnTop(state); break;
                case Op.CEE_LDLOC_3: state.LdLoc(3); CopyValueOnTop(state); break;
                case Op.CEE_LDLOC_S:
                case Op.CEE_LDLOC: state.LdLoc((int)operand); CopyValueOnTop(state); break;
                case Op.CEE_LDLOCA_S:
                case Op.CEE_LDLOCA: state.LdLocA((int)operand); break;
                case Op.CEE_STLOC_0: state.StLoc(0); break;
                case Op.CEE_STLOC_1: state.StLoc(1); break;
                case Op.CEE_STLOC_2: state.StLoc(2); break;
                case Op.CEE_STLOC_3: state.StLoc(3); break;
                case Op.CEE_STLOC_S:
                case Op.CEE_STLOC: state.StLoc((int)operand); break;

                // ---- constants ----
                case Op.CEE_LDNULL: state.LdNull(); break;
                case Op.CEE_LDC_I4_M1: state.LdcI4(-1); break;
                case Op.CEE_LDC_I4_0: state.LdcI4(0); break;
                case Op.CEE_LDC_I4_1: state.LdcI4(1); break;
                case Op.CEE_LDC_I4_2: state.LdcI4(2); break;
                case Op.CEE_LDC_I4_3: state.LdcI4(3); break;
                case Op.CEE_LDC_I4_4: state.LdcI4(4); break;
                case Op.CEE_LDC_I4_5: state.LdcI4(5); break;
                case Op.CEE_LDC_I4_6: state.LdcI4(6); break;
                case Op.CEE_LDC_I4_7: state.LdcI4(7); break;
                case Op.CEE_LDC_I4_8: state.LdcI4(8); break;
                case Op.CEE_LDC_I4_S:
                case Op.CEE_LDC_I4: state.LdcI4((int)operand); break;
                case Op.CEE_LDC_I8: state.LdcI8(operand); break;
                case Op.CEE_LDC_R4: state.LoadFloat(BitConverter.ToSingle(BitConverter.GetBytes((int)operand), 0)); break;
                case Op.CEE_LDC_R8: state.LoadDouble(BitConverter.Int64BitsToDouble(operand)); break;
                case Op.CEE_LDSTR: state.LdStr(state.Method.Module.ResolveString(token)); break;

                // ---- stack ----
                case Op.CEE_DUP: state.Dup(); break;
                case Op.CEE_POP: state.DirectPop(); break;

                // ---- branches ----
                case Op.CEE_BR_S:
                case Op.CEE_BR: return Jump(frame, target);
                case Op.CEE_BRFALSE_S:
                case Op.CEE_BRFALSE: return arithmetic.BrFalse(vm, state.DirectPop()) && Jump(frame, target);
                case Op.CEE_BRTRUE_S:
                case Op.CEE_BRTRUE: return arithmetic.BrTrue(vm, state.DirectPop()) && Jump(frame, target);
                case Op.CEE_BEQ_S:
                case Op.CEE_BEQ: return Branch(state, arithmetic.Beq, target);
                case Op.CEE_BGE_S:
                case Op.CEE_BGE: return Branch(state, arithmetic.Bge, target);
                case Op.CEE_BGT_S:
                case Op.CEE_BGT: return Branch(state, arithmetic.Bgt, target);
                case Op.CEE_BLE_S:
                case Op.CEE_BLE: return Branch(state, arithmetic.Ble, target);
                case Op.CEE_BLT_S:
                case Op.CEE_BLT: return Branch(state, arithmetic.Blt, target);
                case Op.CEE_BNE_UN_S:
                case Op.CEE_BNE_UN: return Branch(state, arithmetic.BneUn, target);
                case Op.CEE_BGE_UN_S:
                case Op.CEE_BGE_UN: return Branch(state, arithmetic.BgeUn, target);
                case Op.CEE_BGT_UN_S:
                case Op.CEE_BGT_UN: return Branch(state, arithmetic.BgtUn, target);
                case Op.CEE_BLE_UN_S:
                case Op.CEE_BLE_UN: return Branch(state, arithmetic.BleUn, target);
                case Op.CEE_BLT_UN_S:
                case Op.CEE_BLT_UN: return Branch(state, arithmetic.BltUn, target);
                case Op.CEE_SWITCH:
                {
                    int index = SlotDecoder.GetAsInt32(state.DirectPop());
                    return index >= 0 && index < switchTargets.Length && Jump(frame, switchTargets[index]);
                }

                // ---- arithmetic, bitwise, comparisons, conversions ----
                case Op.CEE_ADD: state.DoBinaryOperation2(arithmetic.Add); break;
                case Op.CEE_ADD_OVF: state.DoBinaryOperation2(arithmetic.AddOvf); break;
                case Op.CEE_ADD_OVF_UN: state.DoBinaryOperation2(arithmetic.AddOvfUn); break;
                case Op.CEE_SUB: state.DoBinaryOperation2(arithmetic.Sub); break;
                case Op.CEE_SUB_OVF: state.DoBinaryOperation2(arithmetic.SubOvf); break;
                case Op.CEE_SUB_OVF_UN: state.DoBinaryOperation2(arithmetic.SubOvfUn); break;
                case Op.CEE_MUL: state.DoBinaryOperation2(arithmetic.Mul); break;
                case Op.CEE_MUL_OVF: state.DoBinaryOperation2(arithmetic.MulOvf); break;
                case Op.CEE_MUL_OVF_UN: state.DoBinaryOperation2(arithmetic.MulOvfUn); break;
                case Op.CEE_DIV: state.DoBinaryOperation2(arithmetic.Div); break;
                case Op.CEE_DIV_UN: state.DoBinaryOperation2(arithmetic.DivUn); break;
                case Op.CEE_REM: state.DoBinaryOperation2(arithmetic.Rem); break;
                case Op.CEE_REM_UN: state.DoBinaryOperation2(arithmetic.RemUn); break;
                case Op.CEE_AND: state.DoBinaryOperation2(arithmetic.And); break;
                case Op.CEE_OR: state.DoBinaryOperation2(arithmetic.Or); break;
                case Op.CEE_XOR: state.DoBinaryOperation2(arithmetic.Xor); break;
                case Op.CEE_SHL: state.DoBinaryOperation2(arithmetic.Shl); break;
                case Op.CEE_SHR: state.DoBinaryOperation2(arithmetic.Shr); break;
                case Op.CEE_SHR_UN: state.DoBinaryOperation2(arithmetic.ShrUn); break;
                case Op.CEE_NEG: state.Negate(); break;
                case Op.CEE_NOT: state.Not(); break;
                case Op.CEE_CEQ: state.PushComparisonOperation(arithmetic.Beq); break;
                case Op.CEE_CGT: state.PushComparisonOperation(arithmetic.Bgt); break;
                case Op.CEE_CGT_UN: state.PushComparisonOperation(arithmetic.BgtUn); break;
                case Op.CEE_CLT: state.PushComparisonOperation(arithmetic.Blt); break;
                case Op.CEE_CLT_UN: state.PushComparisonOperation(arithmetic.BltUn); break;
                case Op.CEE_CKFINITE:
                {
                    Slot value = state.DirectPeek();
                    double d = SlotDecoder.GetAsPrimitive(value).ValueAsDouble;
                    if (double.IsNaN(d) || double.IsInfinity(d))
                    {
                        throw vm.GetBuiltInSystemException(KnownType.System_ArithmeticException);
                    }
                    break;
                }
                case Op.CEE_CONV_I1: state.ConvertUnsafe(CorElementType.I1); break;
                case Op.CEE_CONV_I2: state.ConvertUnsafe(CorElementType.I2); break;
                case Op.CEE_CONV_I4: state.ConvertUnsafe(CorElementType.I4); break;
                case Op.CEE_CONV_I8: state.ConvertUnsafe(CorElementType.I8); break;
                case Op.CEE_CONV_U1: state.ConvertUnsafe(CorElementType.U1); break;
                case Op.CEE_CONV_U2: state.ConvertUnsafe(CorElementType.U2); break;
                case Op.CEE_CONV_U4: state.ConvertUnsafe(CorElementType.U4); break;
                case Op.CEE_CONV_U8: state.ConvertUnsafe(CorElementType.U8); break;
                case Op.CEE_CONV_I: state.ConvertUnsafe(CorElementType.I); break;
                case Op.CEE_CONV_U: state.ConvertUnsafe(CorElementType.U); break;
                case Op.CEE_CONV_R4: state.ConvertUnsafe(CorElementType.R4); break;
                case Op.CEE_CONV_R8: state.ConvertUnsafe(CorElementType.R8); break;
                case Op.CEE_CONV_R_UN:
                {
                    PrimitiveValue pv = SlotDecoder.GetAsPrimitive(state.DirectPop());
                    state.DirectPush(Utility.GetSlotForPrimitive(vm.SlotFactory, new PrimitiveValue((double)pv.ValueAsUInt64)));
                    break;
                }
                case Op.CEE_CONV_OVF_I1: state.ConvertSafe(CorElementType.I1, true); break;
                case Op.CEE_CONV_OVF_I2: state.ConvertSafe(CorElementType.I2, true); break;
                case Op.CEE_CONV_OVF_I4: state.ConvertSafe(CorElementType.I4, true); break;
                case Op.CEE_CONV_OVF_I8: state.ConvertSafe(CorElementType.I8, true); break;
                case Op.CEE_CONV_OVF_U1: state.ConvertSafe(CorElementType.U1, true); break;
                case Op.CEE_CONV_OVF_U2: state.ConvertSafe(CorElementType.U2, true); break;
                case Op.CEE_CONV_OVF_U4: state.ConvertSafe(CorElementType.U4, true); break;
                case Op.CEE_CONV_OVF_U8: state.ConvertSafe(CorElementType.U8, true); break;
                case Op.CEE_CONV_OVF_I: state.ConvertSafe(CorElementType.I, true); break;
                case Op.CEE_CONV_OVF_U: state.ConvertSafe(CorElementType.U, true); break;
                case Op.CEE_CONV_OVF_I1_UN: state.ConvertSafe(CorElementType.I1, false); break;
                case Op.CEE_CONV_OVF_I2_UN: state.ConvertSafe(CorElementType.I2, false); break;
                case Op.CEE_CONV_OVF_I4_UN: state.ConvertSafe(CorElementType.I4, false); break;
                case Op.CEE_CONV_OVF_I8_UN: state.ConvertSafe(CorElementType.I8, false); break;
                case Op.CEE_CONV_OVF_U1_UN: state.ConvertSafe(CorElementType.U1, false); break;
                case Op.CEE_CONV_OVF_U2_UN: state.ConvertSafe(CorElementType.U2, false); break;
                case Op.CEE_CONV_OVF_U4_UN: state.ConvertSafe(CorElementType.U4, false); break;
                case Op.CEE_CONV_OVF_U8_UN: state.ConvertSafe(CorElementType.U8, false); break;
                case Op.CEE_CONV_OVF_I_UN: state.ConvertSafe(CorElementType.I, false); break;
                case Op.CEE_CONV_OVF_U_UN: state.ConvertSafe(CorElementType.U, false); break;

                // ---- indirection ----
                case Op.CEE_LDIND_I1: state.LdInd(CorElementType.I1); break;
                case Op.CEE_LDIND_U1: state.LdInd(CorElementType.U1); break;
                case Op.CEE_LDIND_I2: state.LdInd(CorElementType.I2); break;
                case Op.CEE_LDIND_U2: state.LdInd(CorElementType.U2); break;
                case Op.CEE_LDIND_I4: state.LdInd(CorElementType.I4); break;
                case Op.CEE_LDIND_U4: state.LdInd(CorElementType.U4); break;
                case Op.CEE_LDIND_I8: state.LdInd(CorElementType.I8); break;
                case Op.CEE_LDIND_I: state.LdInd(CorElementType.I); break;
                case Op.CEE_LDIND_R4: state.LdInd(CorElementType.R4); break;
                case Op.CEE_LDIND_R8: state.LdInd(CorElementType.R8); break;
                case Op.CEE_LDIND_REF: state.LdInd(CorElementType.Object); break;
                case Op.CEE_STIND_I1: state.StInd(CorElementType.I1); break;
                case Op.CEE_STIND_I2: state.StInd(CorElementType.I2); break;
                case Op.CEE_STIND_I4: state.StInd(CorElementType.I4); break;
                case Op.CEE_STIND_I8: state.StInd(CorElementType.I8); break;
                case Op.CEE_STIND_I: state.StInd(CorElementType.I); break;
                case Op.CEE_STIND_R4: state.StInd(CorElementType.R4); break;
                case Op.CEE_STIND_R8: state.StInd(CorElementType.R8); break;
                case Op.CEE_STIND_REF: state.StInd(CorElementType.Object); break;
                case Op.CEE_LOCALLOC: state.LocAlloc(); break;

                // ---- objects and value types ----
                case Op.CEE_LDOBJ: state.LdObj(state.ResolveType(token)); CopyValueOnTop(state); break;
                case Op.CEE_STOBJ: state.StObj(state.ResolveType(token)); break;
                case Op.CEE_INITOBJ: state.InitObj(state.ResolveType(token)); break;
                case Op.CEE_SIZEOF: state.SizeOf(state.ResolveType(token)); break;
                case Op.CEE_BOX: state.Box(state.ResolveType(token)); break;
                case Op.CEE_UNBOX: state.Unbox(state.ResolveType(token)); break;
                case Op.CEE_UNBOX_ANY: state.UnboxAny(state.ResolveType(token)); break;
                case Op.CEE_CASTCLASS:
                {
                    Type type = state.ResolveType(token);
                    Slot obj = state.DirectPeek();
                    if (!obj.IsNull() && !IsInst(obj, type, true, fAllowTransparentProxy: true))
                    {
                        throw vm.GetBuiltInSystemException(KnownType.InvalidCastException);
                    }
                    break;
                }
                case Op.CEE_ISINST:
                {
                    Type type = state.ResolveType(token);
                    Slot obj = state.DirectPop();
                    state.DirectPush(obj.IsNull() || IsInst(obj, type, true, fAllowTransparentProxy: true) ? obj : Utility.GetSlotForNull(vm.SlotFactory));
                    break;
                }
                case Op.CEE_LDFLD: state.LdFld(state.ResolveField(token)); CopyValueOnTop(state); break;
                case Op.CEE_LDFLDA: state.LdFldA(state.ResolveField(token)); break;
                case Op.CEE_STFLD: state.StFld(state.ResolveField(token)); break;
                case Op.CEE_LDSFLD: state.LoadStaticField(state.ResolveField(token)); CopyValueOnTop(state); break;
                case Op.CEE_LDSFLDA: state.LoadStaticFieldAddress(state.ResolveField(token)); break;
                case Op.CEE_STSFLD: state.StSFld(state.ResolveField(token)); break;
                case Op.CEE_LDTOKEN:
                {
                    MemberInfo member = state.ResolveMemberRef(token);
                    if (member is Type)
                    {
                        state.LdToken((Type)member);
                    }
                    else if (member is FieldInfo)
                    {
                        state.LdToken((FieldInfo)member);
                    }
                    else
                    {
                        state.LdToken((MethodBase)member);
                    }
                    break;
                }
                case Op.CEE_LDFTN: state.LdFtn(state.ResolveMethod(token)); break;
                case Op.CEE_LDVIRTFTN: state.LdVirtFtn(state.ResolveMethod(token)); break;

                // ---- arrays ----
                case Op.CEE_NEWARR: state.NewArr(state.ResolveType(token)); break;
                case Op.CEE_LDLEN: state.LdLen(); break;
                case Op.CEE_LDELEMA: state.LdElemA(state.ResolveType(token)); break;
                case Op.CEE_LDELEM_I1:
                case Op.CEE_LDELEM_U1:
                case Op.CEE_LDELEM_I2:
                case Op.CEE_LDELEM_U2:
                case Op.CEE_LDELEM_I4:
                case Op.CEE_LDELEM_U4:
                case Op.CEE_LDELEM_I8:
                case Op.CEE_LDELEM_I:
                case Op.CEE_LDELEM_R4:
                case Op.CEE_LDELEM_R8:
                case Op.CEE_LDELEM_REF:
                case Op.CEE_LDELEM:
                    state.LoadArrayElement();
                    CopyValueOnTop(state);
                    break;
                case Op.CEE_STELEM_I1:
                case Op.CEE_STELEM_I2:
                case Op.CEE_STELEM_I4:
                case Op.CEE_STELEM_I8:
                case Op.CEE_STELEM_I:
                case Op.CEE_STELEM_R4:
                case Op.CEE_STELEM_R8:
                case Op.CEE_STELEM_REF:
                case Op.CEE_STELEM:
                    state.StoreArrayElement();
                    break;

                // ---- calls ----
                case Op.CEE_CALL: Call(state, state.ResolveMethod(token), false, null); break;
                case Op.CEE_CALLVIRT: Call(state, state.ResolveMethod(token), true, constrainedType); break;
                case Op.CEE_NEWOBJ: NewObj(state, state.ResolveMethod(token)); break;
                case Op.CEE_RET:
                {
                    if (!state.CanReturn)
                    {
                        throw new InterpreterExecutionException("ret inside a protected region of " + state.Method.Name);
                    }
                    Slot result = null;
                    if (Utility.HasReturnValue(state.Method))
                    {
                        result = vm.TryAutoMarshal(state.DirectPop(), ((MethodInfo)state.Method).ReturnType);
                    }
                    state.SetReturnValue(result);
                    break;
                }

                // ---- exceptions ----
                case Op.CEE_THROW: state.Throw(); break;
                case Op.CEE_RETHROW:
                    if (pendingException == null)
                    {
                        throw new InterpreterExecutionException("rethrow outside a catch block");
                    }
                    throw vm.GetInterpreterException(pendingException);
                case Op.CEE_LEAVE_S:
                case Op.CEE_LEAVE: state.OnLeave(target); return true;
                case Op.CEE_ENDFINALLY: state.OnEndFinally(); return true;
                case Op.CEE_ENDFILTER:
                    // The filter's verdict stays on the stack for the caller to read.
                    return true;

                default:
                    throw new UnsupportedInterpreterOperationException("The interpreter does not run " + GenTables.opCodeTypeInfo[(int)opCode].Name);
            }
            return false;
        }

        private static bool Jump(IVirtualStackFrame frame, int target)
        {
            frame.IP = target;
            return true;
        }

        /// <summary>A value type read from a local, an argument, a field or an element is a copy of it (a reference stays itself).</summary>
        private static void CopyValueOnTop(VirtualState state)
        {
            Slot value = state.DirectPop();
            state.DirectPush(value.GetTypeX().IsByRef ? value : value.MakeValueTypeCopy());
        }

        private static bool Branch(VirtualState state, VirtualState.ComparisonOperation comparison, int target)
        {
            return state.DoComparisonOperation(comparison) && Jump(state.Frame, target);
        }

        /// <summary>call and callvirt: pops the arguments (and "this"), dispatches a virtual call on the runtime type of
        /// "this", runs the method and pushes its result.</summary>
        private static void Call(VirtualState state, MethodBase method, bool isVirtual, Type constrainedType)
        {
            VirtualMachine vm = state.VM;
            CallArgs args = CallArgs.PopArgs(state, method);
            if (!method.IsStatic)
            {
                vm.VerifySlotNonNull(args.This);
                var methodInfo = method as MethodInfo;
                if (constrainedType != null)
                {
                    // "this" points to a constrainedType: a reference is loaded and called virtually; a value type's
                    // own method gets the pointer, an inherited one (Object.ToString ...) a boxed copy.
                    Slot value = args.This.LoadIndirect();
                    if (!constrainedType.IsValueType)
                    {
                        args.This = value;
                    }
                    else if (methodInfo != null && method.IsVirtual)
                    {
                        method = vm.ResolveVirtual(value, methodInfo);
                        if (!method.DeclaringType.Equals(constrainedType))
                        {
                            args.This = vm.SlotFactory.CreateBox(value.MakeValueTypeCopy());
                        }
                        isVirtual = false;
                    }
                }
                if (isVirtual && methodInfo != null && method.IsVirtual)
                {
                    Slot target = args.This.GetTypeX().IsByRef ? args.This.LoadIndirect() : args.This;
                    if (!target.GetTypeX().IsValueType || target.IsBox)
                    {
                        method = vm.ResolveVirtual(target, methodInfo);
                    }
                }
            }
            Slot result = vm.ExecuteMethod(method, args);
            if (Utility.HasReturnValue(method))
            {
                state.DirectPush(result);
            }
        }

        /// <summary>newobj: pops the constructor's arguments, and runs it on a new object (or value); pushes that.</summary>
        private static void NewObj(VirtualState state, MethodBase constructor)
        {
            VirtualMachine vm = state.VM;
            Type type = constructor.DeclaringType;
            var args = new Slot[constructor.GetParameters().Length];
            for (int i = args.Length - 1; i >= 0; i--)
            {
                args[i] = state.DirectPop();
            }
            if (type.IsArray)
            {
                // The runtime's constructors of multi-dimensional arrays take the lengths (or bounds and lengths).
                int rank = type.GetArrayRank();
                var dims = new int[rank];
                var lowerBounds = new int[rank];
                bool withBounds = args.Length == 2 * rank;
                for (int i = 0; i < rank; i++)
                {
                    lowerBounds[i] = withBounds ? SlotDecoder.GetAsInt32(args[2 * i]) : 0;
                    dims[i] = SlotDecoder.GetAsInt32(args[withBounds ? 2 * i + 1 : i]);
                }
                state.DirectPush(vm.SlotFactory.CreateArray(type.GetElementType(), dims, lowerBounds));
                return;
            }
            Slot result = vm.ExecuteMethod(constructor, new CallArgs(null, args));
            state.DirectPush(result);
        }
    }
}
