/*
 * DefaultHost supplies the interpreter's host services. It holds a slot factory, a type universe,
 * a dispatch resolver, a resource assembly manager and an arithmetic provider. Static field reads,
 * writes and static constructor runs go to the StaticFieldRepository that a subclass supplies.
 * TryExecuteMethod decides which calls are served outside normal interpretation, and AreSlotsEqual
 * settles identity between two slots. Two values are computed once and cached on first use: the
 * ClrVersion, picked from the system assembly, and the string data offset, obtained by running a
 * runtime method in a throwaway VM.
 */
namespace Ilrun
{
    using Microsoft.VisualStudio.Debugger.Metadata;
    using Ilrun.SlotImpls;
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Reflection.Adds;
    using System.Resources;

    /// <summary>
    /// Subclasses provide the static field store and the memory epoch operations; everything else
    /// here has a default that subclasses may override.
    /// </summary>
    internal abstract class DefaultHost : IHost
    {
        private DefaultSlotFactory m_factory;
        private IVirtualDispatchResolver m_vdr;
        private ITypeUniverse m_universe;
        private ResourceAssemblyManager m_ram;
        private IArithmeticProvider m_arithProv;
        /// <summary>
        /// Only non-null when set through SlotToUseForExceptionStackTraceField; while null,
        /// SpecialCaseReadOfExceptionStackTraceField always returns null.
        /// </summary>
        private Slot m_slotToUseForExceptionStackTraceField;
        /// <summary>
        /// Null until the ClrVersion getter first runs, then kept for the host's lifetime.
        /// </summary>
        private ClrVersion m_clrVersion;
        /// <summary>
        /// Null until GetOffsetToStringData first runs; after that the cached value is returned
        /// without executing anything.
        /// </summary>
        private int? m_offsetToStringData;

        protected abstract StaticFieldRepository StaticFieldRepository { get; }

        internal abstract Assembly ResolveAssemblyNoThrowOnError(AssemblyName name);
        public abstract void AdvanceMemoryEpoch();
        public abstract void RewindMemoryEpoch(int epoch);
        public abstract int CurrentMemoryEpoch { get; }
        public abstract Ilrun.Tracking.ExecutionTracker ExecutionTracker { get; }
        public abstract int MaxMemoryEpoch { get; }

        
        /// <summary>
        /// Builds its own default slot factory, VirtualDispatchResolver2 and
        /// ResourceAssemblyManager, so only the type universe comes from the caller.
        /// </summary>
        public DefaultHost(ITypeUniverse universe)
        {
            Init(new DefaultSlotFactory(), universe, new VirtualDispatchResolver2(), new ResourceAssemblyManager());
        }

        public DefaultHost(DefaultSlotFactory fac, ITypeUniverse u)
        {
            Init(fac, u, new VirtualDispatchResolver2(), new ResourceAssemblyManager());
        }

        public DefaultHost(DefaultSlotFactory fac, ITypeUniverse u, IVirtualDispatchResolver vdr, ResourceAssemblyManager ram)
        {
            Init(fac, u, vdr, ram);
        }

        /// <summary>
        /// Every constructor ends here, and it points the factory's Host back at this instance. The
        /// arithmetic provider is always a fresh ArithmeticProvider; only the property setter can
        /// replace it.
        /// </summary>
        private void Init(DefaultSlotFactory fac, ITypeUniverse u, IVirtualDispatchResolver vdr, ResourceAssemblyManager ram)
        {
            fac.Host = this;
            m_universe = u;
            m_factory = fac;
            m_vdr = vdr;
            m_ram = ram;
            m_arithProv = new ArithmeticProvider();
        }

        public ITypeUniverse TypeUniverse
        {
            get
            {
                return m_universe;
            }
        }

        public ResourceAssemblyManager ResourceAssemblyManager
        {
            get
            {
                return m_ram;
            }
            set
            {
                m_ram = value;
            }
        }

        public IArithmeticProvider ArithmeticProvider
        {
            get
            {
                return m_arithProv;
            }
            set
            {
                m_arithProv = value;
            }
        }

        /// <summary>
        /// The cache lives inside the repository, so it follows whichever StaticFieldRepository the
        /// subclass returns.
        /// </summary>
        internal CultureCache CultureCache { get { return this.StaticFieldRepository.CultureCache; } }

        /// <summary>
        /// Returns an array the same length as frames with every entry left at its default, so
        /// frame i lines up with entry i; subclasses override this to fill in locations.
        /// </summary>
        public virtual SourceLocation[] GetSourceLocations(ExceptionStackFrame[] frames)
        {
            return new SourceLocation[frames.Length];
        }

        public virtual int GetSizeOfComplexType(Microsoft.VisualStudio.Debugger.Metadata.Type type)
        {
            return new DefaultObjectLayout(type).ObjectSize;
        }

        public virtual Slot GetStaticFieldAddress(Microsoft.VisualStudio.Debugger.Metadata.FieldInfo field, Ilrun.VirtualMachine virtualMachine)
        {
            return new StaticFieldAddressSlot(virtualMachine, field);
        }

        public virtual Slot ReadStaticField(Microsoft.VisualStudio.Debugger.Metadata.FieldInfo field, Ilrun.VirtualMachine virtualMachine)
        {
            return StaticFieldRepository.ReadStaticField(field, virtualMachine);
        }

        public void EnsureStaticCtorRun(Microsoft.VisualStudio.Debugger.Metadata.Type type, bool fAccessingStaticField, Ilrun.VirtualMachine vm)
        {
            // Null types and delegate types never reach the repository, so no static constructor
            // is run for them.
            if ((type != null) && (!Utility.IsDelegate(type))) // No cctor on delegates, apparently.
            {
                StaticFieldRepository.EnsureStaticCtorRun(type, fAccessingStaticField, vm);
            }
        }

        public virtual void VerifyCanInterpretMethod(Microsoft.VisualStudio.Debugger.Metadata.MethodBase method)
        {
            // Applies only when IsClrNativeCompilation is true; a method carrying
            // McgGeneratedMarshallingCodeAttribute is then rejected with NativeMethodException.
            if (IsClrNativeCompilation() && ((Microsoft.MetadataReader.MetadataOnlyModule)method.Module).IsCustomAttributePresent(method, "McgGeneratedMarshallingCodeAttribute"))
            {
                throw new NativeMethodException(method, false);
            }
        }
        
        public virtual void WriteStaticField(Microsoft.VisualStudio.Debugger.Metadata.FieldInfo field, Slot value, Ilrun.VirtualMachine virtualMachine)
        {
            StaticFieldRepository.WriteStaticField(field, value, virtualMachine);
        }

        /// <summary>
        /// If the host has a hook for a method, return an appropriate return value
        /// Note that this API also may mutate our state (e.g. clears out state related to a class when that class's cctor is fired).
        /// This is by design - we want to hook all calls to particular methods (cctors) rather than allow other code to call 
        /// those hooked methods directly.
        /// </summary>
        public virtual Slot TryExecuteMethod(VirtualMachine virtualMachine, MethodBase method, CallArgs args)
        {
            // Checks run in a fixed order: runtime-added methods first, then registered hooks,
            // then ToString on primitives, then the receiver slot's own TryExecute. A null return
            // (not a null slot) tells the caller the host did not handle the call.
            Slot returnValue = null;

            // If it's a delegate or we added this method it calls our resolver
            RuntimeAddedMethodInfo metadataInMemory = method as RuntimeAddedMethodInfo;
            MethodHookDelegate hook;
            if (metadataInMemory != null)
            {
                returnValue = metadataInMemory.TryExecute(virtualMachine, args);
            }
            else if ((hook = HookManager.TryGetHook(virtualMachine, method, args)) != null)
            {
                returnValue = hook(virtualMachine, method, args);
            }
            else if ((args.This != null) && (!method.IsStatic) && method.IsPublic
                && (args.This.GetTypeX().IsPrimitive || (args.This.GetTypeX().IsByRef && (args.This.GetTypeX().GetElementType().IsPrimitive)))
                && method.Name.Equals("ToString"))
            {
                // A public instance ToString on a primitive receiver, or on a by-ref to one, runs
                // directly in the host through DefaultMarshaller; for example, ToString on an int
                // slot holding 5.
                returnValue = new DirectExecuteHook(new DefaultMarshaller(virtualMachine)).Execute(virtualMachine, method, args);
            }
            else if (args.This != null)
            {
                bool triedOnly;
                // A null result with triedOnly true means the slot declined the call, so null is
                // returned as "not handled"; a null result with triedOnly false throws.
                Slot returnSlot = args.This.AsDefaultSlot().TryExecute(virtualMachine, method, args, out triedOnly);
                if (returnSlot != null)
                {
                    // When the method has no return value, the slot's result is dropped here and
                    // becomes a null slot below.
                    returnValue = Utility.HasReturnValue(method) ? returnSlot : null;
                }
                else if (triedOnly == false)
                {
                    throw new InterpreterExecutionException("Bug in " + args.This.GetType() + ".TryExecute()");
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }

            // Every handled path returns a slot, never a C# null; methods with no result get the
            // factory's null slot.
            if (returnValue == null)
            {
                returnValue = Utility.GetSlotForNull(virtualMachine.SlotFactory);
            }

            return returnValue;
        }


        public ISlotFactory SlotFactory
        {
            get
            {
                return m_factory;
            }
        }

        public IVirtualDispatchResolver VirtualDispatchResolver
        {
            get { return m_vdr; }
        }

        public bool IsTransparentProxy(Microsoft.VisualStudio.Debugger.Metadata.Type type)
        {
            return ClrVersionUtility.GetClrVersion(this).IsTransparentProxy(type);
        }

        public virtual IVirtualStackFrame CreateStackFrameForMethodCall(VirtualMachine virtualMachine, MethodBase method, IVirtualStackFrame caller)
        {
            // The caller frame is not used; each call gets a new Frame bound to the VM and method.
            return new Frame(virtualMachine, method);
        }

        public virtual void OnFirstChanceException(Slot exception, VirtualMachine virtualMachine)
        {
            // The captured trace is stored on the slot, which is cast to DefaultSlot, so exception
            // slots must be DefaultSlot instances.
            CaptureStackTrace(exception, virtualMachine);
        }

        /// <summary>
        /// Records how many frames have been unwound so far; with a call stack of 4 frames,
        /// RemovedFrames becomes 3.
        /// </summary>
        public virtual void OnExceptionUnwind(Slot exception, VirtualMachine virtualMachine)
        {
            ((DefaultSlot)exception).CapturedStackTrace.RemovedFrames = virtualMachine.CallStack.Count - 1;
        }

        private void CaptureStackTrace(Slot exceptionSlot, VirtualMachine virtualMachine)
        {
            ((DefaultSlot)exceptionSlot).CapturedStackTrace = new ExceptionStackTrace(virtualMachine);
        }

        internal Assembly GetMscorlibResourceAssembly(CultureInfo culture, out string baseName)
        {
            return m_ram.GetMscorlibResourceAssembly(TypeUniverse, culture, out baseName);
        }

        internal virtual string GetVirtualExceptionMessageForLmrException(VirtualMachine vm, System.Exception lmrException)
        {
            // By default we re-project LMR exceptions as they appear, but support over-ridding this
            return lmrException.Message;
        }

        public virtual void OnInterpreterExecutionException(VirtualMachine vm, InterpreterExecutionException exception)
        {
            // PreserveStackTrace keeps the original trace when the exception is rethrown here;
            // subclasses can override to handle it instead.
            exception.PreserveStackTrace();
            throw exception;
        }

        public virtual bool IsClrNativeCompilation()
        {
            return false;
        }

        public virtual IClrNcHostService GetClrNcHostService()
        {
            // Throws unless a subclass overrides it.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returning true makes AreSlotsEqual decode reflection objects whenever both slots are
        /// non-null.
        /// </summary>
        public virtual bool IsReflectionObjectDecodingNecessaryForObjectIdentityComparison(Slot s1, Slot s2)
        {
            return true;
        }

        /// <summary>
        /// Compares in three stages. First, unboxed primitive-like values with no address domain
        /// are compared by value. Next, reflection objects are compared by their decoded metadata.
        /// Last, slots are compared by domain and offset.
        /// </summary>
        public virtual bool AreSlotsEqual(Slot s1, Slot s2)
        {
            // Resolve types
            Microsoft.VisualStudio.Debugger.Metadata.Type typeX1 = s1.GetTypeX();
            Microsoft.VisualStudio.Debugger.Metadata.Type typeX2 = s2.GetTypeX();
            VirtualAddress va1 = s1.GetVirtualAddress();
            VirtualAddress va2 = s2.GetVirtualAddress();

            // "Primitive" here also covers enums, pointers, by-refs and null slots, but never
            // boxed values.
            var isPrimitive1 = !s1.IsBox && (typeX1.IsPrimitive || typeX1.IsEnum || typeX1.IsPointer || typeX1.IsByRef || s1.IsNull());
            var isPrimitive2 = !s2.IsBox && (typeX2.IsPrimitive || typeX2.IsEnum || typeX2.IsPointer || typeX2.IsByRef || s2.IsNull());

            if (isPrimitive1 && isPrimitive2 && va1.Domain == null && va2.Domain == null)
            {
                // both are primitives..
                bool bothInteger = Utility.IsInteger(PrimitiveImpl.GetPrimitiveTypeFromTypeX(typeX1));
                // bothInteger and bothInt actually say whether s1 and s2, respectively, are
                // integer typed.
                bool bothInt = Utility.IsInteger(PrimitiveImpl.GetPrimitiveTypeFromTypeX(typeX2));
                if (bothInteger && bothInt)
                {
                    // but more specially they are integers - NOTE: we need to check for equality not VALUE so true is (s1==s2)
                    // because s2 and s1 may represent integers without having values (OpaqueIntegerSlot). Determining the particular
                    // value would cause TimeTravel, which would disturn the reference identity
                    bool s1IsOpaque = s1 is OpaqueIntegerSlot;
                    bool s2IsOpaque = s2 is OpaqueIntegerSlot;
                    // If only one side is opaque, that slot's AccessException is thrown; if both
                    // are, only reference identity decides.
                    if (s1IsOpaque || s2IsOpaque)
                    {
                        if (!(s1IsOpaque && s2IsOpaque))
                        {
                            if (s1IsOpaque)
                                throw ((OpaqueIntegerSlot)s1).AccessException;
                            else
                                throw ((OpaqueIntegerSlot)s2).AccessException;
                        }
                        return s1 == s2;
                    }
                    // Both are widened to Int64 so different widths compare; an Int32 7 and an
                    // Int64 7 are equal. IsEqualTo returns null when equality cannot be decided,
                    // which throws.
                    Integer i1 = ((DefaultSlot)s1).GetAsIntegerValue().ConvertUnsafe(PrimitiveType.Int64);
                    Integer i2 = ((DefaultSlot)s2).GetAsIntegerValue().ConvertUnsafe(PrimitiveType.Int64);
                    bool? result = i1.IsEqualTo(i2);
                    if (result.HasValue)
                        return result.Value;
                    throw new InterpreterExecutionException("Don't know whether values are equal or not");
                }
                // Integer against pointer or by-ref: a zero integer equals the other side only if
                // that side is null; a non-zero integer falls through to the value comparison.
                if (bothInteger)
                {
                    // Pointer may equal null...
                    if (typeX2.IsPointer || typeX2.IsByRef)
                        if (!PrimitiveImpl.IsTrue(GetPrimitiveValueForComparison(s1)))
                            return s2.IsNull();
                }
                if (bothInt)
                {
                    if (typeX1.IsPointer || typeX1.IsByRef)
                        if (!PrimitiveImpl.IsTrue(GetPrimitiveValueForComparison(s2)))
                            return s1.IsNull();
                }
                // Null slots become IntPtr.Zero through GetPrimitiveValueForComparison, so a null
                // compares equal to a zero value.
                var pv1 = GetPrimitiveValueForComparison(s1);
                var pv2 = GetPrimitiveValueForComparison(s2);
                if (pv1 != null || pv2 != null)
                {
                    return PrimitiveImpl.IsEqual(pv1, pv2, ArithmeticFlags.None);
                }
            }

            // Object RuntimeTypeHandle/FieldInfo/MethodInfo identity requires decoding uniquifiable reflection objects.
            if (IsReflectionObjectDecodingNecessaryForObjectIdentityComparison(s1, s2) && !s1.IsNull() && !s2.IsNull())
            {
                // Mismatched reflection kinds are unequal. Constructors are decoded as methods.
                // Kind None falls through to the address checks below.
                var kind1 = this.ClrVersion.GetReflectionObjectType(typeX1);
                var kind2 = this.ClrVersion.GetReflectionObjectType(typeX2);
                if (kind1 != kind2)
                    return false;
                switch (kind1)
                {
                    case ReflectionObjectType.None:
                        break;
                    case ReflectionObjectType.Assembly:
                        return SlotDecoder.GetAsAssembly(s1).Equals(SlotDecoder.GetAsAssembly(s2));
                    case ReflectionObjectType.Method:
                        return SlotDecoder.GetAsMethod(s1).Equals(SlotDecoder.GetAsMethod(s2));
                    case ReflectionObjectType.Constructor:
                        return SlotDecoder.GetAsMethod(s1).Equals(SlotDecoder.GetAsMethod(s2));
                    case ReflectionObjectType.Field:
                        return SlotDecoder.GetAsField(s1).Equals(SlotDecoder.GetAsField(s2));
                    case ReflectionObjectType.Module:
                        return SlotDecoder.GetAsModule(s1).Equals(SlotDecoder.GetAsModule(s2));
                    case ReflectionObjectType.ParameterInfo:
                        return SlotDecoder.GetAsParameter(s1).Equals(SlotDecoder.GetAsParameter(s2));
                    case ReflectionObjectType.Property:
                        return SlotDecoder.GetAsProperty(s1).Equals(SlotDecoder.GetAsProperty(s2));
                    case ReflectionObjectType.Type:
                        return SlotDecoder.GetAsType(s1).Equals(SlotDecoder.GetAsType(s2));
                    default:
                        return false;
                }
            }

            // Slots in different address domains are never equal.
            if (!Utility.IsEqual(va1.Domain, va2.Domain))
                return false;

            // Without a domain, an unboxed value type on either side is compared with Equals, two
            // non-primitive references are compared by Offset, and a non-primitive s1 otherwise
            // uses Equals.
            if (va1.Domain == null)
            {
                if (isPrimitive1 != isPrimitive2)
                    return false;
                if ((typeX1.IsValueType && !s1.IsBox) || (typeX2.IsValueType && !s2.IsBox))
                {
                    return s1.Equals(s2);
                }
                if (!isPrimitive1 && !isPrimitive2 && va2.Domain == null)
                {
                    // Two managed objects are equal if they have the same value (their primitive values can differ if their types differ).
                    return (va1.Offset == va2.Offset);
                }
                if (!isPrimitive1)
                    return s1.Equals(s2); // Only one bother with address inspection if they are primitive types.
                throw new InvalidOperationException("Why are we getting here?");
            }

            // Same non-null domain: identity is the offset alone.
            return (va1.Offset == va2.Offset);
        }

        /// <summary>
        /// Maps a null slot to a zero IntPtr primitive so nulls can be compared against integers
        /// and pointers.
        /// </summary>
        private static PrimitiveValue GetPrimitiveValueForComparison(Slot s)
        {
            if (s.IsNull())
            {
                return new PrimitiveValue(IntPtr.Zero);
            }
            else
            {
                return SlotDecoder.GetAsPrimitive(s);
            }
        }

        public ClrVersion ClrVersion
        {
            get
            {
                if (this.m_clrVersion == null)
                {
                    // In native compilation mode ClrVersionPN is chosen without opening the system
                    // assembly.
                    if (this.IsClrNativeCompilation())
                    {
                        // This optimization is important for performance as GetClrVersionFromSystemAssembly
                        // incurs non-trivial cost.
                        this.m_clrVersion = new ClrVersionPN(this);  // Don't care about exact version beyond this point
                    }
                    else
                    {
                        this.m_clrVersion = this.GetClrVersionFromSystemAssembly();
                    }
                }
                return this.m_clrVersion;
            }
        }

        /// <summary>Get the appropriate <see cref="ClrVersion"/> instance based on <see cref="ITypeUniverse.GetSystemAssembly"/>.</summary>
        private ClrVersion GetClrVersionFromSystemAssembly()
        {
            // Two-digit version number: e.g 2.0, 3.5, or 4.0.
            var systemAssembly = this.TypeUniverse.GetSystemAssembly();
            // Only the major version is used: 2, 3 and any unrecognised value give ClrVersion35,
            // while 4 is refined by architecture and by probing for members.
            var clrMajorVersion = systemAssembly.GetName().Version.Major;

            switch (clrMajorVersion)
            {
                case 2:
                case 3:
                    return new ClrVersion35(this);

                case 4:
                    var arch = systemAssembly.GetName().ProcessorArchitecture;
                    // On Arm, only the Dev12 check is made; an Arm system assembly that fails it
                    // gets ClrVersion45_Arm even without the Dev11 check.
                    if (arch == ProcessorArchitecture.Arm)
                    {
                        if (this.IsDev12OrBetterClr(systemAssembly)) return new ClrVersion451_Arm(this);
                        return new ClrVersion45_Arm(this);
                    }
                    else
                    {
                        // The newer check must come first, since a system assembly passing the
                        // Dev12 probe would also pass the Dev11 one.
                        if (this.IsDev12OrBetterClr(systemAssembly)) return new ClrVersion451(this);
                        if (this.IsDev11OrBetterClr(systemAssembly)) return new ClrVersion45(this);
                        return new ClrVersion40(this);
                    }

                default:
                    return new ClrVersion35(this);
            }
        }

        private bool IsDev11OrBetterClr(Assembly systemAssembly)
        {
            // Decided only by whether the system assembly defines
            // System.Reflection.AssemblyContentType.
            return systemAssembly.GetType("System.Reflection.AssemblyContentType") != null;
        }

        private bool IsDev12OrBetterClr(Assembly systemAssembly)
        {
            // 1) Look for a Dev12+ CLR-only type, and if present, use the new approach.

            const string type1Name = "System.Threading.Tasks.TaskContinuation"; // Dev11 also defined this type, try Dev12+ CLR-only types instead.
            var maybeMethod = systemAssembly.GetType(type1Name);
            // maybeMethod holds the type, not a method; a missing type returns false. Otherwise
            // any instance member with that name, public or not, makes the result true.
            if (maybeMethod == null) return false;

            const string methodName = "GetDelegateContinuationsForDebugger";
            return maybeMethod.GetMember(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Length > 0; // This is a Dev12+ CLR-only method.
        }

        internal int GetOffsetToStringData()
        {
            if (!m_offsetToStringData.HasValue)
            {
                // Executes RuntimeHelpers.get_OffsetToStringData inside a dummy VM built for this
                // host and decodes the result as Int32. This happens at most once per host.
                var tempVm = Utility.CreateDummyVM(this);

                var runtimeHelpers = this.TypeUniverse.GetSystemAssembly().GetType("System.Runtime.CompilerServices.RuntimeHelpers");
                Assert.Verify(runtimeHelpers != null, "Missing type");
                var getOffsetToStringData = runtimeHelpers.GetMethod("get_OffsetToStringData");
                Assert.Verify(getOffsetToStringData != null, "Method should exist and be public");

                var retVal = tempVm.ExecuteMethod(getOffsetToStringData, new CallArgs());
                this.m_offsetToStringData = SlotDecoder.GetAsInt32(retVal);
            }
            return m_offsetToStringData.Value;
        }

        internal Slot SpecialCaseReadOfExceptionStackTraceField(FieldInfo field)
        {
            // All three conditions must hold: a slot has been set, the field is named _stackTrace,
            // and it is declared on the known Exception type. Otherwise null lets the caller read
            // the field normally.
            if (this.m_slotToUseForExceptionStackTraceField != null && field.Name.Equals("_stackTrace") && Utility.IsKnownType(field.DeclaringType, KnownType.Exception))
            {
                return this.m_slotToUseForExceptionStackTraceField;
            }
            else
            {
                return null;
            }
        }

        internal Slot SlotToUseForExceptionStackTraceField
        {
            get
            {
                return this.m_slotToUseForExceptionStackTraceField;
            }
            set
            {
                this.m_slotToUseForExceptionStackTraceField = value;
            }
        }

        public virtual bool IsEvaluationCanceledOrTimedOut()
        {
            // The default host never reports cancellation or timeout.
            return false;
        }
    }
}
