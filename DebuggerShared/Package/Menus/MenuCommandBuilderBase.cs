using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Design;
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

        public abstract IEnumerable<MenuCommand> GetMenuItems();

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
