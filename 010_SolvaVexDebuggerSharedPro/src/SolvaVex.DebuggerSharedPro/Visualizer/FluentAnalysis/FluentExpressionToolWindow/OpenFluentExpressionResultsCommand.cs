/*
 * Shows and hides the fluent expression results tool window. One shared instance is exported both
 * as a command and as IFluentPartResultsViewerDispatcher. Executing the command shows the window
 * when the context part is selected and hides it otherwise. Every lookup of the tool window sets
 * the shared results view model as its DataContext and relays the window's OnHide to this object's
 * OnHide. Start, called through IStartable, watches the design-mode, empty-solution and
 * no-solution UI contexts and hides the window when the observer reports a match.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;

using DebuggerShared.Commands;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using static DebuggerShared.Services.VisualStudioServices;
using VisualStudioServices = DebuggerShared.Services.VisualStudioServices; // not Microsoft.VisualStudio's
using DebuggerShared.Visualizer.Factory;

using Microsoft.VisualStudio;

using SolvaVex.DebuggerSharedPro.Hud.Implementation.FluentAnalysis.Model;
using SolvaVex.Infrastructure.Common.Events;
using SolvaVex.Infrastructure.Common.Services;

using SafeDebuggerShared.Services.Telemetries;

namespace SolvaVex.DebuggerSharedPro.Commands.FluentAnalysis
{
    [Export, Export(typeof(IFluentPartResultsViewerDispatcher)), PartCreationPolicy(CreationPolicy.Shared)]
    internal class OpenFluentExpressionResultsCommand : OzCommand<OpenFluentFlowPartContextData>
        , IFluentPartResultsViewerDispatcher
        , IStartable
    {
        /// <summary>
        /// Created in Start, so no hiding on UI-context matches happens before Start runs.
        /// </summary>
        private VSCmdUiContextObserver _cmdUiContextObserver;
        /// <summary>
        /// Set true on show and false on hide or on a UI-context match.
        /// </summary>
        private bool _toolWindowCanBeVisibleFlag;

        private readonly Visualizer.FluentAnalysis.FluentExpressionToolWindow.FluentExpressionResultsViewModel _fluentExpressionResultsViewModel;

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        [ImportingConstructor]
        public OpenFluentExpressionResultsCommand(Visualizer.FluentAnalysis.FluentExpressionToolWindow.FluentExpressionResultsViewModel fluentExpressionResultsViewModel)
        {
            try
            {
                _fluentExpressionResultsViewModel = fluentExpressionResultsViewModel;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger
                    .LogErrorWithoutShowingErrorNotificationUI(
                        "Error in MEF ctor",
                        e);
            }
        }

        public event EventHandler OnHide;

        public override TelemetryAction GetTelemetryAction(OpenFluentFlowPartContextData partContext) => TelemetryAction.OpenFluentResultsPaneCommand;

        /// <summary>
        /// Always enabled, because a missing context or part leads to hiding rather than refusing.
        /// </summary>
        protected override bool CanExecuteImpl(OpenFluentFlowPartContextData partContext) => true;

        protected override void ExecuteImpl(OpenFluentFlowPartContextData partContext)
        {
            if (!CanExecuteImpl(partContext))
                return;

            // A null context, a null part and an unselected part all take the hide path.
            if (partContext?.Part?.IsSelected == true)
                ((IFluentPartResultsViewerDispatcher)this).ShowResults();
            else
                ((IFluentPartResultsViewerDispatcher)this).HideResult();
        }

        void IFluentPartResultsViewerDispatcher.ShowResults()
        {
            var toolWindow = GetFluentExpressionResultsViewToolWindow();
            // The view model is marked active before the frame is shown, and ShowNoActivate
            // displays the frame without giving it focus.
            _fluentExpressionResultsViewModel.Active = true;
            toolWindow.WindowFrame.ShowNoActivate();
            _toolWindowCanBeVisibleFlag = true;
        }

        void IFluentPartResultsViewerDispatcher.HideResult()
        {
            // Hiding does not reset the view model's Active flag.
            GetFluentExpressionResultsViewToolWindow()
                .WindowFrame
                .Hide();
            _toolWindowCanBeVisibleFlag = false;
        }

        /// <summary>
        /// IVsWindowFrame.IsVisible returns S_OK only for a visible frame, and a missing window or
        /// frame yields false through the null-conditional chain.
        /// </summary>
        bool IFluentPartResultsViewerDispatcher.IsVisible => GetFluentExpressionResultsViewToolWindow()?.WindowFrame?.IsVisible() == VSConstants.S_OK;

        private IToolWindowPane<Visualizer.FluentAnalysis.FluentExpressionToolWindow.FluentExpressionResultsView> GetFluentExpressionResultsViewToolWindow()
        {
            var toolWindow = VisualStudioServices.ToolWindowFactory.GetToolWindow<Visualizer.FluentAnalysis.FluentExpressionToolWindow.FluentExpressionResultsView>();

            // Wraps ToolWindow_Hide through CreateWeakHandler, passing the unsubscribe action it
            // uses to detach. Each lookup attaches another such handler.
            var handler = this.CreateWeakHandler(ToolWindow_Hide, h => toolWindow.OnHide -= h);

            toolWindow.OnHide += handler;

            // Assigns the shared view model only when a different DataContext is set, so repeated
            // lookups do not rebind it.
            if (toolWindow.ContentControl.DataContext != _fluentExpressionResultsViewModel)
                toolWindow.ContentControl.DataContext = _fluentExpressionResultsViewModel;

            return toolWindow;
        }

        private void ToolWindow_Hide(object sender, EventArgs e)
        {
            OnHide?.Invoke(this, EventArgs.Empty);
        }

        public bool CanWaitForIdle => true;

        public void Start()
        {
            _cmdUiContextObserver =
                new VSCmdUiContextObserver(
                    Microsoft.VisualStudio.VSConstants.UICONTEXT_DesignMode,
                    Microsoft.VisualStudio.VSConstants.UICONTEXT_EmptySolution,
                    Microsoft.VisualStudio.VSConstants.UICONTEXT_NoSolution
                );
            _cmdUiContextObserver.OnMatch += OnVisualStudioEventMatchToCriteria;
        }

        /// <summary>
        /// Clears the visibility flag first, then hides the window only if it exists and is
        /// visible.
        /// </summary>
        private void OnVisualStudioEventMatchToCriteria(object sender, EventArgs eventArgs)
        {
            _toolWindowCanBeVisibleFlag = false;
            HideToolWindowIfVisible();
        }

        [SuppressMessage("ReSharper", "PossibleNullReferenceException")]
        private void HideToolWindowIfVisible()
        {
            // Returns early unless ToolWindowFactory reports a tool window with this GUID. The
            // lookup below, which attaches a handler and may set DataContext, therefore runs only
            // for an existing window.
            if(!VisualStudioServices.ToolWindowFactory.ToolWindowExists(Guid.Parse("751B886F-35B4-4F6A-855F-E0FB1D7E1FB2")))
                return;

            if (GetFluentExpressionResultsViewToolWindow()?.WindowFrame?.IsVisible() == VSConstants.S_OK)
                ((IFluentPartResultsViewerDispatcher) this).HideResult();
        }
    }
}
