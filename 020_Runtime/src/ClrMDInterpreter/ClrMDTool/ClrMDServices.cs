/*
 * Turns runtime method and type handles from a live process into metadata MethodBase and Type
 * objects through ClrMD. One shared instance keeps a single DataTarget and ClrRuntime; every
 * lookup first calls EnsureIsAttachedToProcess, which detaches and attaches passively again only
 * when the process id changes. The found method or type supplies its module file name and token or
 * name, which the ITypeUniverse resolves. Construction tries to preload the system dbgeng.dll and
 * ignores a failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection.Adds;
using System.Runtime.InteropServices;
using Microsoft.Diagnostics.Runtime;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    class ClrMDServices
    {
        public static readonly ClrMDServices Service = new ClrMDServices();

        public static bool IsAttached { get; set; }

        private const int LOAD_LIBRARY_SEARCH_DLL_LOAD_DIR = 0x00000100; 

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError =true)]
        static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hReservedNull, 
            int dwFlags);

        /// <summary>
        /// Any preload failure is swallowed so building the static Service instance does not throw.
        /// </summary>
        private ClrMDServices()
        {
            try
            {
                EnsureProperDebugEngineIsLoaded();
            }
            catch
            {
            }
        }

        ClrRuntime _runtime;
        DataTarget _dataTarget;
        int _currentAttachedProcess;

        internal MethodBase GetMethodFromHandle(
            int processId, ITypeUniverse typeUniverse, UInt64 handle)
        {
            EnsureIsAttachedToProcess(processId);

            // An unknown handle gives null here and becomes an InterpreterExecutionException
            // showing the handle as eight hex digits.
            var methodData = _runtime.GetMethodByHandle(handle);
            if (methodData == null)
            {
                throw new InterpreterExecutionException(
                    string.Format(
                        "Could not interpert delegate - cannot find method with handle 0x{0:x8}",
                        handle));
            }
            UInt32 metadataToken = methodData.MetadataToken;
            return (MethodBase)typeUniverse.ResolveModule(methodData.Type.Module.FileName)
                .ResolveMethod((int)metadataToken);

        }

        internal Microsoft.VisualStudio.Debugger.Metadata.Type GetTypeFromHandle(
            int processId, ITypeUniverse typeUniverse,
            MethodBase frameMethod, UInt64 handle)
        {
            EnsureIsAttachedToProcess(processId);

            // The handle is a method table; the ClrMD name is rewritten to reflection form, e.g.
            // List<Int32> becomes List`1[Int32], before the module lookup.
            var type = _runtime.Heap.GetTypeByMethodTable(handle);
            var typename = ClrMDTypeNameTools.ConvertNameClrMDToClr(type.Name);
            var result = typeUniverse.ResolveModule(type.Module.FileName).GetType(typename);
            // Without an exact match, takes the first type whose full name starts with the name
            // plus a backtick, e.g. Foo matches Foo`1, whatever its generic arity.
            if (result == null)
            {
                string genericClrName = typename + "`";
                result = typeUniverse.ResolveModule(type.Module.FileName)
                                    .GetTypes()
                                    .FirstOrDefault(t => t.FullName.StartsWith(genericClrName));
            }
            return result;
        }

        private void EnsureIsAttachedToProcess(int processId)
        {
            if (processId <= 0)
            {
                throw new InvalidOperationException("processId is not valid");
            }

            // _currentAttachedProcess starts at 0, so the first call attaches without calling
            // Detach.
            if (_currentAttachedProcess != processId)
            {
                if (_currentAttachedProcess > 0)
                {
                    Detach();
                }

                _runtime = ClrMDServices.Service.Attach(processId);
            }

            // The id is stored only after this check passes, so a call that throws here leaves the
            // next call to attach again.
            if (_runtime == null)
            {
                throw new InvalidOperationException("can not attach to process");
            }
            _currentAttachedProcess = processId;
        }

        private ClrRuntime Attach(int processId)
        {
            _dataTarget = DataTarget.AttachToProcess(
                processId,
                2000,
                AttachFlag.Passive);
            IsAttached = true;
            return CreateRuntime();
        }

        private ClrRuntime LoadDump(string fileName)
        {
            _dataTarget = DataTarget.LoadCrashDump(
                fileName,
                CrashDumpReader.DbgEng);
            IsAttached = true;
            return CreateRuntime();
        }

        private ClrRuntime CreateRuntime()
        {
            // Only the first CLR in the target is used; indexing an empty list throws.
            ClrInfo version = _dataTarget.ClrVersions[0];
            _runtime = version.CreateRuntime();
            return _runtime;
        }

        internal void Detach()
        {
            try
            {
                // The null-conditional calls do nothing when no target exists; if detaching
                // throws, the error is swallowed and IsAttached keeps its value.
                _dataTarget?.DebuggerInterface?.DetachProcesses();
                ClrMDServices.IsAttached = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Loads dbgeng.dll by full path from the system folder, with a flag that resolves its
        /// dependencies from that folder; a zero handle is rethrown as a Win32Exception built from
        /// the last Win32 error.
        /// </summary>
        private static void EnsureProperDebugEngineIsLoaded()
        {
            IntPtr ptr;
            string path = Environment.GetFolderPath(Environment.SpecialFolder.System);
            string fileName = Path.Combine(path, "dbgeng.dll");
            ptr = LoadLibraryEx(fileName, IntPtr.Zero, LOAD_LIBRARY_SEARCH_DLL_LOAD_DIR);
            if (ptr == IntPtr.Zero)
            {
                var ex = new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                throw ex;
            }
        }
    }
}
