using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Hud;
using DebuggerShared.Misc;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Suspendables;
using SafeDebuggerShared.Visualizer.Controller;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Visualizer
{
    /// <summary>
    /// Starts the visualization controllers: sets the visualization coordinator up with all of them, and tells each the
    /// debugger's break, run and design mode changes and the code's changes (once at once, once after a pause).
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class VisualizationManager : IStartable
    {
        private static readonly TimeSpan BufferChangedDelay = TimeSpan.FromMilliseconds(500);

        private readonly DebugController _debugController;
        private readonly OpenTextViewCollection _openTextViews;
        private readonly IVisualizationCoordinatorInitializer _coordinatorInitializer;
        private readonly List<IVisualizationController> _controllers;
        private DelayedActionRunner _bufferChangedDelayed;

        [ImportingConstructor]
        public VisualizationManager(DebugController debugController, OpenTextViewCollection openTextViews,
            [Import(AllowDefault = true)] IVisualizationCoordinatorInitializer coordinatorInitializer,
            [ImportMany] IEnumerable<IVisualizationController> controllers)
        {
            _debugController = debugController;
            _openTextViews = openTextViews;
            _coordinatorInitializer = coordinatorInitializer;
            _controllers = controllers.ToList();
        }

        public bool CanWaitForIdle => false;

        public void Start()
        {
            _coordinatorInitializer?.Initialize(_controllers);
            _debugController.BreakStateChanged += (s, state) => ForEachController(c => c.OnBreakStateChanged(state));
            _debugController.EnterRunMode += (s, e) => ForEachController(c => c.OnEnterRunMode(e.Reason));
            _debugController.EnterDesignMode += (s, e) => ForEachController(c => c.OnEnterDesignMode(e.Reason));
            _openTextViews.BufferChanged += OnBufferChanged;
        }

        private void OnBufferChanged(object sender, string filePath)
        {
            ForEachController(c => c.OnBufferChanged(filePath));
            _bufferChangedDelayed?.Cancel();
            _bufferChangedDelayed = DelayedActionRunner.Run(BufferChangedDelay, () => ForEachController(c => c.OnBufferChangedDelayed()));
        }

        private void ForEachController(Action<IVisualizationController> action)
        {
            foreach (IVisualizationController controller in _controllers)
            {
                try
                {
                    action(controller);
                }
                catch (Exception e)
                {
                    ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Visualization controller " + controller.GetType().Name + " failed", e);
                }
            }
        }
    }
}
