/*
 * Offers a context-menu command that navigates from a debugger value to the definition of its
 * declared type. The shared MEF part receives a navigation engine, enables itself only for values
 * whose declared type is a named type symbol, and hands the value's declared type reference to
 * that engine.
 */
namespace SolvaVex.DebuggerSharedPro.Commands.Context {
  using global::DebuggerShared;
  using global::DebuggerShared.Commands.Context;

  using JetBrains.Annotations;

  using global::DebuggerShared.Visualizer;

  using System.ComponentModel.Composition;

  using global::DebuggerShared.Extension_Methods;
  using global::DebuggerShared.Services.ErrorNotification;
  using SolvaVex.DebuggerSharedPro.Package;

  using SafeDebuggerShared.Services.Telemetries;

  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export]
  public class GoToTypeContextCommand : ContextCommand
  {
    private readonly INavigationEngine _navigationEngine;

    [ImportingConstructor]
    public GoToTypeContextCommand(INavigationEngine navigationEngine)
    {
      try
      {
        _navigationEngine = navigationEngine;
      }
      catch (System.Exception e)
      {
        ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e, WarnOrErrorLevel.Error);
      }
    }

    public override TelemetryAction GetTelemetryAction(global::DebuggerShared.Visualizer.ContextMenuProvider.Factory.ExpressionTextAndValue context)
    {
      return TelemetryAction.GoToType;
    }

    protected override bool CanExecuteImpl(global::DebuggerShared.Visualizer.ContextMenuProvider.Factory.ExpressionTextAndValue context)
    {
      // Each check guards the next one. A null context, or a value that isn't a DebugValue, stops
      // evaluation before GetDeclaredType is called. Array, pointer and type-parameter types fail
      // the INamedTypeSymbol test, so the command stays disabled for them.
      return
        context != null &&
        context.Value is DebugValue && context.Value.GetDeclaredType() is Microsoft.CodeAnalysis.INamedTypeSymbol;
    }

    protected override void ExecuteImpl(global::DebuggerShared.Visualizer.ContextMenuProvider.Factory.ExpressionTextAndValue context)
    {
      _navigationEngine.GoToClassDefinition(context.Value.DeclaredTypeReference);
    }
  }
}
