namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    class FakeGuidToTypeEnum : EnumBase<CorDebugGuidToTypeMapping, ICorDebugEnum>, ICorDebugGuidToTypeEnum
    {
        internal FakeGuidToTypeEnum(CorDebugGuidToTypeMapping[] mappings) : base(mappings) { }
    }
}
