/*
 * Handles debugger mode changes for the foreach visualizer, exported as one shared MEF part.
 * Whenever the break state changes it hides the foreach tool window. On returning to design mode
 * it first ends any pending skip-to-iteration operation, then drops the remembered break state and
 * detaches the tool window's control from its foreach data. Run-mode and buffer-change
 * notifications are accepted but do nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Extension_Methods.Solvavex.Infrastructure.DataValues;
using DebuggerShared.Roslyn;
using DebuggerShared.UI;
using DebuggerShared.Visualizer;
using EnvDTE;
using DebuggerShared.Services;
using SolvaVex.DebuggerSharedPro.Visualizer.ForEach.Control;
using SolvaVex.DebuggerSharedPro.Visualizer.ForEach.ToggleButton;
using SolvaVex.InternalInfrastructure.Logging.EventsCaptureTool;
using DebuggerShared.Services.ErrorNotification;
using EnvDTE90a;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.DebuggerSharedPro.Services;
using VsDebugger = DebuggerShared.VsDebugger;

namespace SolvaVex.DebuggerSharedPro.Visualizer.ForEach
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ForEachVisualizationController : IVisualizationController
    {
        private DebuggerBreakStateData _lastState;
        private readonly SkipToIterationController _skipToIterationController;
        private readonly SideEffectAnalyzer _sideEffectAnalyzer;

        /// <summary>
        /// If either assignment throws, the error is logged without showing a notification and the
        /// part is still constructed, so later calls rely on these fields having been set.
        /// </summary>
        [ImportingConstructor]
        public ForEachVisualizationController(SideEffectAnalyzer sideEffectAnalyzer,SkipToIterationController skipToIterationController)
        {
            try
            {
                _sideEffectAnalyzer = sideEffectAnalyzer;
                _skipToIterationController = skipToIterationController;
            }
            catch (Exception ex)
            {
                global::DebuggerShared.Services.ErrorNotification.ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex, WarnOrErrorLevel.NonCriticalError);
            }
        }

        /// <summary>
        /// Order matters here: the skip controller re-enables the user's breakpoints and deletes
        /// its own before the control is disassociated and the window hidden.
        /// </summary>
        public void OnEnterDesignMode(dbgEventReason reason)
        {
            _skipToIterationController.OnBeforeEnterDesignMode();
            _lastState = null;
            GetForeachControl().Disassociate();
            Clear();
        }

        public ForeachStatementData GetCurrentlyViewedForeachStatement()
        {
            return GetForeachControl().ForeachData;
        }

        private static ForEachControl GetForeachControl()
        {
            // Returns the WPF control hosted inside the foreach tool window; the association with
            // a loop is kept on that control, not on this controller.
            return VisualStudioServices.ToolWindowFactory.GetToolWindow<DebuggerSharedPro.Visualizer.ForEach.Control.ForEachControl>().ContentControl;
        }

        public void OnEnterRunMode(dbgEventReason reason)
        {
        }

        public void OnBufferChanged(string filePath)
        {
        }

        public void OnBufferChangedDelayed()
        {
        }

        public void OnBreakStateChanged(DebuggerBreakStateData newState)
        {
            Clear();
        }

        private void Clear()
        {
            // The lookup can return null, and then nothing is hidden.
            var toolWindow = VisualStudioServices.ToolWindowFactory.GetToolWindow<DebuggerSharedPro.Visualizer.ForEach.Control.ForEachControl>();
            if (toolWindow != null)
            {
                toolWindow.WindowFrame.Hide();
            }
        }

        /// <summary>
        /// Every foreach entry loads its items with the same side-effect permission and the stored
        /// break state.
        /// </summary>
        private void LoadAllItemsIfPossible(IEnumerable<ForeachStatementData> foreachList, bool allowSideEffects)
        {
            foreach (var forEachData in foreachList)
            {
                forEachData.LoadAllItemsIfPossible(allowSideEffects, _lastState);
            }
        }
    }

   
}
