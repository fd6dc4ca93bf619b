// Interop declarations of the CLR debugging API (cordebug.idl) that the fake values implement and call, with the
// signatures this folder uses: no served package declares them so. Where the real debugger loads them, the fake values
// are handed to it as these COM interfaces.
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Reflection.Adds;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    [ComImport, Guid("CC7BCAF7-8A68-11d2-983C-0000F808342D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ICorDebugValue
    {
        void GetType(out CorElementType pType);
        void GetSize(out uint pSize);
        [PreserveSig] int GetAddress(out ulong pAddress);
    }

    [ComImport, Guid("CC7BCAF8-8A68-11d2-983C-0000F808342D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ICorDebugGenericValue : ICorDebugValue
    {
        void GetValue(IntPtr pTo);
        void SetValue(IntPtr pFrom);
    }

    [ComImport, Guid("CC7BCAF9-8A68-11d2-983C-0000F808342D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ICorDebugReferenceValue : ICorDebugValue
    {
        void IsNull(out int pbNull);
        void GetValue(out ulong pValue);
        void SetValue(ulong value);
        [PreserveSig] int Dereference(out ICorDebugValue ppValue);
    }

    [ComImport, Guid("029596E8-276B-46a1-9821-732E96BBB00B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ICorDebugHandleValue : ICorDebugReferenceValue
    {
        [PreserveSig] new int Dereference(out ICorDebugValue ppValue);
        void GetHandleType(out CorDebugHandleType pType);
        [PreserveSig] int Dispose();
    }

    [ComImport, Guid("18AD3D6E-B7D2-11d2-BD04-0000F80849BD"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ICorDebugObjectValue : ICorDebugValue
    {
        void GetClass(out ICorDebugClass ppClass);
        [PreserveSig] int GetFieldValue(ICorDebugClass pClass, uint fieldDef, out ICorDebugValue ppValue);
    }

    [ComImport, Guid("CC7BCAFC-8A68-11d2-983C-0000F808342D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ICorDebugBoxValue : ICorDebugValue
    {
        void GetObject(out ICorDebugObjectValue ppObject);
    }

    [ComImport, Guid("CC7BCAFD-8A68-11d2-983C-0000F808342D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ICorDebugStringValue : ICorDebugValue
    {
        void GetLength(out uint pcchString);
        void GetString(uint cchString, out uint pcchString, [Out, MarshalAs(UnmanagedType.LPArray)] char[] str);
    }

    [ComImport, Guid("0405B0DF-A660-11d2-BD02-0000F80849BD"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ICorDebugArrayValue : ICorDebugValue
    {
        void GetElementType(out CorElementType pType);
        void GetRank(out uint pnRank);
        void GetCount(out uint pnCount);
        void GetDimensions(uint cdim, [Out, MarshalAs(UnmanagedType.LPArray)] uint[] dims);
        void HasBaseIndicies(out int pbHasBaseIndicies);
        void GetBaseIndicies(uint cdim, [Out, MarshalAs(UnmanagedType.LPArray)] uint[] indicies);
        void GetElement(uint cdim, [In, MarshalAs(UnmanagedType.LPArray)] int[] indices, out ICorDebugValue ppValue);
        void GetElementAtPosition(uint nPosition, out ICorDebugValue ppValue);
    }

    [ComImport, Guid("5F69C5E5-3E12-42DF-B371-F9D761D6EE24"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ICorDebugComObjectValue
    {
        void GetCachedInterfaceTypes(int bIInspectableOnly, out ICorDebugTypeEnum ppInterfacesEnum);
        void GetCachedInterfacePointers(int bIInspectableOnly, int celt, out int pceltFetched, [Out, MarshalAs(UnmanagedType.LPArray)] ulong[] ptrs);
    }

    [ComImport, Guid("CC7BCAF5-8A68-11d2-983C-0000F808342D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ICorDebugClass
    {
    }

    [ComImport, Guid("D613F0BB-ACE1-4c19-BD72-E4C08D5DA7F5"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ICorDebugType
    {
    }

    [ComImport, Guid("CC7BCB01-8A68-11d2-983C-0000F808342D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ICorDebugEnum
    {
        void Skip(uint celt);
        void Reset();
        void Clone(out ICorDebugEnum ppEnum);
        void GetCount(out uint pcelt);
    }

    [ComImport, Guid("10F27499-9DF2-43ce-8333-A321D7C99CB4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ICorDebugTypeEnum : ICorDebugEnum
    {
        [PreserveSig] int Next(uint celt, [Out, MarshalAs(UnmanagedType.LPArray)] ICorDebugType[] values, out uint pceltFetched);
    }

    [ComImport, Guid("6164D242-1015-4BD6-8CBE-D0DBD4B8275A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ICorDebugGuidToTypeEnum : ICorDebugEnum
    {
        [PreserveSig] int Next(uint celt, [Out, MarshalAs(UnmanagedType.LPArray)] CorDebugGuidToTypeMapping[] values, out uint pceltFetched);
    }

    [StructLayout(LayoutKind.Sequential)]
    struct CorDebugGuidToTypeMapping
    {
        public Guid iid;
        public ICorDebugType pType;

        public CorDebugGuidToTypeMapping(Guid iid, ICorDebugType pType)
        {
            this.iid = iid;
            this.pType = pType;
        }
    }

    enum CorDebugHandleType
    {
        HANDLE_STRONG = 1,
        HANDLE_WEAK_TRACK_RESURRECTION = 2,
    }

    enum CorDebugThreadState
    {
        THREAD_RUN = 0,
        THREAD_SUSPEND = 1,
    }

    [ComImport, Guid("3d6f5f62-7538-11d3-8d5b-00104b35e7ef"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ICorDebugController
    {
        void Stop(uint dwTimeout);
        void Continue(int fIsOutOfBand);
        void IsRunning(out int pbRunning);
        void HasQueuedCallbacks(ICorDebugThread pThread, out int pbQueued);
        void EnumerateThreads(out ICorDebugThreadEnum ppThreads);
        void SetAllThreadsDebugState(CorDebugThreadState state, ICorDebugThread pExceptThisThread);
        void Detach();
        void Terminate(uint exitCode);
        void CanCommitChanges(uint cSnapshots, ref ICorDebugEditAndContinueSnapshot pSnapshots, out ICorDebugErrorInfoEnum pError);
        void CommitChanges(uint cSnapshots, ref ICorDebugEditAndContinueSnapshot pSnapshots, out ICorDebugErrorInfoEnum pError);
    }

    [ComImport, Guid("3d6f5f63-7538-11d3-8d5b-00104b35e7ef"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ICorDebugAppDomain : ICorDebugController
    {
        new void Stop(uint dwTimeout);
        new void Continue(int fIsOutOfBand);
        new void IsRunning(out int pbRunning);
        new void HasQueuedCallbacks(ICorDebugThread pThread, out int pbQueued);
        new void EnumerateThreads(out ICorDebugThreadEnum ppThreads);
        new void SetAllThreadsDebugState(CorDebugThreadState state, ICorDebugThread pExceptThisThread);
        new void Detach();
        new void Terminate(uint exitCode);
        new void CanCommitChanges(uint cSnapshots, ref ICorDebugEditAndContinueSnapshot pSnapshots, out ICorDebugErrorInfoEnum pError);
        new void CommitChanges(uint cSnapshots, ref ICorDebugEditAndContinueSnapshot pSnapshots, out ICorDebugErrorInfoEnum pError);
        [PreserveSig] int GetProcess(out IntPtr ppProcess);
        void EnumerateAssemblies(out ICorDebugAssemblyEnum ppAssemblies);
        void GetModuleFromMetaDataInterface([MarshalAs(UnmanagedType.IUnknown)] object pIMetaData, out ICorDebugModule ppModule);
        void EnumerateBreakpoints(out ICorDebugBreakpointEnum ppBreakpoints);
        void EnumerateSteppers(out ICorDebugStepperEnum ppSteppers);
        void IsAttached(out int pbAttached);
        void GetName(uint cchName, out uint pcchName, [MarshalAs(UnmanagedType.LPWStr)] StringBuilder szName);
        [PreserveSig] int GetObject(out ICorDebugValue ppObject);
        void Attach();
        void GetID(out uint pId);
    }

    [ComImport, Guid("096E81D5-ECDA-4202-83F5-C65980A9EF75"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ICorDebugAppDomain2
    {
        void GetArrayOrPointerType(CorElementType elementType, uint nRank, ICorDebugType pTypeArg, out ICorDebugType ppType);
        void GetFunctionPointerType(uint nTypeArgs, [MarshalAs(UnmanagedType.LPArray)] ICorDebugType[] ppTypeArgs, out ICorDebugType ppType);
    }

    [ComImport, Guid("8CB96A16-B588-42E2-B71C-DD849FC2ECCC"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ICorDebugAppDomain3
    {
        void GetCachedWinRTTypesForIIDs(uint cReqTypes, [MarshalAs(UnmanagedType.LPArray)] Guid[] iidsToResolve, out ICorDebugTypeEnum ppTypesEnum);
        void GetCachedWinRTTypes(out ICorDebugGuidToTypeEnum ppGuidToTypeEnum);
    }

    [ComImport, Guid("3d6f5f64-7538-11d3-8d5b-00104b35e7ef"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ICorDebugProcess
    {
    }

    [ComImport, Guid("938c6d66-7fb6-4f69-b389-425b8987329b"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ICorDebugThread
    {
    }

    [ComImport, Guid("CC7BCB06-8A68-11d2-983C-0000F808342D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ICorDebugThreadEnum
    {
    }

    [ComImport, Guid("6DC3FA01-D7CB-11d2-8A95-0080C792E5D8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ICorDebugEditAndContinueSnapshot
    {
    }

    [ComImport, Guid("F0E18809-72B5-11d2-976F-00A0C9B4D50C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ICorDebugErrorInfoEnum
    {
    }

    [ComImport, Guid("4A2A1EC9-85EC-4BFB-9F15-A89FDFE0FE83"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ICorDebugAssemblyEnum
    {
    }

    [ComImport, Guid("dba2d8c1-e5c5-4069-8c13-10a7c6abf43d"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ICorDebugModule
    {
    }

    [ComImport, Guid("CC7BCB03-8A68-11d2-983C-0000F808342D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ICorDebugBreakpointEnum
    {
    }

    [ComImport, Guid("CC7BCB04-8A68-11d2-983C-0000F808342D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ICorDebugStepperEnum
    {
    }
}
