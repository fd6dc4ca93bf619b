/*
 * Lists what the interpreter needs from its host: reading, writing and addressing static fields,
 * running static constructors, letting the host execute a method directly, the type universe and
 * its helper services, creating stack frames, exception notifications, cancellation checks and a
 * memory epoch counter.
 */
using System.Reflection.Adds;
using Ilrun.Tracking;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    internal interface IHost
    {
        Slot ReadStaticField(FieldInfo field, VirtualMachine virtualMachine);
        void WriteStaticField(FieldInfo field, Slot value, VirtualMachine virtualMachine);
        Slot GetStaticFieldAddress(FieldInfo field, VirtualMachine virtualMachine);

        void EnsureStaticCtorRun(Type type, bool fAccessingStaticField, VirtualMachine vm);

        Slot TryExecuteMethod(VirtualMachine virtualMachine, MethodBase method, CallArgs args);

        ITypeUniverse TypeUniverse { get; }
        IVirtualDispatchResolver VirtualDispatchResolver { get; }
        ISlotFactory SlotFactory { get; }
        IArithmeticProvider ArithmeticProvider { get; }
        bool AreSlotsEqual(Slot s1, Slot s2);

        IVirtualStackFrame CreateStackFrameForMethodCall(VirtualMachine virtualMachine,
                                                         MethodBase method,
                                                         IVirtualStackFrame caller);
        bool IsTransparentProxy(Type value);
        /// <summary>
        /// Provides three notification points: one for an interpreter failure, and two for a thrown
        /// exception Slot, once when it is first raised and again as frames unwind.
        /// </summary>
        void OnInterpreterExecutionException(VirtualMachine vm, InterpreterExecutionException exception);
        void OnFirstChanceException(Slot exception, VirtualMachine virtualMachine); 
        void OnExceptionUnwind(Slot exception, VirtualMachine virtualMachine);

        bool IsEvaluationCanceledOrTimedOut();
        void VerifyCanInterpretMethod(MethodBase method);
        bool IsClrNativeCompilation();
        IClrNcHostService GetClrNcHostService();

        /// <summary>
        /// The epoch can be advanced, read as a current value with a maximum, and rewound to an
        /// earlier value taken from CurrentMemoryEpoch.
        /// </summary>
        void AdvanceMemoryEpoch();
        int CurrentMemoryEpoch { get; }
        int MaxMemoryEpoch { get; }
        void RewindMemoryEpoch(int epoch);
        ExecutionTracker ExecutionTracker { get; }
    }
}
