using Microsoft.VisualStudio.Debugger.Metadata;
using Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug;

namespace Ilrun
{
    /// <summary>The address of a debuggee location (an element of a <see cref="TargetArraySlot2"/>), by its debuggee value.</summary>
    internal class TargetAddressSlot : Slot
    {
        private readonly IHost m_host;

        public TargetAddressSlot(ICorValue value, IHost host)
        {
            CorValue = value;
            m_host = host;
        }

        public ICorValue CorValue { get; private set; }

        public override IHost Host
        {
            get { return m_host; }
        }

        public override Type GetTypeX()
        {
            return CorValue.LmrType.MakeByRefType();
        }
    }
}
