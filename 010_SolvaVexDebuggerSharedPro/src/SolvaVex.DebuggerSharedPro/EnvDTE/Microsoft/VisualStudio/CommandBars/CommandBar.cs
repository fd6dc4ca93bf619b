/*
 * Declares a COM command bar interface, bound to the native interface by its Guid, that exposes
 * its controls collection and a name that can be read and written.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.CommandBars
{
    [ComImport]
    [Guid("D27B4DFE-351C-4AD4-9211-F49BEC19106D")]
    [TypeIdentifier]
    public interface CommandBar : _IVsMsoOleAccDispObj
    {
        /// <summary>
        /// These large dispatch IDs are fixed by the native interface and must match it exactly.
        /// </summary>
        [DispId(1610874883)]
        CommandBarControls Controls
        {
            [DispId(1610874883)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(1610874894)]
        string Name
        {
            [DispId(1610874894)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1610874894)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }
}
