using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Design;
using DebuggerShared.Helpers.License;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.Factory;
using EnvDTE;
using Microsoft.VisualStudio.Shell;

namespace DebuggerShared.Package.Menus
{
    /// <summary>
    /// Builds the menu commands of one feature. The export is inherited: the package finds every builder and adds
    /// its commands to Visual Studio's menu command service.
    /// </summary>
    [InheritedExport]
    public abstract class MenuCommandBuilderBase
    {
        protected readonly IAboutWindowPresenter AboutWindowPresenter;

        protected MenuCommandBuilderBase(IAboutWindowPresenter aboutWindowPresenter)
        {
            AboutWindowPresenter = aboutWindowPresenter;
        }

        /// <summary>The licence state that trial-protected commands consult (set by MEF).</summary>
        [Import(AllowDefault = true)]
        public ITrialData TrialData { get; set; }

        /// <summary>Whether the feature's commands show only while the solution holds a C# project.</summary>
        protected bool VisibleOnlyOnCSharpProject { get; set; }

        public abstract IEnumerable<MenuCommand> GetMenuItems();

        /// <summary>A command that is enabled, and runs, only while the licence is valid.</summary>
        protected MenuCommand GetTrialProtectedMenuItem(CommandID commandId, Action action, EventHandler beforeQueryStatus = null)
        {
            var command = new OleMenuCommand((sender, e) =>
            {
                if (IsLicensed)
                    action();
            }, commandId);
            command.BeforeQueryStatus += (sender, e) =>
            {
                beforeQueryStatus?.Invoke(sender, e);
                if (VisibleOnlyOnCSharpProject)
                    command.Visible = HasCSharpProject();
                if (!IsLicensed)
                    command.Enabled = false;
            };
            return command;
        }

        private static bool HasCSharpProject()
        {
            const string CSharpProjectKind = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
            foreach (Project project in VisualStudioServices.Dte.Solution.Projects)
            {
                if (string.Equals(project.Kind, CSharpProjectKind, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        private bool IsLicensed => TrialData != null && TrialData.IsTrialOrLicenseValid;

        protected MenuCommand GetEnabledOnlyInDebugMenuItem(CommandID commandId, Action action)
        {
            var command = new OleMenuCommand((sender, e) => action(), commandId);
            command.BeforeQueryStatus += OnEnabledOnlyInDebugModeQueryStatus;
            return command;
        }

        protected virtual void OnEnabledOnlyInDebugModeQueryStatus(object sender, EventArgs e)
        {
            var button = sender as OleMenuCommand;
            if (button != null)
            {
                button.Enabled = VisualStudioServices.DteDebugger.CurrentMode != dbgDebugMode.dbgDesignMode;
                button.Visible = true;
            }
        }
    }
}
