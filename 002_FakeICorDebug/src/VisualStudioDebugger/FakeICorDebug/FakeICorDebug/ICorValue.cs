using System.Reflection.Adds;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    /// <summary>
    /// A value of the debuggee (a location: a variable, a field, an array element, or a heap object), as the fake
    /// values read it. Each CastTo* gives the value's view of that kind, or null when the value is not of that kind.
    /// </summary>
    interface ICorValue
    {
        ulong Address { get; }
        CorAppDomain AppDomain { get; }
        int Size { get; }
        CorElementType Type { get; }
        Microsoft.VisualStudio.Debugger.Metadata.Type LmrType { get; }

        ICorObjectValue CastToObjectValue();
        /// <summary>The value when its bytes can be read and written (primitives, enums, structs).</summary>
        ICorValue CastToGenericValue();
        /// <summary>The value when it is an object on the heap (an object, a string, an array, a box).</summary>
        ICorValue CastToHeapValue();
        ICorArrayValue CastToArrayValue();
        ICorBoxValue CastToBoxValue();
        ICorReferenceValue CastToReferenceValue();
        ICorStringValue CastToStringValue();
        ICorHandleValue CastToHandleValue();
    }
}
