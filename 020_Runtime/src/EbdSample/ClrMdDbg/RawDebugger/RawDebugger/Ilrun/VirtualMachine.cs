using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Reflection.Adds;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
	//
	// VirtualMachine implements execution of managed code by virtualizing the execution.
	//
	internal sealed class VirtualMachine : IDisposable
	{
        private IHost m_host;

        public static int DefaultMaxStackDepth
        {
            get
            {
                // Limit on virtual frames in m_callstack, not on host stack size.
                return 400;
            }
        }
		public VirtualMachine(IHost host) : this(host, DefaultMaxStackDepth)
		{
		}

        // A host can provide a time-limit for an evaluation. We only use the timer
        // to check if an evaluation should be canceled every N instructions - this number
        // is a guess at when it becomes reasonable for this overhead
        const long m_prevExecutionTime = 0;
        /// <summary>
        /// With both values at 0, no execution time is excluded from the limit.
        /// </summary>
        const long m_executionTimeToIgnore = 0;

        enum TimeoutEnforcementBehavior 
        {
            Always,
            Never,
            /// <summary>
            /// Honors the time limit only when no managed debugger is attached to this process.
            /// Time spent stopped in the debugger then does not count as a timeout.
            /// </summary>
            WhenDebuggerIsNotPresent
        }

        // This setting is useful to control when the VirtualMachine time limit is respected. If you
        // get a timeout message, but you are not hitting break then you can use this setting
        // to control the timeout behavior
        static TimeoutEnforcementBehavior s_timeoutEnforcement = TimeoutEnforcementBehavior.Always;

		/// <summary>
		/// -1 means no time limit. ExecuteMethodInternal then never starts the stopwatch.
		/// </summary>
		private int m_maxExecuteTimeMilliseconds = -1;
        private int m_currentInstructionCount;
        private int m_maxInstructionCount = 50000;
        private Stopwatch m_currentExecutionStopwatch;
        /// <summary>
        /// Top of the stack is the currently executing frame. Frames are pushed and popped only by
        /// ExecuteMethodInternal.
        /// </summary>
        private Stack<IVirtualStackFrame> m_callstack = new Stack<IVirtualStackFrame>();
        private int m_maxStackDepth;
        /// <summary>
        /// Set only while Host.TryExecuteMethod runs. DumpDebugInformation uses it to label the top
        /// frame.
        /// </summary>
        private bool m_fAttemptingMethodHook;
        private StackOverflowBehavior m_stackOverflowBehavior;
        private bool m_isClosed = false;
        private Dictionary<MethodBase, TokenResolver> m_tokenResolverCache = new Dictionary<MethodBase, TokenResolver>();

        /// <summary>
        /// Thread-static so that each thread sees the machine it is executing. Nested machines on
        /// one thread restore the previous one on exit.
        /// </summary>
        [ThreadStatic]
        private static VirtualMachine s_currentInstance = null;

		public VirtualMachine(IHost host, int maxStackDepth)
		{
			m_host = host;
			m_maxStackDepth = maxStackDepth;
		}

	    public ITypeUniverse TypeUniverse
	    {
	        get
	        {
	            this.FailIfClosed();
	            return this.Host.TypeUniverse;
	        }
	    }

	    public IHost Host
		{
			get
			{
				return m_host;
			}
		}

		public int MaxInstructionCount
		{
			get
			{
				return m_maxInstructionCount;
			}
			set
			{
				m_maxInstructionCount = value;
			}
		}

        public int MaxExecutionTimeMilliseconds
        {
            get
            {
                return m_maxExecuteTimeMilliseconds;
            }
            set
            {
                m_maxExecuteTimeMilliseconds = value;
            }
        }

        // In a very later evolution we will kill off the need for this to be public. Jewels like breakpoints and this should be internal to VirtualMachine. That cannot happen
        // now because of security demands on the evaluation frame which has a code path required by break.
        internal void IncrementInstructionCount()
        {
            m_currentInstructionCount++;

            // to minimize the impact of these checks, only check every M instructions
            if ((m_currentInstructionCount & 0x3FF) == 0)
            {
                if (m_currentInstructionCount > m_maxInstructionCount)
                {
                    throw new MaxInstructionCountExceededException();
                }
                
                // The host decides cancellation and timeout. s_timeoutEnforcement can suppress the
                // check entirely.
                if (IsEvaluationTimeLimitEnforced() && Host.IsEvaluationCanceledOrTimedOut())
                {
                    throw new VilTimeoutException();
                }
            }
        }

        internal static bool IsCurrentEvaluationTimedOut()
        {
            // Only meaningful while an ExecuteMethod call is active on this thread, because
            // s_currentInstance is set only then.
            return s_currentInstance.IsCurrentEvaluationTimedOutInternal();
        }

        private bool IsCurrentEvaluationTimedOutInternal()
        {
            // No stopwatch means no time limit was set for the outermost call.
            return m_currentExecutionStopwatch != null && m_currentExecutionStopwatch.ElapsedMilliseconds > m_maxExecuteTimeMilliseconds;
        }

        private static bool IsEvaluationTimeLimitEnforced()
        {
            switch (s_timeoutEnforcement)
            {
                case TimeoutEnforcementBehavior.Always:
                    return true;
                case TimeoutEnforcementBehavior.Never:
                    return false;
                case TimeoutEnforcementBehavior.WhenDebuggerIsNotPresent:
                    return !Debugger.IsAttached;
            }

            // Unknown enum values fall back to enforcing the limit.
            return true;
        }

        public Stack<IVirtualStackFrame> CallStack
		{
			get
			{
                this.FailIfClosed();
				return m_callstack;
			}
		}

		public IVirtualStackFrame CurrentFrame
		{
			get
			{
				if (m_callstack.Count > 0)
				{
					return m_callstack.Peek();
				}
				return null;
			}
		}

        internal StackOverflowBehavior StackOverflowBehavior
        {
            get
            {
                return m_stackOverflowBehavior;
            }
            set
            {
                m_stackOverflowBehavior = value;
            }
        }

		public int MaxStackDepth
		{
			get
			{
                FailIfClosed();
				return m_maxStackDepth;
			}
		}

		// Retrieves the method responsible for invoking the currently executing method.  In
		// other words, I'm calling this from M, who called this method and who called M? That's
		// who we return.  Returns null if this is a top-level method we're executing.

		internal MethodBase CallerOfCurrentMethod
		{
			get
			{
				// Fewer than two frames means the current method has no virtual caller.
				if (CallStack.Count < 2)
				{
					return null;
				}

				Stack<IVirtualStackFrame> callStack = m_callstack;
				using (Stack<IVirtualStackFrame>.Enumerator enumerator = callStack.GetEnumerator())
				{
					// Stack enumeration starts at the top, so the first MoveNext reaches the
					// current frame. The second reaches its caller.
					enumerator.MoveNext();
					enumerator.MoveNext(); 
					
					return enumerator.Current.Method;
				}
			}
		}

		// This helper function replaces the call to your rumored Type.AllocateBuiltInObjectByType that would do this work for us. Given the type of an object (which would
		// have to support an "open generic" type param like object we'd allocate a special "GenericUnimplemented" type for the doomed object.
		public Slot DirectAllocateObject(Type typeObject)
		{
            this.FailIfClosed();
			return this.Host.SlotFactory.CreateHeapObject(typeObject);
		}

        public ISlotFactory SlotFactory
        {
            get {
                return Host.SlotFactory;
            }
        }

		public Slot GetDefaultValueForType2(Type type)
		{
		    return GetDefaultValueForType(type, this.SlotFactory);
		}

	    // This factory method is complicated by the ASSERT forced upon it by the slot design. As you can see from the test plan, it takes the responsibility
	    // for ASSERTing that no SpecialUnimplementedType ever appears as a type of a Slot we'd like to create, and consequently, do disaster-preventing
        // things like box/unbox/etc. Several places in VirtualMachine call this.

	    public static Slot GetDefaultValueForType(Type type, ISlotFactory factory)
	    {
	        try
	        {
	            // Called only to validate the type. An InvalidCastException from it is logged and
	            // rethrown.
	            LmrPlumbing.GetTypeUniverseForType(type);
	        }
	        catch (InvalidCastException)
	        {
	            Debug.WriteLine(">B> Illegal parameter type for GetDefaultValueForType: " + type.ToString());
	            throw;
	        }

	        // Pointers get a null reference. Value types get a default-initialized value. Every
	        // other type gets a null reference.
	        if (type.IsPointer)
	        {
	            return factory.CreateNullReference(type);
	        }
	        if (type.IsValueType)
	        {
	            return factory.CreateValueType(type);
	        }
	        return factory.CreateNullReference(type);
	    }

	    // Helper to ckeck the object while interpreting IL
        internal void VerifySlotNonNull(Slot s)
        {
            if (s.IsNull())
            {
                // Raises an interpreted NullReferenceException that the emulated code can catch,
                // not a host exception.
                throw this.GetBuiltInSystemException(KnownType.NullReferenceException);
            }
        }

        private static ConstructorInfo GetStandardExceptionConstructor(Type exceptionType, bool fMessage, bool fInnerException)
        {
            ITypeUniverse typeUniverse = LmrPlumbing.GetTypeUniverseForType(exceptionType);
            
            Type[] argTypes;
            
            Type typeString = typeUniverse.GetBuiltInType(CorElementType.STRING);
            Type typeException = typeUniverse.GetKnownType(KnownType.Exception);
            // fMessage selects a leading string parameter. fInnerException selects a trailing
            // Exception parameter.
            if (fMessage)
            {
                if (fInnerException)
                {
                    argTypes = new Type[] { typeString, typeException };
                }
                else
                {
                    argTypes = new Type[] { typeString };
                }
            }
            else
            {
                if (fInnerException)
                {
                    argTypes = new Type[] { typeString, typeException };
                }
                else
                {
                    argTypes = new Type[] { };
                }
            }
            
            return exceptionType.GetConstructor(argTypes);
        }

        public Exception GetBuiltInSystemException(KnownType exceptionType, string message = null, Slot innerException = null)
        {
            Type exceptionTypeObject = this.Host.TypeUniverse.GetKnownType(exceptionType);
            if (exceptionTypeObject == null)
            {
                throw new InterpreterExecutionException("Attempting to throw invalid exception type, exception must be in mscorlib");
            }

            ConstructorInfo constructor = GetStandardExceptionConstructor(exceptionTypeObject, message != null, innerException != null);

            // Stack overflow exceptions are special: they actually take a tad more stack to create than
            // we are willing to give when we are emulating with a reduced stack.
            // The blatant hack used here is making the stack artificially larger when creating this exception.
            // We are assuming this will work every time. If this isn't the case, StackOverflowAbortException
            // will abort the executoin
            if (exceptionType == KnownType.StackOverflowException)
            {
                // 32 extra frames of headroom so the exception constructor can run while the stack
                // is already at its limit. The finally block below removes it even if the
                // constructor throws.
                m_maxStackDepth = m_maxStackDepth + 32;
            }

            Slot slotException;
            try
            {
                Type[] expectedTypes = Utility.GetParameterTypes(constructor);
                Slot[] argSlots = new Slot[expectedTypes.Length];
                for (int i = 0; i < argSlots.Length; i++)
                {
                    // String parameters get the message. Every other parameter gets the inner
                    // exception. Either one becomes a null slot when not supplied.
                    if (Utility.GetRawElementType(expectedTypes[i]) == CorElementType.STRING)
                    {
                        argSlots[i] = message == null ? Utility.GetSlotForNull(this.SlotFactory) : Utility.GetSlotForString(this.SlotFactory, message);
                    }
                    else
                    {
                        argSlots[i] = innerException == null ? Utility.GetSlotForNull(this.SlotFactory) : innerException;
                    }
                }

                // The constructor is emulated like any other call. Hooks are allowed and the depth
                // check applies.
                slotException = this.ExecuteMethod(constructor, new CallArgs(This: null, Args: argSlots));
            }
            finally
            {
                if (exceptionType == KnownType.StackOverflowException)
                {
                    m_maxStackDepth = m_maxStackDepth - 32;
                }
            }

            return GetInterpreterException(slotException);
        }

        public Exception GetInterpreterException(Slot exceptionSlot)
        {
            this.FailIfClosed();
            
            Type exceptionTypeObject = exceptionSlot.GetTypeX();
            
            // Only slots whose type derives from System.Exception in the debuggee's universe can
            // be wrapped.
            if (!this.Host.TypeUniverse.GetKnownType(KnownType.Exception).IsAssignableFrom(exceptionTypeObject))
            {
                throw new ArgumentException("ThrowInterpreterException() requires an exception type", "exceptionSlot");
            }
            
            // The host sees the first-chance notification before the wrapper is created and
            // returned to the caller to throw.
            this.Host.OnFirstChanceException(exceptionSlot, this);
            
            return new InterpreterException(exceptionSlot);
        }

        internal Slot TryAutoMarshal(Slot value, Type expected)
        {
            return TryAutoMarshalInternal(value, expected);
        }

        internal static Slot TryAutoMarshalInternal(Slot value, Type expected)
        {
            // Note: We don't want to auto-marshal from marshaled values, so this avoids that
            if (!CorTypeMap.ContainsName(value.GetTypeX().FullName) && value.Host.IsTransparentProxy(value.GetTypeX()))
            {
                return value;
            }

            Slot ret = value.TryAutoMarshal(expected);

            // Pointers can't be auto-marshalled to by-ref
            if (ret.GetTypeX().IsPointer && expected.IsByRef)
            {
                throw new InterpreterExecutionException("Cannot auto-marshal from a pointer to a ByRef");
            }

            return ret;
        }

		// This API Function will perform a method call.
		public Slot ExecuteMethod(MethodBase method, CallArgs args)
		{
            this.FailIfClosed();
            return this.ExecuteMethodInternal(method, args, true /*fAllowHooks*/, null /* inspectionFrame */);
		}

        public Slot ExecuteMethodNoHooks(MethodBase method, CallArgs args)
        {
            return this.ExecuteMethodInternal(method, args, false /*fAllowHooks*/, null /* inspectionFrame */);
        }

        public Slot ExecuteInspectionQuery(MethodBase method, IVirtualStackFrame inspectionFrame)
        {
            // Inspection queries pass no args and reuse a caller-supplied frame. Argument
            // validation, by-ref lifting of value-type 'this', and frame disposal are therefore
            // skipped.
            return this.ExecuteMethodInternal(method, null /* args */, false /*fAllowHooks*/, inspectionFrame);
        }

        internal static IEnumerable<IVirtualStackFrame> CurrentVirtualCallStack
        {
            get 
            {
                if (s_currentInstance == null)
                {
                    return null;
                }

                return s_currentInstance.CallStack;
            }
        }

	    [System.Diagnostics.Conditional("DEBUG")]
        void CheckIfBreakpointsAreHit()
	    {
        }

		private Slot ExecuteMethodInternal(MethodBase method, CallArgs args, bool fAllowHooks, IVirtualStackFrame inspectionFrame)
		{
		    Slot result = null;

		    // True only for ExecuteInspectionQuery. The caller owns inspectionFrame, so it is not
		    // disposed here.
		    bool fInspectionFrameDisposePattern = (inspectionFrame != null);
            
            VirtualMachine prevInstance = s_currentInstance;
            IVirtualStackFrame virtualFrame = null;
            InterpreterException interpreterException = null;

            try
            {
                // Restored to prevInstance in the outer finally, so nested evaluations on the same
                // thread unwind correctly.
                s_currentInstance = this;

                // If this is the first time we've ever called this function, clear the instruction
                // count and initialize the stopwatch
                if (CallStack.Count == 0)
                {
                    m_currentInstructionCount = 0;
                    if (m_maxExecuteTimeMilliseconds != -1)
                    {
                        m_currentExecutionStopwatch = new Stopwatch();
                        m_currentExecutionStopwatch.Start();
                    }
                }

                // Validate this parameters ...
                if (!fInspectionFrameDisposePattern)
                {
                    this.ValidateMethodArguments(method, args);
                }

                // Make sure that we don't invoke too deeply ...
                // NOTE: That at this point you are still potentially on a fresh managed stack. However you're on the Loki machine stack and chewing up stack.
                //       The ability to tap the managed stack size when deciding how deep this stack can get may not exist.
                const bool enableStackDepthProtection = true;
                // Count >= max means at most m_maxStackDepth frames are ever pushed. With the
                // default 400, the 401st nested call fails.
                if (enableStackDepthProtection && m_callstack.Count >= m_maxStackDepth)
                {
                    switch (m_stackOverflowBehavior)
                    {
                        case StackOverflowBehavior.ThrowException:
                            {
                                Exception exception;
                                try
                                {
                                    // Switched to FailImmediately while the exception is built. If
                                    // building it overflows again, the result is a
                                    // StackOverflowAbortException instead of endless recursion.
                                    // The finally block restores ThrowException either way.
                                    m_stackOverflowBehavior = StackOverflowBehavior.FailImmediately;
                                    exception = GetBuiltInSystemException(KnownType.StackOverflowException);
                                }
                                finally
                                {
                                    m_stackOverflowBehavior = StackOverflowBehavior.ThrowException;
                                }
                                throw exception;
                            }
                        case StackOverflowBehavior.FailImmediately:
                            throw new StackOverflowAbortException();
                        default:
                            throw new AssertedInterpreterExecutionException("Missing case for m_stackOverflowBehavior");
                    }
                }

                // This step is not ported to compact framework. The abstraction about what is actually going to be obeyed in the current AppDomain's loader is part of old-world
                // CLR. Given the relative infrequency with which this would become an issue in the real world (and ultimately violating these constraints merely result in a test-
                // case in our own sample debugger) I'm dispensing with it for the BCL 
                this.Host.VerifyCanInterpretMethod(method);

                // Boxed structs are by definition immutable. That means the result of a pointer operation (that might incidently change the fields) is semantically wrong. ICorDebug
                // doesn't lift instance methods on boxed structs to take their struct form (by reference), so that's up to us. 
                if (!fInspectionFrameDisposePattern && args.This != null && args.This.GetTypeX().IsValueType)
                {
                    // The callee receives a reference to the value type, so instance methods
                    // operate on the struct by reference.
                    args = new CallArgs(This: this.SlotFactory.CreateReferenceToValueType(args.This), Args: args.Args);
                }

                // Handle triggering of class constructors ...
                if (!(method.IsConstructor && method.IsStatic))
                {
                    Host.EnsureStaticCtorRun(method.DeclaringType, false /* fRequireNoCctorStub */, this);
                }

                //
                // Finally, we're ready to start virtualizing!
                //

                IVirtualStackFrame callerFrame = (m_callstack.Count > 0) ? m_callstack.Peek() : null;
                virtualFrame = fInspectionFrameDisposePattern ? inspectionFrame : this.Host.CreateStackFrameForMethodCall(this, method, callerFrame);
                // Pushed before hooks run, so hooks and the interpreter see this frame as
                // CurrentFrame. The inner finally pops it on every path.
                m_callstack.Push(virtualFrame);

                try
                {
                    bool fHandledByHook = false;

                    //
                    // First, check for any special method hooks. This allows the host to provide a fast implementation
                    // for special cases, such as intrinsics (like String::IsInterned) or special ICorDebug handling
                    // (like in-proc debugging)
                    //
                    if (fAllowHooks)
                    {
                        try
                        {
                            m_fAttemptingMethodHook = true;
                            result = this.Host.TryExecuteMethod(this, method, args);
                        }
                        finally
                        {
                            m_fAttemptingMethodHook = false;
                        }

                        // The overhead of dual, conditional return paths is the complicated thing to avoid in really tight coding, so keep this simple as
                        // long as we're doing it.
                        if (result != null)
                        {
                            if (!method.IsConstructor && !Utility.HasReturnValue(method))
                            {
                                result = null;
                            }
                            fHandledByHook = true;
                        }
                    }

                    //
                    // Emulate the method ...
                    //
                    if (!fHandledByHook)
                    {
                        result = this.ExecuteMethodWithInterpreter(method, args, virtualFrame);
                    }
                }
                catch (InterpreterException ie)
                {
                    // Captured rather than rethrown here. The throw happens only after the frame
                    // is disposed and s_currentInstance is restored.
                    interpreterException = ie;
                }
                finally
                {
                    m_callstack.Pop();
                }

                //
                // All execution paths return from one place, and relational pathways return from two; enforce it, check it, and then say it out loud on the way out to break at the end of the stack
                //
                System.Diagnostics.Debug.Assert(interpreterException != null || !Utility.HasReturnValue(method) || result != null);
            }
            finally
            {
                if (!fInspectionFrameDisposePattern && virtualFrame != null)
                {
                    virtualFrame.Dispose();
                }

                s_currentInstance = prevInstance;
            }

            if (interpreterException != null)
            {
                throw interpreterException;
            }
            
            return result;
		}

        [System.Diagnostics.Conditional("DEBUG")]
        void ValidateMethodToExecute(MethodBase method, CallArgs args)
        {
            if (args != null && args.This != null)
            {
                bool isCom = args.This.IsComObject;
            }
        }

		private Slot ExecuteMethodWithInterpreter(MethodBase method, CallArgs args, IVirtualStackFrame frame)
		{
		    Slot result = null;

            Type declType = method.DeclaringType;
            TraceEvents.Instance.OnBeginExecuteMethod(method);

		    try
		    {
		        // Outside inspection queries, ValidateMethodArguments rejects a null 'this' for
		        // non-constructor instance methods. This branch is therefore for constructors
		        // called without an object. The new object is allocated here and returned instead
		        // of the worker's result.
		        if (!method.IsStatic && args.This == null)
		        {
		            if (declType.IsValueType) 
		            {
		                // A value type is constructed in place: a default value is created and the
		                // constructor receives a reference to it.
		                Slot zeroSlot = VirtualMachine.GetDefaultValueForType(declType, this.SlotFactory);
		                result = zeroSlot;
		                args.This = this.SlotFactory.CreateReferenceToValueType(zeroSlot);
		                Stuff.ExecuteWorker(this, frame, args);
		            }
		            else
		            {
		                Slot thisObj = this.DirectAllocateObject(declType);
		                result = thisObj;
		                args.This = thisObj;
		                Stuff.ExecuteWorker(this, frame, args);
		            }
		        }
                else
                {
                    result = Stuff.ExecuteWorker(this, frame, args);
                }
		    }
		    finally
		    {
		        // Paired with OnBeginExecuteMethod on every path, including exceptions, so
		        // subscribers' begin/end nesting stays balanced.
		        TraceEvents.Instance.OnEndExecuteMethod();
		    }

		    return result;
		}

        private void ValidateMethodArguments(MethodBase method, CallArgs args)
        {
            Type[] expectedParamTypes = Utility.GetParameterTypes(method);

            // Validate this pointer
            if (!method.IsStatic && !method.IsConstructor)
            {
                if (args.This == null)
                {
                    throw new InterpreterExecutionException("Must have 'this' argument");
                }

                Slot slotToCheck = args.This;
                // A by-ref 'this' is dereferenced before the type check.
                if (slotToCheck.GetTypeX().IsByRef)
                {
                    slotToCheck = slotToCheck.LoadIndirect();
                }

                // Accepts a COM object, an instance of the declaring type (transparent proxies
                // included), or a pointer to a type assignable to it.
                Assert.Verify(slotToCheck.IsComObject ||
                              Stuff.IsInst(slotToCheck, method.DeclaringType, fAllowTransparentProxy: true) ||
                              (slotToCheck.GetTypeX().IsPointer && method.DeclaringType.IsAssignableFrom(slotToCheck.GetTypeX().GetElementType())),
                              "'this' argument is of the wrong type");
            }
            else
            {
                System.Diagnostics.Debug.Assert(method.IsStatic);
            }

            // Now make sure that the parameter count matches up. Once this is final, you can turn on CIL security to check for perfect conformance:
            if (expectedParamTypes.Length != args.Args.Length)
            {
                throw new InterpreterExecutionException("Wrong number of arguments passed in");
            }

            // Do any auto-marshalling that might be necessary
            for (Int32 index = 0; index < expectedParamTypes.Length; ++index)
            {
                // Marshals in place, so the caller's Args array is modified.
                args.Args[index] = TryAutoMarshal(args.Args[index], expectedParamTypes[index]);
            }
        }

        public void Dispose()
        {
            Close();
        }

        public void Close() 
        {
            // Close is idempotent. Members guarded by FailIfClosed throw ObjectDisposedException
            // afterwards.
            if (m_isClosed)
            {
                return;
            }

            // Motivation ... if you are debugging a crash dump that we used to contain a CLR 4 block of metadata, certain operations
            // we do (like creating a stack frame for a shim or whatever) are going to end up calling Clr40Walker which will allercate and AttachTo the
            // DataTarget in the crashdump. This will cause hard confusion.
            if (ClrMDServices.IsAttached)
            {
                // Detaches ClrMD while closing so no attachment outlives this machine.
                ClrMDServices.Service.Detach();
            }

            m_isClosed = true;
            m_host = null;
            m_callstack = null;
            m_tokenResolverCache = null;
        }

        private void FailIfClosed()
        {
            if (m_isClosed)
            {
                throw new ObjectDisposedException("VirtualMachine");
            }
        }

	    public MethodInfo ResolveVirtual(Slot slotThis, MethodInfo method)
	    {
	        return this.Host.VirtualDispatchResolver.ResolveVirtual(slotThis, method);
        }

        [Conditional("DEBUG")]
	    internal void AssertClrV2()
	    {
        }

        [Conditional("DEBUG")]
	    internal void AssertClrV4()
	    {
        }

        [System.Diagnostics.Conditional("DEBUG")]
        static void DumpDebugInformation(bool fSafeMode = false, bool fIncludeCodeBytes = false)
        {
            Stack<IVirtualStackFrame> reversalStack = new Stack<IVirtualStackFrame>();
            VirtualMachine machine = s_currentInstance;

            if (machine == null || machine.m_callstack.Count == 0)
            {
                Trace.WriteLine("VIL VirtualMachine is not currently executing code");
                return;
            }

            bool fTopFrame = true;
            // Frames are popped to walk the stack from the top down. The reversal stack then
            // pushes them back in their original order.
            while (machine.m_callstack.Count > 0)
            {
                IVirtualStackFrame frame = machine.m_callstack.Pop();

                // While a hook is being attempted, the top frame is only named, not dumped in
                // detail.
                if (fTopFrame && machine.m_fAttemptingMethodHook)
                {
                    Trace.WriteLine(String.Format("Attempting Method Hook for " + frame.ToString()));
                }
                else
                {
                    string[] msgs = frame.DumpDetailedInformation(true, fSafeMode, fIncludeCodeBytes);
                    foreach (string msg in msgs)
                    {
                        Trace.WriteLine(msg);
                    }
                }

                fTopFrame = false;
                reversalStack.Push(frame);
            }

            while (reversalStack.Count > 0)
            {
                machine.m_callstack.Push(reversalStack.Pop());
            }
        }

        internal TokenResolver GetTokenResolver(MethodBase method)
        {
            TokenResolver tokenResolver;

            // One TokenResolver per method is cached for the machine's lifetime. Close drops the
            // cache.
            if (m_tokenResolverCache.TryGetValue(method, out tokenResolver))
            {
                return tokenResolver;
            }

            return m_tokenResolverCache[method] = new TokenResolver(method, this);
        }
	}
}
