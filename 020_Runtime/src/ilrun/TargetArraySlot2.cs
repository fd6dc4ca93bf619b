using Microsoft.VisualStudio.Debugger.Metadata;
using Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug;

namespace Ilrun
{
    /// <summary>An array of the debuggee, read through its debuggee value; its elements are <see cref="TargetAddressSlot"/>s.</summary>
    internal class TargetArraySlot2 : Slot
    {
        private readonly ICorValue m_value;
        private readonly IHost m_host;

        public TargetArraySlot2(ICorValue value, IHost host)
        {
            m_value = value;
            m_host = host;
        }

        public override IHost Host
        {
            get { return m_host; }
        }

        private ICorArrayValue Array
        {
            get { return m_value.CastToArrayValue(); }
        }

        public override Type GetTypeX()
        {
            return m_value.LmrType;
        }

        public override int GetArrayLength()
        {
            return Array.Count;
        }

        public override int[] GetDimensions()
        {
            var dims = new uint[Array.Rank];
            Array.GetDimensions((uint)dims.Length, dims);
            return System.Array.ConvertAll(dims, d => (int)d);
        }

        public override int[] GetLowerBounds()
        {
            return Array.BaseIndicies;
        }

        public override Slot GetElementAddress(int[] indices)
        {
            return new TargetAddressSlot(Array.GetElement(indices), m_host);
        }
    }
}
