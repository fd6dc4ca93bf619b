/*
 * Adds a condition expression with live evaluation to the breakpoint dialog base. The constructor
 * subscribes to the view model's own PropertyChanged events and keeps only the Condition changes.
 * It waits until edits pause, moves to the dispatcher, evaluates the text through
 * EvaluateCondition and stores the result in Evaluation. EvaluateCondition lets a subclass rewrite
 * the text through AugmentConditionForEvaluation, runs the Visual Studio SDK expression evaluator,
 * and updates IsErrorInCondition and ConditionErrorText. The Evaluation setter refreshes dependent
 * bindings and asks WPF to re-query command states.
 */
namespace SolvaVex.DebuggerSharedPro.UI
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Windows.Input;

    using global::DebuggerShared.Services.ErrorNotification;
    using global::DebuggerShared.Extension_Methods;
    using DotNet_Extensions = global::DebuggerShared.Extension_Methods.DotNet_Extensions;
    using global::DebuggerShared.Helpers;
    using global::DebuggerShared.Services;
    using global::DebuggerShared.UI.VsAdaptations;
    using global::DebuggerShared.Visualizer.ExpressionEvaluation;

    using SolvaVex.DebuggerSharedPro.Package;
    using SolvaVex.DebuggerSharedPro.Services;
    using SolvaVex.DebuggerSharedPro.UI.AddSetterBreakpoints;
    using SolvaVex.DebuggerSharedPro.Visualizer.TracePoints;
    using SolvaVex.DebuggerSharedPro.VisualStudioManagement.TraceMessages;
    using SolvaVex.Infrastructure.DataValues;
    using SolvaVex.Infrastructure.Roslyn;

    /// <summary>
    /// The common base for SetterBreakpoints and Tracepoints that support MethodBodyInjection.
    /// </summary>
    [Export]
    public abstract class SetterConditionalViewModel : BreakpointViewModelBase<BreakpointInfo>
    {
        #region Static Fields

        /// <summary>
        /// Quiet period for the throttle. Typing "a", "ab", "abc" less than 150 ms apart yields a
        /// single evaluation of "abc", 150 ms after the last keystroke.
        /// </summary>
        private static readonly TimeSpan MessagePreviewUpdateDelay = TimeSpan.FromMilliseconds(150);

        /// <summary>
        /// Holds the name of the Condition property once, so the constructor's filter can compare
        /// it against PropertyChangedEventArgs.PropertyName.
        /// </summary>
        private static readonly string ExpressionPopertyName = DotNet_Extensions.GetString.Of(() => default(SetterConditionalViewModel).Condition);

        #endregion

        #region Fields
        private bool _isConditionEnabled;

        private string _condition;

        private bool _isErrorInCondition;

        private string _conditionErrorText;

        private bool _evaluation;

        private SetterTracepointPreviewGenerator _previewGenerator;

        /// <summary>
        /// Holds the subscription returned by the constructor's Rx pipeline.
        /// </summary>
        private IDisposable _throttledEvalUpdates;

        #endregion

        protected SetterConditionalViewModel(BreakpointOnPropertyHelper helper, BreakpointLocator breakpointLocator, INavigationEngine navigationEngine) : base(helper, breakpointLocator, navigationEngine)
        {
            // Throttle emits on a timer thread, so ObserveOnDispatcher moves the work onto the
            // dispatcher of the thread running this constructor before EvaluateCondition and the
            // Evaluation setter run. Errors from the pipeline go to the error logger.
            this._throttledEvalUpdates = Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                    h => PropertyChanged += h,
                    h => PropertyChanged -= h)
                .Where(pattern => pattern.EventArgs.PropertyName == ExpressionPopertyName)
                .Select(pattern => ((SetterConditionalViewModel)pattern.Sender).Condition)
                .Throttle(MessagePreviewUpdateDelay)
                .ObserveOnDispatcher()
                .Select(arg => this.EvaluateCondition(arg))
                .Subscribe(
                evaluation => this.Evaluation = evaluation,
                ex => ErrorNotificationLogger.LogException(ex));
        }

        #region Protected Members
        /// <summary>
        /// Evaluate the expression created by <see cref="AugmentConditionForEvaluation"/>.
        /// </summary>
        /// <param name="arg">
        /// The arg.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        protected bool EvaluateCondition(string arg)
        {
            // A null from AugmentConditionForEvaluation means there is nothing to evaluate: the
            // result is false and the error flags keep their previous values.
            var expression = AugmentConditionForEvaluation(arg);
                        
            if (expression == null)
            {
                return false;
            }
            
            // A new evaluator is created for each evaluation.
            var value = new VsSDKExpressionEvaluator().EvaluateExpression(expression, 10000, false, true, false);

            // An invalid result is reported as an error only while the condition is enabled.
            // Otherwise the error flag is cleared, and ConditionErrorText keeps whatever text it
            // last had.
            if (value is InvalidDataValue && IsConditionEnabled)
            {
                this.IsErrorInCondition = true;
                this.ConditionErrorText = value.ToString();
            }
            else
            {
                this.IsErrorInCondition = false;
            }

            // Only a result whose concrete type is bool is returned as is. Any other type, for
            // example the int from "1 + 1", evaluates to false.
            if (value.GetConcreteType().Is(typeof(bool)))
            {
                return (bool)value.PrimitiveValue;
            }

            return false;
        }

        /// <summary>
        /// Used in updated live evaluation of condition
        /// <see cref="Evaluation"/>.
        /// </summary>
        /// <param name="condition">
        /// The condition.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        protected virtual string AugmentConditionForEvaluation(string condition)
        {
            // The base returns the text unchanged. An override can wrap it into a larger
            // expression, or return null to skip evaluation.
            return condition;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether the condition statement evaluated to true or false.
        /// </summary>
        /// <value>
        /// a value indicating whether the condition statement evaluated to true or false
        /// </value>
        public bool Evaluation
        {
            get { return this._evaluation; }

            set
            {
                this._evaluation = value;
                // Also raises IsConditionEnabled and calls
                // CommandManager.InvalidateRequerySuggested, so WPF re-queries command can-execute
                // states such as OK after each evaluation.
                this.RaisePropertyChanged(DotNet_Extensions.GetString.Of(() => this.Evaluation));
                this.RaisePropertyChanged(DotNet_Extensions.GetString.Of(() => this.IsConditionEnabled));
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to hit on special condition.
        /// </summary>
        /// <value>
        /// a value indicating whether to hit on special condition.
        /// </value>
        public bool IsConditionEnabled
        {
            get { return this._isConditionEnabled; }

            set
            {
                // There is no equality guard, so every assignment raises PropertyChanged.
                this._isConditionEnabled = value;
                this.RaisePropertyChanged(DotNet_Extensions.GetString.Of(() => IsConditionEnabled));
            }
        }

        /// <summary>
        /// Gets or sets the condition string.
        /// </summary>
        /// <value>
        /// The condition.
        /// </value>
        public string Condition
        {
            get { return this._condition; }

            set
            {               
                // Raising PropertyChanged for Condition is what feeds the throttled evaluation
                // pipeline built in the constructor.
                this._condition = value;
                this.RaisePropertyChanged(DotNet_Extensions.GetString.Of(() => this.Condition));                
            }
        }

        public bool IsErrorInCondition
        {
            get
            {
                return this._isErrorInCondition;
            }

            set
            {
                this._isErrorInCondition = value;
                this.RaisePropertyChanged(DotNet_Extensions.GetString.Of(() => this.IsErrorInCondition));
            }
        }

        public string ConditionErrorText
        {
            get
            {
                return this._conditionErrorText;
            }

            set
            {
                this._conditionErrorText = value;
                this.RaisePropertyChanged(DotNet_Extensions.GetString.Of(() => this.ConditionErrorText));
            }
        }
        #endregion

        protected override bool CanExecuteOk()
        {
            // Matches the base behaviour: OK stays enabled whatever the condition's evaluation or
            // error state.
            return true;
        }
    }
}
