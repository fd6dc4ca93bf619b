/*
 * Declares a COM interface for a debugger breakpoint whose calls go straight to the native object.
 * [ComImport] with the Guid binds it to that interface ID, and [TypeIdentifier] lets the runtime
 * treat it as equivalent to any other declaration carrying the same Guid. Each member has a
 * DispId, which routes late-bound IDispatch calls. Member order sets the vtable slot used by
 * early-bound calls, so members must not be reordered or inserted. Strings cross the boundary as
 * BSTRs.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using EnvDTE;
using EnvDTE80;

namespace EnvDTE90a
{
    /// <summary>
    /// DefaultMember("Name") matches Name's dispatch ID 0, the COM default-value ID, so both .NET
    /// late binding and IDispatch treat Name as the default member.
    /// </summary>
    [ComImport]
    [Guid("81C189C5-0EF0-459C-B907-A22F6B7B355C")]
    [DefaultMember("Name")]
    [TypeIdentifier]
    public interface Breakpoint3 : Breakpoint2
    {
        /// <summary>
        /// Removes the breakpoint on the native object. InternalCall marks that the body comes from
        /// the runtime's COM call path, not from managed code.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Delete();

        /// <summary>
        /// Type, File, FileLine, FileColumn, ConditionType, Condition, Language, HitCountType and
        /// HitCountTarget are getter-only here, so code that assigns them does not compile.
        /// </summary>
        [DispId(100)]
        dbgBreakpointType Type
        {
            [DispId(100)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(0)]
        string Name
        {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            // The setter passes the new name inward only ([In]) as a BSTR, so nothing is written
            // back into the caller's string.
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(105)]
        string File
        {
            [DispId(105)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(106)]
        int FileLine
        {
            [DispId(106)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(107)]
        int FileColumn
        {
            [DispId(107)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(108)]
        dbgBreakpointConditionType ConditionType
        {
            [DispId(108)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(109)]
        string Condition
        {
            [DispId(109)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(110)]
        string Language
        {
            [DispId(110)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(111)]
        dbgHitCountType HitCountType
        {
            [DispId(111)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        [DispId(112)]
        int HitCountTarget
        {
            [DispId(112)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// Besides Name, the members declared writable here are Enabled, Tag, BreakWhenHit, Message
        /// and FilterBy.
        /// </summary>
        [DispId(113)]
        bool Enabled
        {
            [DispId(113)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(113)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }

        [DispId(114)]
        string Tag
        {
            [DispId(114)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(114)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Dispatch IDs move to the 1100 range here. Each must stay exactly as declared, because
        /// late-bound calls are routed by this number rather than by name.
        /// </summary>
        [DispId(1102)]
        bool BreakWhenHit
        {
            [DispId(1102)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(1102)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }

        [DispId(1103)]
        string Message
        {
            [DispId(1103)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1103)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// FilterBy is read and written as a BSTR string in the same way as Message.
        /// </summary>
        [DispId(1107)]
        string FilterBy
        {
            [DispId(1107)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1107)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
