using System;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Threading;
using DebuggerShared.Package.Menus;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using SolvaVex.Infrastructure.Common.Services;
using Task = System.Threading.Tasks.Task;

namespace DebuggerShared.Package
{
    /// <summary>
    /// The package Visual Studio loads (in the background, once a solution is open or debugging starts). It sets up
    /// the Visual Studio services, adds every menu command builder's commands and starts every <see cref="IStartable"/>
    /// of the component model.
    /// </summary>
    [PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
    [Guid(PackageGuidString)]
    [ProvideAutoLoad(UIContextGuids80.SolutionExists, PackageAutoLoadFlags.BackgroundLoad)]
    [ProvideAutoLoad(UIContextGuids80.Debugging, PackageAutoLoadFlags.BackgroundLoad)]
    public sealed class SolvaVexPackage : AsyncPackage
    {
        public const string PackageGuidString = "8e2f1a6c-94d3-4b0e-b5a7-3c61f0d2e8b9";

        protected override async Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            Logger.InitializeLoggerInBackground();
            await JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);
            VisualStudioServices.Initialize(this);

            var commandService = (IMenuCommandService)await GetServiceAsync(typeof(IMenuCommandService));
            foreach (var builder in VisualStudioServices.ComponentModel.GetExtensions<MenuCommandBuilderBase>())
            {
                foreach (var command in builder.GetMenuItems())
                {
                    commandService.AddCommand(command);
                }
            }

            foreach (var startable in VisualStudioServices.ComponentModel.GetExtensions<IStartable>())
            {
                if (startable.CanWaitForIdle)
                {
                    JoinableTaskFactory.StartOnIdle(() => Start(startable));
                }
                else
                {
                    Start(startable);
                }
            }
        }

        private static void Start(IStartable startable)
        {
            try
            {
                startable.Start();
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to start " + startable.GetType().Name, e);
            }
        }
    }
}
