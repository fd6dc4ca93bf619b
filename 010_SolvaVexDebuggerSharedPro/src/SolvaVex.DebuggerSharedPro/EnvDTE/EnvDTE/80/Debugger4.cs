/*
 * Declares the COM debugger automation interface used to drive a debugging session. It can resume
 * execution, run statements, read breakpoints and the current mode, set the current process and
 * program, switch hex display and write minidumps. As a [ComImport] interface with
 * [TypeIdentifier], its calls go to the native object whose interface ID matches the Guid. They
 * are dispatched by DispId for late binding and by declaration order for vtable calls.
 * Interface-typed values are marshalled as COM interface pointers.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using EnvDTE;
using EnvDTE80;
using EnvDTE90;

namespace EnvDTE90a
{
    [ComImport]
    [Guid("133BAD54-8E8D-451B-9DB0-AF38ED9819CC")]
    [TypeIdentifier]
    public interface Debugger4 : Debugger3
    {
        /// <summary>
        /// The default true is inserted at each C# call site, so Go() passes true explicitly and
        /// the native method never sees a missing argument.
        /// </summary>
        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Go([In] bool WaitForBreakOrEnd = true);

        /// <summary>
        /// Callers that omit the last two arguments pass -1 and false. The statement text goes in
        /// as a BSTR.
        /// </summary>
        [DispId(11)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ExecuteStatement([In] [MarshalAs(UnmanagedType.BStr)] string Statement, [In] int Timeout = -1, [In] bool TreatAsExpression = false);

        [DispId(100)]
        EnvDTE.Breakpoints Breakpoints
        {
            [DispId(100)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(102)]
        dbgDebugMode CurrentMode
        {
            [DispId(102)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// Setting CurrentProcess or CurrentProgram hands an interface pointer to the native
        /// object.
        /// </summary>
        [DispId(103)]
        EnvDTE.Process CurrentProcess
        {
            [DispId(103)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [DispId(103)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }

        [DispId(104)]
        EnvDTE.Program CurrentProgram
        {
            [DispId(104)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [DispId(104)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }

        [DispId(107)]
        bool HexDisplayMode
        {
            [DispId(107)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
            [DispId(107)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            set;
        }

        [DispId(110)]
        EnvDTE.Breakpoint BreakpointLastHit
        {
            [DispId(110)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Writes a minidump to FileName, passed as a BSTR, using the given dbgMinidumpOption.
        /// </summary>
        [DispId(1001)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void WriteMinidump([In] [MarshalAs(UnmanagedType.BStr)] string FileName, [In] dbgMinidumpOption Option);
    }
}
