namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    class FakeTypeEnum : EnumBase<ICorDebugType, ICorDebugEnum>, ICorDebugTypeEnum
    {
        internal FakeTypeEnum(ICorDebugType[] types) : base(types) { }
    }
}
