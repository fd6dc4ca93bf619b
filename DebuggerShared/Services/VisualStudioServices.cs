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

        public static Debugger4 DteDebugger => (Debugger4)Dte.Debugger;

        public static IComponentModel ComponentModel { get; private set; }

        public static IVsEditorAdaptersFactoryService VsEditorAdaptersFactoryService => ComponentModel.GetService<IVsEditorAdaptersFactoryService>();

        public static IDebuggerInternalAdapter DebuggerInternal =>
            _debuggerInternal ?? (_debuggerInternal = new DebuggerInternalAdapter(_serviceProvider.GetService(typeof(SVsShellDebugger))));

        /// <returns>A Visual Studio service, or null before the package set up the services.</returns>
        public static object GetService(Type serviceType) => _serviceProvider?.GetService(serviceType);

        public static IVsTextManager VsTextManager => (IVsTextManager)GetService(typeof(SVsTextManager));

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
    }
}
