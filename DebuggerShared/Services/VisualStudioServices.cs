using System;
using System.Threading;
using System.Threading.Tasks;
using DebuggerShared.Services.Debugger;
using EnvDTE;
using EnvDTE80;
using EnvDTE90a;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;

namespace DebuggerShared.Services
{
    /// <summary>The Visual Studio services SolvaVex works with, got once from the package's service provider.</summary>
    public static class VisualStudioServices
    {
        private static IServiceProvider _serviceProvider;
        private static IDebuggerInternalAdapter _debuggerInternal;
        private static TaskScheduler _uiScheduler;

        public static DTE2 Dte { get; private set; }

        /// <summary>The package's service provider (the package itself), as the settings are made from it.</summary>
        public static IServiceProvider Package => _serviceProvider;

        public static Debugger4 DteDebugger => (Debugger4)Dte.Debugger;

        public static IComponentModel ComponentModel { get; private set; }

        public static IVsMonitorSelection MonitorSelection => (IVsMonitorSelection)GetService(typeof(SVsShellMonitorSelection));

        /// <summary>Visual Studio is older than Visual Studio 2015 (version 14).</summary>
        public static bool PreVS14 => new Version(Dte.Version).Major < 14;

        /// <summary>The C# language service's debugging information (where a breakpoint may stand), or null.</summary>
        public static IVsLanguageDebugInfo CSharpLanguageDebugInfo
        {
            get
            {
                var serviceProvider = Dte as Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
                Guid languageService = CSharpLanguageServiceId;
                Guid debugInfo = typeof(IVsLanguageDebugInfo).GUID;
                if (serviceProvider == null || serviceProvider.QueryService(ref languageService, ref debugInfo, out IntPtr pointer) != 0 || pointer == IntPtr.Zero)
                {
                    return null;
                }
                try
                {
                    return System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(pointer) as IVsLanguageDebugInfo;
                }
                finally
                {
                    System.Runtime.InteropServices.Marshal.Release(pointer);
                }
            }
        }

        // The C# language service (Roslyn's).
        private static readonly Guid CSharpLanguageServiceId = new Guid("694DD9B6-B865-4C5B-AD85-86356E9C88DC");

        public static IVsEditorAdaptersFactoryService VsEditorAdaptersFactoryService => ComponentModel.GetService<IVsEditorAdaptersFactoryService>();

        public static IVsTextManager VsTextManager => (IVsTextManager)GetService(typeof(SVsTextManager));

        public static ToolWindowFactory ToolWindowFactory { get; } = new ToolWindowFactory();

        public static Microsoft.VisualStudio.Text.Operations.ITextBufferUndoManagerProvider TextBufferUndoManagerProvider =>
            ComponentModel.GetService<Microsoft.VisualStudio.Text.Operations.ITextBufferUndoManagerProvider>();

        public static IDebuggerInternalAdapter DebuggerInternal =>
            _debuggerInternal ?? (_debuggerInternal = new DebuggerInternalAdapter(_serviceProvider.GetService(typeof(SVsShellDebugger))));

        /// <returns>A Visual Studio service, or null before the package set up the services.</returns>
        public static object GetService(Type serviceType) => _serviceProvider?.GetService(serviceType);

        /// <summary>The service registered as <typeparamref name="TService"/>, as its interface <typeparamref name="TInterface"/>.</summary>
        public static TInterface GetService<TService, TInterface>() where TInterface : class => GetService(typeof(TService)) as TInterface;

        /// <returns>The scheduler of Visual Studio's UI thread, on which the package set up the services.</returns>
        public static TaskScheduler GetSynchronizationContext() => _uiScheduler ?? TaskScheduler.FromCurrentSynchronizationContext();

        public static void Initialize(IServiceProvider serviceProvider)
        {
            if (SynchronizationContext.Current != null)
            {
                _uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            }
            _serviceProvider = serviceProvider;
            Dte = (DTE2)serviceProvider.GetService(typeof(DTE));
            ComponentModel = (IComponentModel)serviceProvider.GetService(typeof(SComponentModel));
            VisualStudioEvents.Initialize(Dte);
            VisualStudioEvents.InitializeDebugger((IVsDebugger)serviceProvider.GetService(typeof(SVsShellDebugger)));
            VisualStudioEvents.InitializeSolution((IVsSolution)serviceProvider.GetService(typeof(SVsSolution)));
        }

        /// <returns>The running Visual Studio's version, as its DTE gives it ("17.0").</returns>
        public static Version GetVisualStudioVersion() => Version.Parse(Dte.Version);
    }
}
