using System;

namespace Ilrun
{
    /// <summary>
    /// A representation of a primitive slot; an slot that does not embed IL evaluation context results inside larger efforts
    /// to undo their own damage. A core concept to understand is that the reason why (for example) an LdLoc might succeed versus
    /// an LdElem that fails is a fundamental difference between these slot types. I get to return slots with real designs that
    /// represent the vagaries of the ExecutionContext they came from, but LdElem has to see raw bits.
    /// </summary>
    internal class VirtualAddress
    {
        private object m_domain; // Should be a ProcessDebuggeeView 
        private Int64 m_offset;

        /// <summary>
        /// Starts at offset 0 within the domain.
        /// </summary>
        public VirtualAddress(object domain) : this(domain, 0)
        {
        }

        public VirtualAddress(object domain, Int64 offset)
        {
            m_domain = domain;
            m_offset = offset;
        }

        public override bool Equals(object obj)
        {
            try
            {
                // A null obj casts to null and fails the null check in Equals(VirtualAddress). Any
                // other type throws InvalidCastException and yields false.
                return this.Equals((VirtualAddress)obj);
            }
            catch (InvalidCastException)
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // Equal addresses share the same domain object and offset, so they hash alike.
            return m_domain.GetHashCode() + m_offset.GetHashCode();
        }

        public bool Equals(VirtualAddress address)
        {
            // Domains compare by reference. Two distinct domain objects never yield equal
            // addresses, even at the same offset.
            return address != null && m_domain == address.m_domain && m_offset == address.m_offset;
        }

        public object Domain
        {
            get
            {
                return m_domain;
            }
        }

        public Int64 Offset
        {
            get
            {
                return m_offset;
            }
        }
    }
}
