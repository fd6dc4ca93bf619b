/*
 * Gives an interpreter stack frame for one method its argument and local storage. Every read,
 * write, type query, virtual-address lookup and formatting call for an argument or local is
 * forwarded by index to a FrameVariableContainer built from the same VM and method. Taking the
 * address of an argument or local does not go to the container. It returns a new slot that holds
 * this frame, the index and the VM's host.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using Microsoft.VisualStudio.Debugger.Metadata;
using Ilrun;

#pragma warning disable 1591
namespace Ilrun
{
    using TargetUnsignedPointer = System.UInt64;
    using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

    internal sealed class Frame : BaseFrame
    {
        /// <summary>
        /// Built in the constructor, but given the call's arguments only in InitForInterpretation.
        /// </summary>
        readonly FrameVariableContainer m_varContainer;

        public Frame(VirtualMachine vm, MethodBase method)
            : base(vm, method)
        {
            m_varContainer = new FrameVariableContainer(vm, method);
        }

        // Initialize invoked before any execution of the body starts
        public override void InitForInterpretation(CallArgs args)
        {
            // Base initialisation runs before the container is initialised with args.
            base.InitForInterpretation(args);
            m_varContainer.Initialize(args);
        }

        public override Type GetArgType(int index)
        {
            return m_varContainer.GetArgType(index);
        }

        public override Type GetLocalType(int index)
        {
            return m_varContainer.GetLocalType(index);
        }

        public override Slot GetArgument(int index)
        {
            return m_varContainer.GetArg(index);
        }

        public override void SetArgument(int index, Slot value)
        {
            m_varContainer.SetArg(index, value);
        }

        /// <summary>
        /// A new ArgumentAddressSlot is made on every call, so two calls for the same index yield
        /// distinct slot objects.
        /// </summary>
        public override Slot GetArgumentAddress(int index)
        {
            return new ArgumentAddressSlot(this, index, VM.Host);
        }

        public override Slot GetLocalVariable(int index)
        {
            return m_varContainer.GetLocal(index);
        }

        public override void SetLocalVariable(int index, Slot value)
        {
            m_varContainer.SetLocal(index, value);
        }

        public override Slot GetLocalVariableAddress(int index)
        {
            return new LocalAddressSlot(this, index, VM.Host);
        }

        public override VirtualAddress GetVAForLocal(int localIdx)
        {
            return m_varContainer.GetVAForLocal(localIdx);
        }

        public override VirtualAddress GetVAForArg(int argIdx)
        {
            return m_varContainer.GetVAForArg(argIdx);
        }

        protected override int GetLocalCount()
        {
            return m_varContainer.GetLocalCount();
        }

        protected override string FormatLocal(int index)
        {
            return m_varContainer.FormatLocal(index);
        }

        protected override string FormatArg(int index)
        {
            return m_varContainer.FormatArg(index);
        }
    }
}
