/*
 * Offers a context-menu command that asks ShowAllInstancesService to show instances of a value's
 * concrete type. The shared MEF part leaves both decisions to that service: whether the type
 * qualifies, and, on execution, the showing itself, keyed by the type's display name.
 */
namespace SolvaVex.DebuggerSharedPro.Commands.Context {
  using global::DebuggerShared.Commands.Context;

  using global::DebuggerShared.Visualizer;
  using global::DebuggerShared.Visualizer.Factory;

  using JetBrains.Annotations;

  using SolvaVex.DebuggerSharedPro.Visualizer.DumpHeapVisualizer;

  using System;
  using System.ComponentModel.Composition;

  using global::DebuggerShared.Extension_Methods;
  using global::DebuggerShared.Services.ErrorNotification;

  using SafeDebuggerShared.Services.Telemetries;
  using global::DebuggerShared.Visualizer.ContextMenuProvider.Factory;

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
      // The command is never offered in the ObjectTree context. Elsewhere, the service decides
      // from GetConcreteType, not from the GetDeclaredType that go-to-type uses.
      return
        context.SolvaVexContext != SolvaVexContext.ObjectTree &&
        _showAllInstancesService.CanShowAllInstances(context.Value.GetConcreteType());
    }

    protected override void ExecuteImpl(ExpressionTextAndValue context)
    {
      // CSharpErrorMessageFormat gives a namespace-qualified name with C# keywords for built-in
      // types, such as System.Collections.Generic.List<int>. That string is what the service
      // receives.
      string typeMane = context.Value.GetConcreteType().ToDisplayString(Microsoft.CodeAnalysis.SymbolDisplayFormat.CSharpErrorMessageFormat);
      _showAllInstancesService.Show(typeMane, null);
    }
  }
}
