using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using DebuggerShared.Settings;
using DebuggerShared.Hud.Implementation.Precognition.PredictEndOfMethod;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Suspendables;
using EnvDTE;
using SafeDebuggerShared.Visualizer.Controller;
using SolvaVex.Infrastructure.ExtensionMethods;

namespace DebuggerShared.Hud
{
    /// <summary>
    /// A HUD feature: decides which parts of the code to show something over (its targets) each time the debugger
    /// stops, hands new targets to its visualization and takes away the ones that are gone, and clears everything when
    /// the debugger runs or stops, or the code changes.
    /// </summary>
    public abstract class HudVisualizationControllerBase : IVisualizationController
    {
        protected readonly OpenTextViewCollection TextViewCollection;
        protected readonly DebugController _debugController;
        protected readonly PredictOrchestrator _predictOrchestrator;
        private readonly DelayedDispatcherActionRunner _delayedActionRunner;
        private readonly IHudVisualization _visualization;
        private readonly Dictionary<VisualizationTarget, IDisposable> _coordinatorMarks = new Dictionary<VisualizationTarget, IDisposable>();

        protected HudVisualizationControllerBase(OpenTextViewCollection textViewCollection, DebugController debugController,
            DelayedDispatcherActionRunner delayedActionRunner, IHudVisualization visualization,
            IVisualizationCoordinator visualizationCoordinator, PredictOrchestrator predictOrchestrator)
        {
            TextViewCollection = textViewCollection;
            _debugController = debugController;
            _delayedActionRunner = delayedActionRunner;
            _visualization = visualization;
            VisualizationCoordinator = visualizationCoordinator;
            _predictOrchestrator = predictOrchestrator;
        }

        protected IVisualizationCoordinator VisualizationCoordinator { get; }

        /// <summary>What the visualization shows now.</summary>
        public ImmutableHashSet<VisualizationTarget> Targets { get; private set; } = ImmutableHashSet<VisualizationTarget>.Empty;

        /// <summary>Raised after the targets changed.</summary>
        public event EventHandler HudUpdated;

        /// <summary>Works out the targets for the debugger's current position and calls <see cref="UpdateCurrentTargets"/>.</summary>
        protected abstract void InitiateHudUpdate();

        /// <summary>Shows <paramref name="targets"/>: new ones are visualized, those no longer there are cleared.</summary>
        protected void UpdateCurrentTargets(ImmutableHashSet<VisualizationTarget> targets)
        {
            List<VisualizationTarget> removed = Targets.Except(targets).ToList();
            List<VisualizationTarget> added = targets.Except(Targets).ToList();
            if (removed.Count > 0)
            {
                _visualization.Clear(removed);
                foreach (VisualizationTarget target in removed)
                {
                    ReleaseMark(target);
                }
            }
            Targets = targets;
            if (added.Count > 0)
            {
                _visualization.Visualize(added);
                foreach (VisualizationTarget target in added)
                {
                    _coordinatorMarks[target] = VisualizationCoordinator?.MarkAsVisualized(GetType(), target.SyntaxNodeOrToken);
                }
            }
            HudUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>A target of the whole node or token.</summary>
        protected VisualizationTarget CreateTarget(Microsoft.CodeAnalysis.SyntaxNodeOrToken nodeOrToken) => new VisualizationTarget(nodeOrToken);

        public void ClearAll()
        {
            _visualization.ClearAll();
            foreach (VisualizationTarget target in _coordinatorMarks.Keys.ToList())
            {
                ReleaseMark(target);
            }
            if (!Targets.IsEmpty)
            {
                Targets = ImmutableHashSet<VisualizationTarget>.Empty;
                HudUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Whether the feature shows anything with these settings: by default, while values are shown in the code.</summary>
        protected virtual bool ShouldBeEnabled(ElviRioSettings s) => s.GlanceMode != (int)GlanceModeType.DontGlance;

        /// <summary>Starts an update of the targets (on the dispatcher, once the current work is done).</summary>
        protected void Initiate()
        {
            _delayedActionRunner.Run(RunHudUpdate);
        }

        private void RunHudUpdate()
        {
            if (ShouldBeEnabled(ElviRioSettings.Default))
            {
                InitiateHudUpdate();
            }
        }

        public virtual void OnBreakStateChanged(DebuggerBreakStateData newState)
        {
            ClearAll();
            _delayedActionRunner.Run(RunHudUpdate);
        }

        public virtual void OnEnterRunMode(dbgEventReason reason)
        {
            ClearAll();
        }

        public virtual void OnEnterDesignMode(dbgEventReason reason)
        {
            ClearAll();
        }

        public virtual void OnBufferChanged(string filePath)
        {
            if (Targets.Any(t => filePath.IsSameFileName(t.SyntaxNodeOrToken.SyntaxTree?.FilePath)))
            {
                ClearAll();
            }
        }

        public virtual void OnBufferChangedDelayed()
        {
            if (_debugController.BreakStateData != null)
            {
                _delayedActionRunner.Run(RunHudUpdate);
            }
        }

        private void ReleaseMark(VisualizationTarget target)
        {
            IDisposable mark;
            if (_coordinatorMarks.TryGetValue(target, out mark))
            {
                mark?.Dispose();
                _coordinatorMarks.Remove(target);
            }
        }
    }
}
