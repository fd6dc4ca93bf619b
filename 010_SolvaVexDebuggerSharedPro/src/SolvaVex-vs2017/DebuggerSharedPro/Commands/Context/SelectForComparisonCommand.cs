/*
 * Offers the context-menu command that picks a watched value as the first side of a comparison.
 * The shared MEF part holds the comparison orchestrator and is enabled only while that
 * orchestrator has no left side and the value qualifies. On execution it opens the comparison
 * window with the picked value and null for the other value.
 */
using DebuggerShared;
using DebuggerShared.Commands.Context;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Factory;
using JetBrains.Annotations;
using SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI;
using System;
using System.ComponentModel.Composition;
using SafeDebuggerShared.Services.Telemetries;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace SolvaVex.DebuggerSharedPro.Commands.Context
{
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export]
  public class SelectForComparisonCommand : ContextCommand
  {
    private readonly ComparisonOrchestrator _comparisonOrchestrator;

    [ImportingConstructor]
    public SelectForComparisonCommand(ComparisonOrchestrator comparisonOrchestrator)
    {
      try
      {
        _comparisonOrchestrator = comparisonOrchestrator;
      }
      catch (Exception e)
      {
        ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e, WarnOrErrorLevel.Error);
      }
    }

    public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
    {
      return TelemetryAction.CompareSelect;
    }

    protected override bool CanExecuteImpl(ExpressionTextAndValue context)
    {
      // Values coming from WhenHit, WatchList or no context at all are never offered, whatever the
      // value itself is.
      if (context.SolvaVexContext == SolvaVexContext.WhenHit || context.SolvaVexContext == SolvaVexContext.WatchList ||
          context.SolvaVexContext == SolvaVexContext.None)
      {
        return false;
      }

      if (!CanEvaluateExpressionInTheFuture(context))
      {
        return false;
      }

        DebugValue debugValue = context.Value as DebugValue;
        if (debugValue != null)
        {
            if (debugValue.IsFake || debugValue.IsStale)
            {
                return false;
            }
        }

      // Only one left side can be pending, so once the orchestrator holds one the command stays
      // disabled until it is cleared. Null values are refused as well.
      if (_comparisonOrchestrator.LeftSide != null || context.Value.IsNull)
      {
        return false;
      }

      return DebugValueDoesNotRepresentType(context.Value);
    }

    protected override void ExecuteImpl(ExpressionTextAndValue context)
    {
      _comparisonOrchestrator.ShowComparisonWindow(context.Value, null);
    }
  }
}
