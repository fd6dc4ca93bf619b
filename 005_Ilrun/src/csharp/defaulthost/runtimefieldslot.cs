/*
 * Holds a debuggee FieldInfo inside a slot typed as the universe's known RuntimeFieldHandle type.
 * Code that has the handle gets the field back through GetFieldWorker. Only IsNullHandle is
 * answered here, and every other call goes to the base hook.
 */
namespace Ilrun
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using System.Reflection.Adds;
    using MSR.CCI.RuntimeHelpers;
    using Microsoft.VisualStudio.Debugger.Metadata;

    /// <summary>
    /// A slot that represents a System.RuntimeFieldHandle
    /// 
    /// Used by System.RuntimeFieldHandle to get System.Reflection.FieldInfo
    /// </summary>
    internal class RuntimeFieldSlot : HookedObjectSlot
    {
        private readonly Microsoft.VisualStudio.Debugger.Metadata.FieldInfo m_field;

        public RuntimeFieldSlot(Microsoft.VisualStudio.Debugger.Metadata.FieldInfo field, IHost host)
            : base(
                host,
                host.TypeUniverse.GetKnownType(KnownType.System_RuntimeFieldHandle))
        {
            m_field = field;
        }

        public override Microsoft.VisualStudio.Debugger.Metadata.FieldInfo GetFieldWorker() { return m_field; }

        public override string ToString()
        {
            return "RuntimeFieldHandle:" + m_field.ToString();
        }

        /// <summary>
        /// The copy is a new slot that shares the same FieldInfo and host.
        /// </summary>
        public override Slot MakeValueTypeCopy()
        {
            return new RuntimeFieldSlot(m_field, Host);
        }

        internal override Slot TryExecute(VirtualMachine virtualMachine, Microsoft.VisualStudio.Debugger.Metadata.MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            useInterpreter = false;
            string methodName = method.Name;

            switch (methodName)
            {
                case "IsNullHandle":
                    // A handle created with a null field reports true, and one with a field
                    // reports false.
                    return virtualMachine.SlotFactory.GetSlotForBool(m_field == null);
                default:
                    return base.TryExecute(virtualMachine, method, callArguments, out useInterpreter);
            }
        }
    }
}
