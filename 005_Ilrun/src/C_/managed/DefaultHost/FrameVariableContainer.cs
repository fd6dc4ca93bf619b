using System;
using System.Collections.Generic;
using System.Globalization;

using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun {

/// <summary>
/// This class maps locals and their VirtualAddresses.
/// 
/// Locals are tricky as the VM converts them to untyped stack slots. So we actually need to convert them back to get a typed VA.
/// Note that the local variable entries are actually shared between MethodInfoEntry objects,
/// and a MethodInfoEntry object instance is shared between executions.
/// This class is intended to fix that.
/// 
/// Note that if the type of a local changes, then the local variable entries must change.
/// An example of this is a local in generic method:
///  void foo(T x)
///  {
///     var y = x; // if T binds to an enum, then y will change its type to specifically that type.
/// }
/// </summary>
class FrameVariableContainer
{
    public readonly VirtualMachine VM;

    /// <summary>
    /// Method that this FrameVariableContainer corresponds to. This may have generic parameters. We'll create fixed-type va's that
    /// corresponds to the locals in this method.
    /// </summary>
    public readonly MethodBase Method;

    VirtualAddress[] m_localVAs;
    VirtualAddress[] m_argVAs; // for this frame, though value may change over time. Parameters are numbered 0..N. Even static frames can include parameters.

    /// <summary>
    /// Info about locals which will include type names.
    /// </summary>
    LocalVariableInfo[] m_localInfo; // local variable info for this frame, like type information

    // Actual local values. These may change over time. This will be null if the local doesn't exist. It can also be null if the frame hasn't initialized the local.
    Slot[] m_locals;

    // actual values for arguments in this frame. This may change over time
    Slot[] m_args;

    public FrameVariableContainer(VirtualMachine vm, MethodBase method)
    {
        VM = vm;
        Method = method;
    }

    // Initialize from arguments.
    // We want to limit the # of times we create the memory blocks (~ 1 per local) and not have to recreate them.
    // But all the calls to initialize it don't have the correct values (cause when we're calling Initialize, they haven't
    // pushed onto the Eval stack).
    public void Initialize(CallArgs args)
    {
        // The merged slot array is kept as m_args itself, so SetArg writes into it, and one arg VA
        // is made per merged slot.
        Slot[] initialArgs = args.Merge();

        if (args != null)
        {
            int nNewArgs = initialArgs.Length;
        }

        int expectedArgs = Utility.ParameterCount(Method);

        bool fHasThis = !Method.IsStatic;

        m_args = initialArgs;
        m_argVAs = new VirtualAddress[initialArgs.Length];
        for (int i = 0; i < m_argVAs.Length; i++)
        {
            m_argVAs[i] = CreateVAForArg(i);
        }

        MethodBody methodBody = DefaultHostUtility.GetMethodBodyNoThrow(Method);
        // With no method body or no local list, m_locals, m_localInfo and m_localVAs stay null, so
        // GetLocalCount returns 0 and SetLocal stores values unchecked.
        IList<LocalVariableInfo> locals = methodBody?.LocalVariables;
        if (locals != null)
        {
            int nLocals = locals.Count;
            m_localVAs = new VirtualAddress[nLocals];
            for (int i = 0; i < m_localVAs.Length; i++)
            {
                m_localVAs[i] = CreateVAForLocal(i);
            }

            m_localInfo = new LocalVariableInfo[nLocals];
            m_locals = new Slot[nLocals];

            for (int i = 0; i < nLocals; i++)
            {
                Microsoft.VisualStudio.Debugger.Metadata.Type d = locals[i].LocalType;
                m_localInfo[i] = locals[i];

                // Each local starts at the default for its declared type, so reads before the
                // frame's first store still get a typed value.
                var xValue = VM.GetDefaultValueForType2(d);
                m_locals[i] = xValue;
            }
        }
    }

    public int GetLocalCount()
    {
        if (m_locals == null)
        {
            return 0;
        }
        return m_locals.Length;
    }


    public Slot GetArg(int argIdx)
    {
        return m_args[argIdx];
    }
    public void SetArg(int argIdx, Slot value)
    {
        m_args[argIdx] = value;
    }

    public Microsoft.VisualStudio.Debugger.Metadata.Type GetArgType(int argIdx)
    {
        // The type comes from the method's signature, not from the slot stored for that argument.
        var type = Utility.GetArgType(Method, argIdx);

        return type;
    }


    public Microsoft.VisualStudio.Debugger.Metadata.Type GetLocalType(int idx)
    {
        return m_localInfo[idx].LocalType;
    }

    public Slot GetLocal(int localIndex)
    {
        Assert.Verify(
            localIndex >= 0 && localIndex < m_locals.Length,
            "Local variable index out of bounds");

        Slot value = m_locals[localIndex];
        // A null slot is replaced with the declared type's default and cached, so later reads get
        // that same slot.
        if (value == null)
        {
            // In some cases, our EE has lost track of locals, but we can still recover.
            // For value lost track of, return invaliant values. Normal slots should never be null.
            Microsoft.VisualStudio.Debugger.Metadata.Type type = m_localInfo[localIndex].LocalType;
            value = VM.GetDefaultValueForType2(type);
            m_locals[localIndex] = value;
        }

        return value;
    }

    public void SetLocal(int localIdx, Slot value)
    {
        // The value is converted and type-checked only when declared local types are known.
        if (m_localInfo != null)
        {
            Assert.Verify(
                localIdx >= 0 && localIdx < m_locals.Length,
                "Local variable index out of bounds");
            Microsoft.VisualStudio.Debugger.Metadata.Type desiredFormOfType = m_localInfo[localIdx].LocalType;

            // We could be lenient and just assing the value. But PE has actual type information,
            // so use it to verify the value.
            value = VM.TryAutoMarshal(value, desiredFormOfType);
            Stuff.AssertThrowIsInst(value, desiredFormOfType, false);
        }

        // If the location is out of range, we'll just adjust the size of the m_locals array
        // to accomadate the write.

        if (m_locals == null)
        {
            // The array grows to exactly localIdx + 1. For example, with length 3, a write to
            // index 5 gives length 6, and indices 3 and 4 stay null until written.
            m_locals = new Slot[localIdx + 1];
        }
        else if (m_locals.Length <= localIdx)
        {
            Slot[] newLocals = new Slot[localIdx + 1];
            m_locals.CopyTo(newLocals, 0);
            m_locals = newLocals;
        }

        m_locals[localIdx] = value;
    }

    public VirtualAddress GetVAForLocal(int localIdx)
    {
        // Local VAs are created once in Initialize and are not grown by SetLocal, so only the
        // original local count has VAs.
        return m_localVAs[localIdx];
    }

    public VirtualAddress GetVAForArg(int argIdx)
    {
        return m_argVAs[argIdx];
    }

    public Slot[] GetRawLocals()
    {
        return m_locals;
    }

    public string FormatLocal(int index)
    {
        try
        {
            // Formatting a slot can throw, so the exception's type and message are returned as the
            // line text instead.
            return string.Format(CultureInfo.InvariantCulture, "   [{0}] {1}", index, m_locals[index]);
        }
        catch (Exception e)
        {
            return string.Format(CultureInfo.InvariantCulture, "   [{0}] ({1}) {2}", index, e.GetType().Name, e.Message);
        }
    }

    public string FormatArg(int index)
    {
        try
        {
            return string.Format(CultureInfo.InvariantCulture, "   [{0}] {1}", index, m_args[index]);
        }
        catch (Exception e)
        {
            return string.Format(CultureInfo.InvariantCulture, "   [{0}] ({1}) {2}", index, e.GetType().Name, e.Message);
        }
    }

    VirtualAddress CreateVAForLocal(int i)
    {
        // Each call makes a new object, so no two VAs created here share that object.
        return new VirtualAddress(new object(), 0);
    }
 
    VirtualAddress CreateVAForArg(int i)
    {
        return new VirtualAddress(new object(), 0);
    }
} // FrameVariableContainer

} // namespace Ilrun
