/*
 * Implements reference values, plus a generic variant with raw byte access, on top of the
 * process's memory manager. Reads, writes, null tests and dereferences resolve the reference's
 * virtual address on each call and then read or write a Slot there. Dereferenced slots become
 * values through the process's FakeValueFactory, and writes turn an address back into a slot
 * before storing it. GenericReferenceValueWrapper adds ICorDebugGenericValue by copying bytes
 * through the shared FakeValueWrapperImpl.
 */
using Microsoft.VisualStudio.Debugger.Metadata;
using Ilrun;
using System;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    class ReferenceValueWrapper : AbstractReferenceValue
    {
        protected FakeValueWrapperImpl m_helper;
        protected ICorReferenceValue m_value;

        internal ReferenceValueWrapper(ICorReferenceValue value, FakeProcess process) : base(process, ((ICorValue)value).Address, ((ICorValue)value).AppDomain)
        {
            this.m_helper = new FakeValueWrapperImpl(value, process);
            // Holds the reference view used by every memory-manager lookup below.
            this.m_value = ((ICorValue)value).CastToReferenceValue();
        }

        public override int Size
        {
            get
            {
                return m_helper.Size;
            }
        }

        public override void GetValue(out ulong pValue)
        {
            // A null reference reports address 0 without any dereference.
            if (IsNull())
            {
                pValue = 0;
            }
            else
            {
                IVirtualAddress address;
                // For pointer types the stored bytes are the address itself. Other references are
                // dereferenced, and the address of the target is reported; a failing HRESULT is
                // thrown as InvalidDereferenceException.
                if (((ICorValue)m_value).LmrType.IsPointer)
                {
                    address = m_process.GlobalContext.MemoryManager.GetVirtualAddressForCorValue((ICorValue)m_value);
                    pValue = address.ReadMemoryAsAddress();
                }
                else
                {
                    ICorDebugValue corVal;
                    HResult hr = HRDereference(out corVal);
                    if (hr != (HResult)0)
                        throw new InvalidDereferenceException(hr);
                    ICDSanityChecker2.AssertFakeICD(corVal);
                    // A failure from GetAddress goes through HRUtility.AssertedCheckHR.
                    HRUtility.AssertedCheckHR(corVal.GetAddress(out pValue));
                }
            }
        }

        public override void SetValue(ulong value)
        {
            Slot slot;
            // Address 0 stores a typed null reference created by the type's slot factory.
            if (value == 0)
            {
                slot = Plumbing.GetSlotFactory(TypeX).CreateNullReference(TypeX);
            }
            else
            {
                // Only pointer lookups pass this reference's type. If no slot matches the address,
                // ArgumentException is thrown and nothing is written.
                bool isPointer = ((ICorValue)m_value).Type == System.Reflection.Adds.CorElementType.ELEMENT_TYPE_PTR;
                slot = m_process.FakeValueFactory.GetSlotForAddr(value, isPointer, isPointer ? TypeX : null);
                if (slot == null)
                {
                    throw new ArgumentException("Can't find a value that matches the provided address of the proper type");
                }
            }
            m_process.GlobalContext.MemoryManager.GetVirtualAddressForCorValue((ICorValue)m_value).WriteReference(slot);
        }

        public override HResult HRDereference(out ICorDebugValue ppValue)
        {
            bool isByRef = ((ICorValue)m_value).LmrType.IsByRef;
            try
            {
                Slot s = this.ReadReference();
                // A null reference gives a fixed failure HRESULT and a null value rather than an
                // exception.
                if (s.IsNull())
                {
                    ppValue = null;
                    return unchecked((HResult)(-2146233595));
                }
                ppValue = m_process.FakeValueFactory.CreateFakeValueForSlot(s);
            }
            catch (CorDebugFailureException ex)
            {
                ppValue = null;
                // This one failure code is reported the same way as a null reference; other
                // CorDebugFailureException codes pass through, and other exception types
                // propagate.
                if ((int)ex.HResult == -2146231223)
                {
                    return unchecked((HResult)(-2146233595));
                }
                return ex.HResult;
            }
            return (HResult)0;
        }

        public override bool IsNull()
        {
            return m_process.GlobalContext.MemoryManager.GetVirtualAddressForCorValue((ICorValue)m_value).IsNullReference();
        }

        private Slot ReadReference()
        {
            return m_process.GlobalContext.MemoryManager.GetVirtualAddressForCorValue((ICorValue)m_value).ReadReference();
        }

        public override Slot Slot
        {
            get { return m_helper.Slot; }
        }

        public override Microsoft.VisualStudio.Debugger.Metadata.Type TypeX
        {
            get
            {
                return m_helper.TypeX;
            }
        }
    }

    /// <summary>
    /// Reference wrapper that also implements ICorDebugGenericValue. It copies the reference's raw
    /// bytes through the shared helper.
    /// </summary>
    class GenericReferenceValueWrapper : ReferenceValueWrapper, ICorDebugGenericValue, ICorDebugValue
    {
        internal GenericReferenceValueWrapper(ICorReferenceValue value, FakeProcess process) : base(value, process) { }

        public void GetValue(IntPtr pTo)
        {
            m_helper.GetValue(pTo);
        }

        public void SetValue(IntPtr pFrom)
        {
            m_helper.SetValue(pFrom);
        }
    }
}
