using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Hud;
using DebuggerShared.Services;
using DebuggerShared.Services.EventArgs;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using EnvDTE;
using SolvaVex.StatementVisualization;

namespace SolvaVex.DebuggerSharedPro.Hud.Implementation.SetterBreakpointHit
{
    /// <summary>
    /// One value shown by the setter-breakpoint notification ("this" or "value" of the setter the debugger stopped in):
    /// obtained again each time the debugger breaks, and when starred members change what a value shows.
    /// </summary>
    internal class SetterBreakpointValueViewModel : ExpressionViewModel
    {
        private const int EvaluationTimeout = 1000;

        private readonly ExpressionValuesObtainerFactory _expressionValuesObtainerFactory;
        private readonly string _expression;
        private ExpressionValuesObtainer _obtainer;

        public SetterBreakpointValueViewModel(ExpressionValuesObtainerFactory expressionValuesObtainerFactory,
            IEnumerable<IStarsChangedObserver> starsChangedObservers, string expression)
            : base(ExpressionWithValue.Create(expression))
        {
            _expressionValuesObtainerFactory = expressionValuesObtainerFactory;
            _expression = expression;
            foreach (var observer in starsChangedObservers)
            {
                observer.StarsChanged += (sender, args) => Obtain();
            }
            VisualStudioEvents.DebuggerModeChanged += OnDebuggerModeChanged;
        }

        private void OnDebuggerModeChanged(object sender, DebugModeChangedEventArgs e)
        {
            if (e.NewMode == dbgDebugMode.dbgBreakMode)
            {
                Obtain();
            }
            else
            {
                ExpressionWithValue = ExpressionWithValue.Create(_expression);
            }
        }

        private void Obtain()
        {
            _obtainer?.Dispose();
            _obtainer = _expressionValuesObtainerFactory.Create(null, new[] { _expression }, EvaluationTimeout);
            _obtainer.ExpressionValuesObtained += (sender, args) =>
                ExpressionWithValue = args.ExpressionWithValues.FirstOrDefault() ?? ExpressionWithValue.Create(_expression);
        }
    }
}
