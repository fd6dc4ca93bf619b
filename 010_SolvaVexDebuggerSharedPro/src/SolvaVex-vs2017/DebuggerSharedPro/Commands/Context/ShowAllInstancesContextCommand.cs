namespace SolvaVex.DebuggerSharedPro.Commands.Context {
  using DebuggerShared.Commands.Context;

  using DebuggerShared.Visualizer;
  using DebuggerShared.Visualizer.Factory;

  using JetBrains.Annotations;

  using SolvaVex.DebuggerSharedPro.Visualizer.DumpHeapVisualizer;

  using System;
  using System.ComponentModel.Composition;

  using DebuggerShared.Extension_Methods;
  using DebuggerShared.Services.ErrorNotification;

  using SafeDebuggerShared.Services.Telemetries;
  using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export]
  public class ShowAllInstancesContextCommand : ContextCommand
  {
    private readonly SolvaVex.DebuggerSharedPro.Visualizer.DumpHeapVisualizer.ShowAllInstancesService _showAllInstancesService;

    [ImportingConstructor]
    public ShowAllInstancesContextCommand(ShowAllInstancesService showAllInstancesService)
    {
      try
      {
        _showAllInstancesService = showAllInstancesService;
      }
      catch (Exception e)
      {
        ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e, WarnOrErrorLevel.Error);
      }
    }

    public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
    {
      return TelemetryAction.ShowAllInstances;
    }

    protected override bool CanExecuteImpl(ExpressionTextAndValue context)
    {
      return
        context.SolvaVexContext != SolvaVexContext.ObjectTree &&
        _showAllInstancesService.CanShowAllInstances(context.Value.GetConcreteType());
    }

    protected override void ExecuteImpl(ExpressionTextAndValue context)
    {
      string typeMane = context.Value.GetConcreteType().ToDisplayString(Microsoft.CodeAnalysis.SymbolDisplayFormat.CSharpErrorMessageFormat);
      _showAllInstancesService.Show(typeMane, null);
    }
  }
}
