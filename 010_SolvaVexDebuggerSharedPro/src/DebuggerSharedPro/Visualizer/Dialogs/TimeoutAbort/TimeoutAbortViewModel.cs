/*
 * Backs the dialog shown after a debugger evaluation timed out, working from the array of last
 * evaluated entries it is given. The OK command records OK as the result and raises CloseRequested
 * so the owner can close the window. TimeoutPropertyName finds the entry whose value equals the
 * timeout text and formats it as the parent's concrete type name, a dot and the property's display
 * name.
 */
using System;
using System.Windows.Input;
using DebuggerShared;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using SolvaVex.Infrastructure.Roslyn;
using static DebuggerShared.Visualizer.ExpressionEvaluation.VsSdkDebugProperty;

namespace SolvaVex.DebuggerSharedPro.Visualizer.Dialogs.TimeoutAbort
{
  internal class TimeoutAbortViewModel : ObservableObject
  {
    private const string TimeoutString = "Evaluation timed out";

    private readonly LastEvaluatedInfo[] _lastEvaluatedProperty;
    private ICommand _okCommand;

    public TimeoutAbortViewModel(LastEvaluatedInfo[] lastEvaluatedProperty)
    {
      _lastEvaluatedProperty = lastEvaluatedProperty;
    }

    public TimeoutAbortWindowResult Result => ResultInternal;
    public TimeoutAbortWindowResult ResultInternal { get; set; }

    public event Action CloseRequested;

    public ICommand OKCommand
    {
      get
      {
        if (_okCommand == null)
        {
          // The command is built on first read and cached, so every binding gets the same
          // instance.
          _okCommand = new RelayCommand((p) =>
          {
            // Result is set before CloseRequested fires, so it already reads OK when the modal
            // window returns.
            ResultInternal = TimeoutAbortWindowResult.OK; 
            CloseRequested?.Invoke();
          });
        }
        return _okCommand;
      }
    }

    private static DebugValue CreateDebugValue(DebugValue parent, IVsDebugPropertyAbstraction vsDebugProperty)
    {
      // With a parent, the value is built as a child that carries the property's display name and
      // type; without a parent, the root constructor is used.
      return parent != null ? new DebugValue(vsDebugProperty, parent, vsDebugProperty.DisplayName, vsDebugProperty.Type) : new DebugValue(vsDebugProperty, false);
    }

    public string TimeoutPropertyName
    {
      get
      {
        try
        {
          // The first entry whose value equals the timeout text wins; null entries and null
          // properties are skipped by the null-conditional checks.
          foreach (var t in _lastEvaluatedProperty)
          {
            if (t?.vsDebugProperty?.Value == TimeoutString)
            {
              var v = CreateDebugValue(t.Parent, t.vsDebugProperty);
              // Example: parent type "Ns.Foo" and display name "Bar" give "Ns.Foo.Bar"; with no
              // parent or no resolved type the prefix is empty, giving ".Bar".
              return (v.Parent?.GetConcreteType()?.GetFullyQualifiedMetadataName() ?? "") + "." + v.DisplayName;
            }
          }
        }
        catch (Exception exception)
        {
          // Any failure is logged without UI and falls through to the same empty string returned
          // when no entry matches.
          ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI($"{nameof(TimeoutPropertyName)} threw an exception", exception, WarnOrErrorLevel.Error);
        }
        return "";
      }
    }
  }
}
