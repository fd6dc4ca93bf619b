/*
 * Interprets one method's IL against a virtual stack frame. The constructor loads the method body,
 * IL bytes and exception clauses, then initialises the frame with the call arguments. Each opcode
 * method then pops its operands from the frame's evaluation stack and pushes its result. Operands
 * come off in reverse of push order, so the binary and comparison helpers pass them back in push
 * order. Values, types, static fields and arithmetic go through the virtual machine's slot
 * factory, type universe and host. Leave, endfinally and thrown exceptions walk the clause list
 * explicitly, running finally, filter and catch blocks one instruction at a time until their
 * closing opcode.
 */
namespace Ilrun
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection.Adds;
    using static Stuff;
    using TMetadata = Microsoft.VisualStudio.Debugger.Metadata;

    internal class VirtualState
    {
        private VirtualMachine m_vm;

        // State that's the same between all frames for this method
        private IVirtualStackFrame m_frame; // top frame, current frame we're executing

        /// <summary>
        /// Raw IL of the method, operand bytes included; exposed through ILCode and ILCodeDebug.
        /// </summary>
        private byte[] m_ilCode;
        private TMetadata.MethodBase m_method; // method this instance is interpreting
        /// <summary>
        /// Set only by SetReturnValue; together with m_hasThrown it drives HasCompleted.
        /// </summary>
        private bool m_hasReturned;

        // State that's in the current stackframe
        private Slot m_returnValue; // the return value, only valid after return opcode
        /// <summary>
        /// Set only by OnException when it rethrows with no stop clause, that is when the exception
        /// leaves the whole method rather than a handler being run from inside it.
        /// </summary>
        private bool m_hasThrown;
        private TMetadata.MethodBody m_methodBody;
        private int m_internalPC;
        /// <summary>
        /// Exception clauses in metadata order; stays null when the body cannot list them, which
        /// every EH method below treats as exception handling being unsupported.
        /// </summary>
        private IList<TMetadata.ExceptionHandlingClause> m_excClauses;

        private readonly TokenResolver m_tokenResolver;

        internal VirtualState(VirtualMachine virtualMachine, IVirtualStackFrame frame, CallArgs args)
        {
            // The resolver is bound to the frame's method here; ResolveType, ResolveMethod,
            // ResolveField and ResolveMemberRef all forward to it.
            m_tokenResolver = virtualMachine.GetTokenResolver(frame.Method);

            TMetadata.MethodBase method = frame.Method;
            TMetadata.MethodBody methodBody;
            try
            {
                methodBody = method.GetMethodBody();
            }
            catch (System.InvalidOperationException)
            {
                // A metadata failure while reading the body is reported against the method's
                // assembly instead of surfacing as the raw InvalidOperationException.
                throw new InvalidMetadataException(method.Module.Assembly);
            }

            // A method with no IL body cannot be interpreted; the exception also records whether
            // the receiver is a COM object, and a call with no This counts as not COM.
            if (methodBody == null)
            {
                bool isAComObj = args.This != null && args.This.IsComObject;
                throw new NativeMethodException(method, isAComObj);
            }

            // The frame is only initialised with the arguments once an IL body is known to exist,
            // so a rejected method leaves this constructor without touching the frame.
            frame.InitForInterpretation(args);

            m_method = method;
            m_vm = virtualMachine;
            m_frame = frame;
            m_ilCode = methodBody.GetILAsByteArray();
            m_methodBody = methodBody;

            // If the body cannot supply its clauses, m_excClauses stays null: CanReturn then
            // answers true, OnLeave runs no finally blocks, OnEndFinally throws and OnException
            // rethrows without searching.
            try
            {
                m_excClauses = m_methodBody.ExceptionHandlingClauses;
            }
            catch (System.NotImplementedException)
            {
            }
        }

        public VirtualMachine VM
        {
            get { return m_vm; }
        }

        private IVirtualStackFrame CurrentFrame
        {
            get { return m_frame; }
        }

        /// <summary>
        /// Push, Pop and Peek all act on the evaluation stack of the single frame held since
        /// construction.
        /// </summary>
        private void Push(Slot s)
        {
            CurrentFrame.Push(s);
        }

        private Slot Pop()
        {
            return CurrentFrame.Pop();
        }

        private Slot Peek()
        {
            return CurrentFrame.Peek();
        }

        /// <summary>
        /// The Direct* wrappers expose the private stack operations to callers outside the class.
        /// </summary>
        public Slot DirectPop()
        {
            return Pop();
        }

        public Slot DirectPeek()
        {
            return Peek();
        }

        public void DirectPush(Slot slotValue)
        {
            Push(slotValue);
        }

        /// <summary>
        /// Pops the top slot and pushes it back twice, leaving two stack entries for it.
        /// </summary>
        public void Dup()
        {
            Slot s = Pop();
            Push(s);
            Push(s);
        }

        public void LdNull()
        {
            Slot value = Utility.GetSlotForNull(VM.SlotFactory);
            Push(value);
        }

        public void LdStr(string value)
        {
            Slot stringRef = Utility.GetSlotForString(VM.SlotFactory, value);
            Push(stringRef);
        }

        public void LdcI4(int value)
        {
            Slot slotInt = Utility.GetSlotForInteger(VM.SlotFactory, value);
            Push(slotInt);
        }

        public void LdcI8(long value)
        {
            Slot slotInt = Utility.GetSlotForObject(VM.SlotFactory, value);
            Push(slotInt);
        }

        public void LoadDouble(double value)
        {
            Slot slotFloat = Utility.GetSlotForObject(VM.SlotFactory, value);
            Push(slotFloat);
        }

        public void LoadFloat(float value)
        {
            Slot slotFloat = Utility.GetSlotForObject(VM.SlotFactory, value);
            Push(slotFloat);
        }

        /// <summary>
        /// Stores the popped value into the local as-is; unlike StArg, no marshalling to a declared
        /// type is applied.
        /// </summary>
        public void StLoc(int localIndex)
        {
            Slot s = Pop();

            if (DebugOptions.OutputLoadStore)
            {
            }

            CurrentFrame.SetLocalVariable(localIndex, s);
        }

        public void LdLoc(int localIndex)
        {
            Slot local = CurrentFrame.GetLocalVariable(localIndex);

            if (DebugOptions.OutputLoadStore)
            {
            }

            Push(local);
        }

        public void StArg(int argumentIndex)
        {
            Slot argument = Pop();

            if (DebugOptions.OutputLoadStore)
            {
            }

            // The value is passed through TryAutoMarshal against the parameter's declared type
            // before storing, as StFld, StSFld and StObj do for their targets.
            TMetadata.Type argType = Utility.GetArgType(Method, argumentIndex);
            argument = VM.TryAutoMarshal(argument, argType);

            CurrentFrame.SetArgument(argumentIndex, argument);
        }

        public void LdArg(int argumentIndex)
        {
            Slot argument = CurrentFrame.GetArgument(argumentIndex);

            if (DebugOptions.OutputLoadStore)
            {
            }

            Push(argument);
        }

        /// <summary>
        /// Pushes an address slot for the local rather than its value, for later use by indirect
        /// loads and stores such as LdInd, StInd, LdObj, StObj or InitObj.
        /// </summary>
        public void LdLocA(int localIndex)
        {
            Slot local = CurrentFrame.GetLocalVariableAddress(localIndex);
            Push(local);
        }

        public void LdArgA(int argumentIndex)
        {
            Slot argument = CurrentFrame.GetArgumentAddress(argumentIndex);
            Push(argument);
        }

        /// <summary>
        /// IL pushes the address first and the value second, so the value is popped first. For a
        /// primitive targetType the address is reinterpreted as a pointer to that built-in type and
        /// the value is marshalled to the pointer's element type before storing; other types store
        /// through the address slot unchanged.
        /// </summary>
        public void StInd(CorElementType targetType)
        {
            Slot valueSlot = Pop();
            Slot addressSlot = Pop();
            m_vm.VerifySlotNonNull(addressSlot);

            if (Utility.IsPrimitive(targetType))
            {
                // pointer conversion
                TMetadata.Type pointerType = m_vm.TypeUniverse.GetBuiltInType(targetType).MakePointerType();
                Slot addressAsPrimitive = addressSlot.ConvertToPointer(pointerType);
                valueSlot = m_vm.TryAutoMarshal(valueSlot, pointerType.GetElementType());
                addressAsPrimitive.StoreIndirect(valueSlot);
            }
            else
            {
                addressSlot.StoreIndirect(valueSlot);
            }
        }

        /// <summary>
        /// Mirrors StInd: for a primitive targetType the popped address is viewed as a pointer to
        /// that built-in type before loading, while other types load through the address slot
        /// unchanged.
        /// </summary>
        public void LdInd(CorElementType targetType)
        {
            Slot addressSlot = Pop();
            m_vm.VerifySlotNonNull(addressSlot);
            Slot valueSlot;

            if (Utility.IsPrimitive(targetType))
            {
                // pointer conversion
                TMetadata.Type pointerType = m_vm.TypeUniverse.GetBuiltInType(targetType).MakePointerType();
                Slot addresAsPrimitive = addressSlot.ConvertToPointer(pointerType);
                valueSlot = addresAsPrimitive.LoadIndirect();
            }
            else
            {
                valueSlot = addressSlot.LoadIndirect();
            }

            Push(valueSlot);
        }


        public void Box(TMetadata.Type tx)
        {
            Slot val = Pop();

            Slot box = Utility.Box(VM, val, tx);

            Push(box);
        }

        /// <summary>
        /// Only an exact type match unboxes here. A boxed enum asked for as its underlying type,
        /// which UnboxAny accepts, raises InvalidCastException in this method.
        /// </summary>
        public void Unbox(TMetadata.Type tx)
        {
            Slot box = Pop();
            VM.VerifySlotNonNull(box);

            if (!box.GetTypeX().Equals(tx))
            {
                throw VM.GetBuiltInSystemException(KnownType.InvalidCastException);
            }

            Push(box.GetUnboxValue());
        }

        /// <summary>
        /// For value-type targets, an exact match unboxes directly and a boxed enum whose
        /// underlying type equals t is re-wrapped as a plain primitive. A Nullable&lt;T&gt; target
        /// is built from the boxed T, and any other pairing raises InvalidCastException.
        /// Reference-type targets act as a cast: the object is pushed unchanged if IsInst accepts
        /// it, otherwise InvalidCastException is thrown.
        /// </summary>
        internal void UnboxAny(TMetadata.Type t)
        {
            Slot obj = Pop();

            if (t.IsValueType)
            {
                if (!Utility.IsNullable(t))
                {
                    // Throw NRE if null
                    VM.VerifySlotNonNull(obj);
                }

                TMetadata.Type objType = obj.GetTypeX();

                if (!objType.Equals(t))
                {
                    // Check for enums
                    if (objType.IsEnum && Utility.GetUnderlyingEnumType(objType).Equals(t))
                    {
                        PrimitiveValue primVal = SlotDecoder.GetAsPrimitive(obj);
                        obj = Utility.GetSlotForPrimitive(obj.SlotFactory, primVal);
                        Push(obj);
                    }
                    else if (Utility.IsNullable(t) && !t.IsGenericTypeDefinition)
                        // Could be a nullable type already instantiated with proper arguments. Unboxing from T to Nullable<T> is allowed
                        // according to spec section III.4.32 unbox.any
                    {
                        // A null box becomes a freshly created Nullable<T> slot, pushed without
                        // running any constructor.
                        if (obj.IsNull())
                        {
                            Push(VM.SlotFactory.CreateValueType(t));
                        }
                        else
                        {
                            TMetadata.Type[] args = t.GetGenericArguments();
                            // The boxed type must be exactly the single generic argument. For
                            // example, a boxed Int32 unboxed as Nullable<Int32> passes, while a
                            // boxed Int16 does not.
                            if ((args.Length != 1) || !args[0].Equals(objType))
                            {
                                throw new InterpreterExecutionException("Type mismatch unboxing as Nullable<T>");
                            }

                            // The instance constructor taking T is looked up and executed through
                            // the virtual machine with the new slot as its receiver, so the
                            // Nullable<T> is filled in by its own constructor rather than by
                            // setting fields.
                            TMetadata.ConstructorInfo ctorInfo = t.GetConstructor(
                                TMetadata.BindingFlags.Public |
                                TMetadata.BindingFlags.NonPublic |
                                TMetadata.BindingFlags.Instance, null, args, null);
                            if (ctorInfo == null)
                            {
                                throw new AssertedInterpreterExecutionException("Could not find matching .ctor for Nullable<T>");
                            }

                            Slot obj2 = VM.SlotFactory.CreateValueType(t);
                            CallArgs callArgs = new CallArgs(obj2, new Slot[] { obj.GetUnboxValue() });
                            VM.ExecuteMethod(ctorInfo, callArgs);
                            Push(obj2);
                        }
                    }
                    else
                    {
                        throw VM.GetBuiltInSystemException(KnownType.InvalidCastException);
                    }
                }
                else
                {
                    Push(obj.GetUnboxValue());
                }
            }
            else if (Stuff.IsInst(obj, t, false))
            {
                Push(obj);
            }
            else
            {
                throw VM.GetBuiltInSystemException(KnownType.InvalidCastException);
            }
        }

        internal delegate Slot BinaryOperation2(VirtualMachine vm, Slot s1, Slot s2);

        /// <summary>
        /// Operands are popped right then left and handed to op in push order. For example, if IL
        /// pushes 7 then 2 before a subtraction, s1 is 2, s2 is 7, and op receives (7, 2).
        /// </summary>
        internal void DoBinaryOperation2(BinaryOperation2 op)
        {
            Slot s1;
            Slot s2;
            s1 = Pop();
            s2 = Pop();
            Slot result = op(m_vm, s2, s1);
            Push(result);
        }

        /// <summary>
        /// Overwrites the target at the popped address with the value GetDefaultValueForType builds
        /// for the type; nothing is pushed.
        /// </summary>
        public void InitObj(TMetadata.Type type)
        {
            Slot addressSlot = Pop();
            Slot defaultObject = VirtualMachine.GetDefaultValueForType(type, m_vm.SlotFactory);
            addressSlot.StoreIndirect(defaultObject);
        }

        public void LdObj(TMetadata.Type type)
        {
            Slot addressSlot = Pop();
            Slot o = addressSlot.LoadIndirect();
            Push(o);
        }

        public void StObj(TMetadata.Type type)
        {
            Slot valueSlot = Pop();
            valueSlot = VM.TryAutoMarshal(valueSlot, type);
            Slot addressSlot = Pop();
            m_vm.VerifySlotNonNull(addressSlot);
            TMetadata.Type refType = addressSlot.GetTypeX();
            ITypeUniverse universe = m_vm.TypeUniverse;
            if (refType.Equals(universe.GetBuiltInType(CorElementType.I)) ||
                refType.Equals(universe.GetBuiltInType(CorElementType.U)))
            {
                addressSlot = addressSlot.ConvertToPointer(type.MakePointerType());
            }
            else
            {
                Stuff.AssertThrowIsInst(valueSlot, refType.GetElementType(), false, "Make sure value can go in address");
            }

            addressSlot.StoreIndirect(valueSlot);
        }

        public void SizeOf(TMetadata.Type type)
        {
            // The size is measured on a default instance of the type built by the slot factory,
            // then pushed as an Int32 slot.
            Slot def = VirtualMachine.GetDefaultValueForType(type, m_vm.SlotFactory);
            int size = SlotDecoder.GetSize(def);
            Push(Utility.GetSlotForInteger(m_vm.SlotFactory, size));
        }

        public void LdFld(TMetadata.FieldInfo field)
        {
            Slot obj = Pop();
            m_vm.VerifySlotNonNull(obj);

            Slot val = obj.GetField(field);

            if (DebugOptions.OutputLoadStore)
            {
            }

            Push(val);
        }

        /// <summary>
        /// The value is popped before the object, matching IL push order, and is marshalled to the
        /// field's declared type before being set.
        /// </summary>
        public void StFld(TMetadata.FieldInfo field)
        {
            Slot val = Pop();
            Slot obj = Pop();
            m_vm.VerifySlotNonNull(obj);

            TMetadata.Type fieldType = field.FieldType;
            Slot valCopy = m_vm.TryAutoMarshal(val, fieldType);

            if (DebugOptions.OutputLoadStore)
            {
            }

            obj.SetField(valCopy, field);
        }

        public void LdFldA(TMetadata.FieldInfo field)
        {
            Slot obj = Pop();
            m_vm.VerifySlotNonNull(obj);

            Slot addr = obj.GetFieldAddress(field);

            Push(addr);
        }

        /// <summary>
        /// The declaring type's static constructor is ensured before the address is taken, in the
        /// same way LoadStaticField and StSFld do before reading or writing.
        /// </summary>
        public void LoadStaticFieldAddress(TMetadata.FieldInfo field)
        {
            IHost host = m_vm.Host;
            host.EnsureStaticCtorRun(field.DeclaringType, true, m_vm);
            Slot addr = host.GetStaticFieldAddress(field, m_vm);
            Push(addr);
        }

        /// <summary>
        /// Each LdToken overload pushes a runtime handle slot for its member; the type overload
        /// also supplies the known RuntimeTypeHandle type for the slot.
        /// </summary>
        public void LdToken(TMetadata.Type type)
        {
            Slot rth = VM.SlotFactory.GetSlotForRuntimeTypeHandle(type, VM.TypeUniverse.GetKnownType(KnownType.System_RuntimeTypeHandle));
            Push(rth);
        }

        public void LdToken(TMetadata.FieldInfo field)
        {
            Slot rfh = VM.SlotFactory.GetSlotForRuntimeFieldHandle(field);
            Push(rfh);
        }

        public void LdToken(TMetadata.MethodBase method)
        {
            Slot rmh = VM.SlotFactory.GetSlotForRuntimeMethodHandle(method);
            Push(rmh);
        }

        /// <summary>
        /// A function pointer is represented by the same runtime method handle slot that LdToken
        /// pushes for a method.
        /// </summary>
        public void LdFtn(TMetadata.MethodBase method)
        {
            Slot rmh = m_vm.SlotFactory.GetSlotForRuntimeMethodHandle(method);
            Push(rmh);
        }

        /// <summary>
        /// Pops the receiver and pushes the handle of the method ResolveVirtual picks for that
        /// receiver. A constructor is rejected, because only a MethodInfo can be resolved this way.
        /// </summary>
        public void LdVirtFtn(TMetadata.MethodBase method)
        {
            Slot obj = Pop();

            if (method is TMetadata.MethodInfo minfo)
            {
                TMetadata.MethodInfo resolvedMethod = m_vm.ResolveVirtual(obj, minfo);
                LdFtn(resolvedMethod);
            }
            else
            {
                throw new AssertedInterpreterExecutionException("Constructor passed to LdVirtFtn()");
            }
        }

        public void NewArr(TMetadata.Type elementType)
        {
            // The element count is popped and read as an Int32 before the array is created through
            // the slot factory.
            int num = SlotDecoder.GetAsInt32(Pop());

            Slot arr = Utility.GetSlotForArray(m_vm.SlotFactory, elementType, num);
            Push(arr);
        }

        /// <summary>
        /// The IL pushes array, index and value in that order, so they come off in reverse.
        /// </summary>
        public void StoreArrayElement()
        {
            Slot value = Pop();
            Slot index = Pop();
            Slot arr = Pop();

            SlotWrappers.StoreArrayElement(m_vm, arr, index, value);
        }

        public void LoadArrayElement()
        {
            Slot index = Pop();
            Slot arr = Pop();
            Slot val = SlotWrappers.GetArrayElement(m_vm, arr, index);
            Push(val);
        }

        public void LdElemA(TMetadata.Type typeElement)
        {
            Slot index = Pop();
            Slot arr = Pop();
            Slot address = SlotWrappers.GetArrayElementAddress(m_vm, arr, index, typeElement);
            Push(address);
        }

        public void LdLen()
        {
            Slot supposedlyArray = Pop();
            m_vm.VerifySlotNonNull(supposedlyArray);
            int length = supposedlyArray.GetArrayLength();
            Push(Utility.GetSlotForPrimitive(m_vm.SlotFactory, new PrimitiveValue(length)));
        }

        internal void ConvertUnsafe(CorElementType targetType)
        {
            Slot value = Pop();
            // The unchecked conversion is delegated to the host's arithmetic provider.
            Slot result = ArithmeticProvider.ConvertUnsafe(m_vm, value, targetType);
            Push(result);
        }

        internal void ConvertSafe(CorElementType targetType, bool fTreatArgAsSigned)
        {
            Slot value = Pop();
            // fTreatArgAsSigned selects ConvertSafe when the source value is read as signed and
            // ConvertSafeUnsigned when it is read as unsigned.
            Slot result = fTreatArgAsSigned ?
                ArithmeticProvider.ConvertSafe(m_vm, value, targetType) :
                ArithmeticProvider.ConvertSafeUnsigned(m_vm, value, targetType);
            Push(result);
        }

        private void PushCompare(bool f)
        {
            Slot slotResult = Utility.GetSlotForBool(m_vm.SlotFactory, f);
            Push(slotResult);
        }

        /// <summary>
        /// Uses the same operand order as DoComparisonOperation, so the first-pushed value is the
        /// left side of IsEqual; the result is returned rather than pushed.
        /// </summary>
        public bool DirectCompareEqual()
        {
            Slot a = Pop();
            Slot b = Pop();
            return Slot.IsEqual(b, a);
        }

        internal delegate bool ComparisonOperation(VirtualMachine vm, Slot s1, Slot s2);

        /// <summary>
        /// Returns the comparison without pushing it, so a caller can branch on it;
        /// PushComparisonOperation pushes it as a bool slot instead.
        /// </summary>
        internal bool DoComparisonOperation(ComparisonOperation op)
        {
            Slot s1;
            Slot s2;
            s1 = Pop();
            s2 = Pop();
            return op(m_vm, s2, s1);
        }

        internal void PushComparisonOperation(ComparisonOperation op)
        {
            bool result = DoComparisonOperation(op);
            PushCompare(result);
        }

        /// <summary>
        /// All arithmetic in this class, including negation, bitwise not and conversions, comes
        /// from the host's provider rather than being computed here.
        /// </summary>
        internal IArithmeticProvider ArithmeticProvider
        {
            get { return m_vm.Host.ArithmeticProvider; }
        }

        internal void Negate()
        {
            Slot s = Pop();
            Push(ArithmeticProvider.Neg(m_vm, s));
        }

        internal void Not()
        {
            Slot s = Pop();
            Push(ArithmeticProvider.Not(m_vm, s));
        }

        public void LoadStaticField(TMetadata.FieldInfo field)
        {
            // Runs the declaring type's static constructor if needed, then reads the value through
            // the host.
            m_vm.Host.EnsureStaticCtorRun(field.DeclaringType, true, m_vm);
            Slot value = m_vm.Host.ReadStaticField(field, m_vm);
            Push(value);
        }

        public void StSFld(TMetadata.FieldInfo field)
        {
            Slot valSlot = Pop();
            // Marshalling to the field type happens before the static constructor is ensured; the
            // write then goes through the host.
            valSlot = m_vm.TryAutoMarshal(valSlot, field.FieldType);
            IHost host = m_vm.Host;
            host.EnsureStaticCtorRun(field.DeclaringType, true, m_vm);
            host.WriteStaticField(field, valSlot, m_vm);
        }

        internal void Throw()
        {
            // Pops the exception object and throws it wrapped in an interpreter exception. Inside
            // a handler block, the ExecuteInstructionOf* wrappers route it to OnException.
            Slot slot = Pop();

            throw VM.GetInterpreterException(slot);
        }

        /// <summary>
        /// Returning is refused while the IP lies in any try or handler region, since those regions
        /// are exited with leave or endfinally. For example, an IP inside some clause's try range
        /// gives false, while an IP outside every clause gives true.
        /// </summary>
        internal bool CanReturn
        {
            get
            {
                if (m_excClauses == null)
                {
                    // Assume EH is not supported
                    return true;
                }

                foreach (TMetadata.ExceptionHandlingClause clause in m_excClauses)
                {
                    if (Stuff.IsInTryBlock(clause, m_frame.IP) || Stuff.IsInHandlerBlock(clause, m_frame.IP))
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        internal TMetadata.Type ResolveType(int token)
        {
            return m_tokenResolver.ResolveType(token);
        }

        internal TMetadata.MethodBase ResolveMethod(int token)
        {
            return m_tokenResolver.ResolveMethod(token);
        }

        internal TMetadata.FieldInfo ResolveField(int token)
        {
            return m_tokenResolver.ResolveField(token);
        }

        internal TMetadata.MemberInfo ResolveMemberRef(int token)
        {
            return m_tokenResolver.ResolveMemberRef(token);
        }

        internal byte[] ILCode
        {
            get { return m_ilCode; }
        }

        internal ILOpCode[] ILCodeDebug
        {
            // Casts every IL byte, operand bytes included, to ILOpCode, giving a per-byte view
            // rather than a decoded instruction list.
            get { return m_ilCode.Select((byte x) => (ILOpCode)x).ToArray(); }
        }

        internal TMetadata.MethodBase Method
        {
            get { return m_method; }
        }

        internal bool HasCompleted
        {
            get { return HasReturned || HasThrown; }
        }

        internal bool HasThrown
        {
            get { return m_hasThrown; }
        }

        internal bool HasReturned
        {
            get { return m_hasReturned; }
        }

        internal void SetReturnValue(Slot returnValue)
        {
            // Marks the method as returned; nothing in this class clears the flag again, so
            // HasCompleted stays true.
            m_hasReturned = true;
            m_returnValue = returnValue;
        }

        internal Slot ReturnValue
        {
            get { return m_returnValue; }
        }

        // How does this work?
        // The exception handling treatment is made explicit here rather than allowing the main
        // loop to handle it. About the clauses, a few assumptions are made:
        //  1. They are listed in ascending order and do not overlap (further, a leave statement cannot
        //     jump into the middle of a try block).
        //  2. They may be listed in a different order for the try and catch statements, but a try
        //     block will never span a subsection not contained in its inner catch block
        //  3. Try blocks cannot return, they can only be left (and may only reference leave)
        // Also, side effects have been considered:
        //  1. A leave statement often leaves junk on the stack. It is cleared here.
        //  2. Leaving a finally block (endfinally) clears the interpreter state, so subsequent code
        //     treats only exceptions thrown in the finally clause.
        // While the array structure is quite useful, a little search logic and a minor amount of
        // ordering support will reduce redundancy and improve readability/maintainability.
        internal void OnLeave(int dest)
        {
            // The stack is emptied first, so each finally block starts from an empty stack. Each
            // finally whose try covers the current IP but not dest runs, in clause order. For
            // example, leaving a try spanning offsets 10–30 for offset 40 runs its finally, while
            // a leave to 20 runs none.
            ClearEvaluationStack();
            if (m_excClauses != null)
            {
                foreach (TMetadata.ExceptionHandlingClause clause in m_excClauses)
                {
                    if (Stuff.IsInTryBlock(clause, m_frame.IP) &&
                        clause.Flags == TMetadata.ExceptionHandlingClauseOptions.Finally &&
                        !Stuff.IsInTryBlock(clause, dest))
                    {
                        ExecuteFinallyBlock(clause);
                    }
                }
            }
            // IP is set only after the finally blocks have run, because running them moves it to
            // their own handler offsets.
            m_frame.IP = dest;
        }

        /// <summary>
        /// Jumps to the handler and steps instructions until one reports endfinally. IP is left
        /// wherever that endfinally put it, so callers set it afterwards, as OnLeave does.
        /// </summary>
        private void ExecuteFinallyBlock(TMetadata.ExceptionHandlingClause finallyClause)
        {
            m_frame.IP = finallyClause.HandlerOffset;
            ILOpCode op = ILOpCode.CEE_ILLEGAL;
            do
            {
                ExecuteInstructionOfFinallyBlock(out op, finallyClause);
            }
            while (op != ILOpCode.CEE_ENDFINALLY);
        }

        private void ExecuteCatchBlock(TMetadata.ExceptionHandlingClause catchClause, Slot pendingException)
        {
            m_frame.IP = catchClause.HandlerOffset;
            // For catch (Clause) and filter handlers the exception object is pushed first, as a
            // handler expects on entry; for other clause flags nothing is pushed.
            if (catchClause.Flags == TMetadata.ExceptionHandlingClauseOptions.Clause ||
                catchClause.Flags == TMetadata.ExceptionHandlingClauseOptions.Filter)
            {
                DirectPush(pendingException);
            }

            ILOpCode op = ILOpCode.CEE_ILLEGAL;
            do
            {
                ExecuteInstructionOfCatchBlock(out op, catchClause, pendingException);
            }
            while (op != ILOpCode.CEE_LEAVE && op != ILOpCode.CEE_LEAVE_S);
        }

        /// <summary>
        /// Runs the filter with the exception on the stack until endfilter. Its verdict is left on
        /// the evaluation stack for OnException to pop.
        /// </summary>
        private void ExecuteFilterBlock(TMetadata.ExceptionHandlingClause catchClause, Slot pendingException)
        {
            m_frame.IP = catchClause.FilterOffset;
            DirectPush(pendingException);

            ILOpCode op = ILOpCode.CEE_ILLEGAL;
            do
            {
                ExecuteInstructionOfCatchBlock(out op, catchClause, pendingException);
            }
            while (op != ILOpCode.CEE_ENDFILTER);
        }

        /// <summary>
        /// Executes one instruction through the shared worker with no pending exception. An invalid
        /// opcode becomes the built-in InvalidProgramException. An interpreter exception is passed
        /// to OnException with this clause as the stop point, so only clauses listed before it are
        /// tried.
        /// </summary>
        private void ExecuteInstructionOfFinallyBlock(out ILOpCode opCode, TMetadata.ExceptionHandlingClause stopClause)
        {
            opCode = ILOpCode.CEE_ILLEGAL;
            try
            {
                Stuff.ExecuteInstructionWorker(this, out opCode, pendingException: null);
            }
            catch (InvalidOpCodeException)
            {
                //Error case 
                throw VM.GetBuiltInSystemException(KnownType.EE_InvalidProgramException);
            }
            catch (InterpreterException e)
            {
                OnException(e.ExceptionSlot, stopClause);
            }
        }

        /// <summary>
        /// Same as the finally variant, except that the exception being handled is passed on to the
        /// worker.
        /// </summary>
        private void ExecuteInstructionOfCatchBlock(out ILOpCode opCode, TMetadata.ExceptionHandlingClause stopClause, Slot pendingException)
        {
            opCode = ILOpCode.CEE_ILLEGAL;
            try
            {
                Stuff.ExecuteInstructionWorker(this, out opCode, pendingException);
            }
            catch (InvalidOpCodeException)
            {
                //Error case 
                throw VM.GetBuiltInSystemException(KnownType.EE_InvalidProgramException);
            }
            catch (InterpreterException e)
            {
                OnException(e.ExceptionSlot, stopClause);
            }
        }

        internal int InternalPC
        {
            get { return m_internalPC; }
            set { m_internalPC = value; }
        }


        // How does this work?
        // The exception handling treatment is made explicit here rather than allowing the main
        // loop to handle it. About the clauses, a few assumptions are made:
        //  1. They are listed in ascending order and do not overlap (further, a leave statement cannot
        //     jump into the middle of a try block).
        //  2. They may be listed in a different order for the try and catch statements, but a try
        //     block will never span a subsection not contained in its inner catch block
        //  3. Try blocks cannot return, they can only be left (and may only reference leave)
        // Also, side effects have been considered:
        //  1. A leave statement often leaves junk on the stack. It is cleared here.
        //  2. Leaving a finally block (endfinally) clears the interpreter state, so subsequent code
        //     treats only exceptions thrown in the finally clause.
        // While the array structure is quite useful, a little search logic and a minor amount of
        // ordering support will reduce redundancy and improve readability/maintainability.
        internal void OnEndFinally()
        {
            // Without clause data there is no finally block for endfinally to end.
            if (m_excClauses == null)
            {
                throw new InterpreterExecutionException("Shouldn't be executing endfinally if EH clauses aren't supported");
            }

            // Make sure we're really in a finally block
            bool isInFinallyBlock = true;
            foreach (TMetadata.ExceptionHandlingClause clause in m_excClauses)
            {
                if (clause.Flags == TMetadata.ExceptionHandlingClauseOptions.Finally &&
                    Stuff.IsInHandlerBlock(clause, Frame.IP))
                {
                    isInFinallyBlock = false;
                    break;
                }
            }

            if (isInFinallyBlock)
            {
                throw new InterpreterExecutionException("Endfinally is illegal when not in a finally block");
            }

            ClearEvaluationStack();
        }

        /// <summary>
        /// Walks the clauses in list order, up to but not including stopClause, looking only at
        /// those whose try covers the current IP. A finally runs, and if it throws, its exception
        /// replaces the current one. A catch whose CatchType matches, or a filter that pops true,
        /// notifies the host of the unwind, runs the handler and returns. An exception thrown by
        /// any handler replaces the current one and the walk continues.
        /// </summary>
        internal void OnException(Slot exceptionSlot, TMetadata.ExceptionHandlingClause stopClause)
        {
            if (m_excClauses != null)
            {
                ClearEvaluationStack();
                foreach (TMetadata.ExceptionHandlingClause clause in m_excClauses)
                {
                    // Reference comparison: the walk stops at the clause whose handler raised this
                    // exception, leaving it and any later clauses to the outer call.
                    if ((object)clause == (object)stopClause)
                    {
                        break;
                    }

                    if (Stuff.IsInTryBlock(clause, m_frame.IP))
                    {
                        if (clause.Flags == TMetadata.ExceptionHandlingClauseOptions.Finally)
                        {
                            try
                            {
                                ExecuteFinallyBlock(clause);
                            }
                            catch (InterpreterException e)
                            {
                                exceptionSlot = e.ExceptionSlot;
                            }
                        }
                        else if (clause.Flags == TMetadata.ExceptionHandlingClauseOptions.Clause)
                        {
                            if (Stuff.IsInst(exceptionSlot, clause.CatchType, false))
                            {
                                try
                                {
                                    m_vm.Host.OnExceptionUnwind(exceptionSlot, m_vm);
                                    ExecuteCatchBlock(clause, exceptionSlot);
                                    return;
                                }
                                catch (InterpreterException e)
                                {
                                    exceptionSlot = e.ExceptionSlot;
                                }
                            }
                        }
                        else if (clause.Flags == TMetadata.ExceptionHandlingClauseOptions.Filter)
                        {
                            try
                            {
                                // The IP is saved because running the filter moves it; a declining
                                // filter restores it, so later clauses still test against the
                                // original try position.
                                int ip = m_frame.IP;
                                ExecuteFilterBlock(clause, exceptionSlot);
                                if (SlotDecoder.GetAsBoolean(DirectPop()))
                                {
                                    m_vm.Host.OnExceptionUnwind(exceptionSlot, m_vm);
                                    ExecuteCatchBlock(clause, exceptionSlot);
                                    return;
                                }
                                // A filter that declines leaves the exception to the next clauses of the try it was thrown in.
                                m_frame.IP = ip;
                            }
                            catch (InterpreterException e)
                            {
                                exceptionSlot = e.ExceptionSlot;
                            }
                        }
                    }
                }
            }

            // Only the outermost call, which has no stop clause, marks the method as thrown.
            // Nested calls made from inside a handler rethrow to that handler's runner instead.
            if (stopClause == null)
            {
                m_hasThrown = true;
            }

            // Reached whenever nothing handled the exception; it is rethrown carrying the most
            // recent exception slot, which may have been replaced by a handler.
            throw new InterpreterException(exceptionSlot);
        }

        /// <summary>
        /// Used on leave, endfinally and exception dispatch, so jump targets and handlers start
        /// from an empty evaluation stack.
        /// </summary>
        internal void ClearEvaluationStack()
        {
            m_frame.ClearILStack();
        }

        internal void LocAlloc()
        {
            // Pops the byte count as an Int32 and allocates data tied to the current frame, then
            // pushes a pointer typed as native int.
            int i = SlotDecoder.GetAsInt32(Pop());
            TMetadata.Type data = m_vm.TypeUniverse.GetBuiltInType(CorElementType.I);
            Slot ptr = m_vm.SlotFactory.CreateStackAllocatedData(i, data, m_frame);
            Push(ptr);
        }

        internal IVirtualStackFrame Frame
        {
            get { return m_frame; }
        }
    }
}
