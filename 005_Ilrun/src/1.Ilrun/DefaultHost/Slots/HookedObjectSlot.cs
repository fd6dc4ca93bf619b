using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.VisualStudio.Debugger;
using Microsoft.VisualStudio.Debugger.Evaluation;
using Microsoft.VisualStudio.Debugger.Metadata;
using Microsoft.VisualStudio.Debugger.Symbols;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    /// <summary>
    /// A slot representing an object which has partially been hooked into the
    /// interpreter.
    /// 
    /// If an actual function call or field access is attempted on an object of
    /// this type, a MethodNotHookedException or
    /// FieldAccessOfHookedObjectSlotException will be thrown.
    /// </summary>
    internal class HookedObjectSlot : DefaultSlot
    {
        private Type m_type;

        public HookedObjectSlot(IHost host, Type type)
            : base(host)
        {
            m_type = type;
        }
        /// <summary>
        /// Sealed, so every hooked slot reports the type given at construction.
        /// </summary>
        public override sealed Type GetTypeX()
        {
            return m_type;
        }

        public override string ToString()
        {
            return String.Format(System.Globalization.CultureInfo.InvariantCulture,
                "Hooked Object: {{{0}}}", m_type);
        }

        internal override ICollection<Slot> ChildSlots
        {
            get
            {
                // A hooked object exposes no child slots.
                return new Slot[] { };
            }
        }

        /// <summary>
        /// Even though we return false, accessing fields or calling methods is
        /// not allowed and will throw MethodNotHookedException or
        /// FieldAccessOfHookedObjectSlotException.
        /// </summary>
        public sealed override bool IsNull()
        {
            return false;
        }

        internal override Slot TryExecute(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            useInterpreter = false;
            // Every call not handled by a subclass ends here and throws.
            return ThrowMethodNotHooked(method);
        }

        /// <summary>
        /// Declared to return Slot so callers can write "return ThrowMethodNotHooked(method)" in
        /// any branch. It never returns normally.
        /// </summary>
        protected Slot ThrowMethodNotHooked(MethodBase method)
        {
            throw new MethodNotHookedException(method);
        }

        public override Slot GetField(FieldInfo field)
        {
            // Field reads always throw, and the exception reports this slot and the field.
            throw new FieldAccessOfHookedObjectSlotException(this, field);
        }
    }

    /// <summary>
    /// Carries the slot and the field, so a handler can tell which access failed.
    /// </summary>
    internal class FieldAccessOfHookedObjectSlotException : InterpreterExecutionException
    {
        private HookedObjectSlot m_slot;
        private FieldInfo m_field;
        [DebuggerStepThrough]
        internal FieldAccessOfHookedObjectSlotException(HookedObjectSlot slot, FieldInfo field)
        {
            m_slot = slot;
            m_field = field;
        }

        public Slot Slot
        {
            get
            {
                return m_slot;
            }
        }
        public FieldInfo Field
        {
            get
            {
                return m_field;
            }
        }
    }

    /// <summary>
    /// Carries the method that had no hook.
    /// </summary>
    internal class MethodNotHookedException : InterpreterExecutionException
    {
        public readonly MethodBase Method;

        internal MethodNotHookedException(MethodBase method)
        {
            Method = method;
        }
    }
}
