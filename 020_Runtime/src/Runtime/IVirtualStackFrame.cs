/*
 * Declares one method call's view of its state: arguments and locals that can be read, written,
 * typed and addressed by index, an instruction pointer, and an operand stack with push, pop, peek
 * and clear. The Type alias makes every Type here the debugger metadata type rather than
 * System.Type. IDisposable comes from the System import.
 */
using System;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    /// <summary>
    /// Represents a virtual ILStackFrame in the interpreter.
    /// </summary>
    internal interface IVirtualStackFrame : IDisposable
    {
        MethodBase Method { get; }
        bool IsInterpreted { get; }
        void InitForInterpretation(CallArgs args);
        int IP { get; set; }

        Slot GetArgument(int index);
        Type GetArgType(int index);
        void SetArgument(int index, Slot value);
        Slot GetArgumentAddress(int index);

        Slot GetLocalVariable(int index);
        Type GetLocalType(int index);
        void SetLocalVariable(int index, Slot value);
        Slot GetLocalVariableAddress(int index);

        Slot Push(Slot value);
        Slot Pop();
        Slot Peek();
        void ClearILStack();

        VirtualAddress GetVAForLocal(int index);
        VirtualAddress GetVAForArg(int index);

        string[] DumpDetailedInformation(bool fIncludeIpMarker, bool fSafeMode, bool fIncludeCodeBytes);
    }
}
