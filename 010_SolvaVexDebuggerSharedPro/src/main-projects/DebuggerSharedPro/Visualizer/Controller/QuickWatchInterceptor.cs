/*
 * Takes over the Visual Studio Quick Watch command with a custom window when a feature toggle is
 * on. Start subscribes to the command's before-execution event. The handler resolves the
 * expression from the command parameter or the caret, then evaluates it and opens the custom
 * window modally.
 */
using System.ComponentModel.Composition;
using DebuggerShared.ContextActions;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI.ViewModels;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.DataValues;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerExtensions = DebuggerShared.Extension_Methods.DebuggerExtensions;
using ExpressionUnderCaretObtainHelper = DebuggerShared.Visualizer.Controller.ExpressionUnderCaretObtainHelper;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Controller
{
    /// <summary>
    /// Exported as one shared MEF part, and Start subscribes once.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class QuickWatchInterceptor : IStartable
    {
        private readonly IRoslynServices _roslyn;

        [ImportingConstructor]
        public QuickWatchInterceptor(DebugController debugController, IRoslynServices roslyn)
        {
            try
            {
                _roslyn = roslyn;
            }
            catch (System.Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", exception);
            }
        }

        /// <summary>
        /// Must be called before interception begins; until then the built-in command runs
        /// untouched.
        /// </summary>
        public void Start()
        {
            VisualStudioEvents.GetCommandEventsSubscription(Consts.CmdQuickWatch).BeforeCommandExecuted += OnBeforeQuickWatch;
        }

        /// <summary>
        /// Reports that Start must not wait for the IDE to become idle.
        /// </summary>
        public bool CanWaitForIdle => false;
        private readonly QuickWatchFeatureToggle _featureToggle = new QuickWatchFeatureToggle();

        private void OnBeforeQuickWatch(object sender, BeforeCommandExecutionEventArg e)
        {
            // With the toggle off the event is left untouched.
            if (_featureToggle.IsEnabled)
            {
                // An explicit command argument wins over the caret text, and whitespace is
                // normalized so multi-line selections become one expression.
                var expressionText =
                    CodeFormattingHelper.GetWhitespaceNormalizedCode(e.Parameter as string ??
                                                                     ExpressionUnderCaretObtainHelper.GetTextUnderCaret(_roslyn));
                ShowQuickWatch(expressionText);
                // Marks the command as handled after the custom window closes, because ShowModal
                // blocks until then.
                e.Handled = true;
            }
        }



        public static void ShowQuickWatch(string expressionText, bool autoEnterConditionalSearch = false)
        {
            // A blank expression opens the window with no values, and otherwise the expression is
            // evaluated once up front with a limit of 10000.
            IDataValue[] currentValues = string.IsNullOrWhiteSpace(expressionText)
                ? new IDataValue[0]
                : new[]
                    {
                        new VsSDKExpressionEvaluator().EvaluateExpression(expressionText, 10000)
                    };
            // The view model receives its own evaluator instance, separate from the one used for
            // the initial value.
            var quickWatchWindow = new QuickWatchWindow(new QuickWatchViewModel(expressionText, new VsSDKExpressionEvaluator(), currentValues, autoEnterConditionalSearch: autoEnterConditionalSearch));
            quickWatchWindow.ShowModal();
        }
    }
}
