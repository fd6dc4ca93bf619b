/*
 * Shows the timeout dialog modally from a shared MEF export, only when one of the last evaluated
 * entries holds the localized timeout text. A flag stops a second dialog from opening while one is
 * showing. The view model's close request closes the window, and the window's Closed event clears
 * the flag.
 */
using System.Windows;
using System.ComponentModel.Composition;
using DebuggerShared.UI;
using DebuggerShared.Services;
using System.Linq;
using static DebuggerShared.Visualizer.ExpressionEvaluation.VsSdkDebugProperty;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Dialogs.TimeoutAbort
{
  [Export(typeof(ITimeoutAbortWindowProvider))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  public class TimeoutAbortWindowProvider : ITimeoutAbortWindowProvider
  {
    private bool _open;

    public TimeoutAbortWindowResult ShowTimeoutAbortWindow()
    {
      // LastEvaluated comes from the statically imported VsSdkDebugProperty members.
      var lastEvaluatedProperty = LastEvaluated;
      
      return ShowTimeoutAbortWindowModal(lastEvaluatedProperty);
    }

    private TimeoutAbortWindowResult ShowTimeoutAbortWindowModal(LastEvaluatedInfo[] lastEvaluatedProperty)
    {
      // A call made while the dialog is already up returns OK without showing another.
      if (_open)
      {
        return TimeoutAbortWindowResult.OK;
      }

      // If no entry's value matches the localized timeout text, nothing is shown and the result is
      // OK.
      if (!lastEvaluatedProperty.Any(l => l.vsDebugProperty.Value == VisualStudioLocalizedStrings.EvaluationTimedOutVS2015AndUp))
      {
        return TimeoutAbortWindowResult.OK;
      }

      _open = true;
      var viewModel = new TimeoutAbortViewModel(lastEvaluatedProperty);
      var window = new TimeoutAbortWindow()
      {
        DataContext = viewModel
      };

      viewModel.CloseRequested += () =>
      {
        window.Close();
      };

      // The flag is cleared on Closed however the window closed, so a later timeout can show the
      // dialog again.
      window.Closed += (s, e) => _open = false;

      window.ShowModal();

      // If the window closed without OK, Result keeps whatever value it had by default.
      return viewModel.Result;
    }
  }
}
