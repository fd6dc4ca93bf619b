/*
 * Groups the delete, enable, disable and edit context commands for setter tracepoints into one
 * composite command. The MEF constructor checks each of the four for null, then registers them
 * through RegisterCommand in that order.
 */
namespace SolvaVex.DebuggerSharedPro.Commands.Context {
  using global::DebuggerShared.Commands.Context;
  using global::DebuggerShared.Services.ErrorNotification;

  using JetBrains.Annotations;

  using System;
  using System.ComponentModel.Composition;

  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export]
  public class SetterTracepointCompositeContextCommand : CompositeContextCommand {
    [ImportingConstructor]
    public SetterTracepointCompositeContextCommand(
      [NotNull] DeleteSetterTracepointContextCommand deleteSetterTracepointContextCommand,
      [NotNull] EnableSetterTracepointContextCommand enableSetterTracepointContextCommand,
      [NotNull] DisableSetterTracepointContextCommand disableSetterTracepointContextCommand,
      [NotNull] EditSetterTracepointContextCommand editSetterTracepointContextCommand)
    {
      try
      {
        // Registration starts only after every check passes, so one null argument means nothing is
        // registered. The thrown ArgumentNullException is caught and logged without showing UI, so
        // the exception never leaves the constructor.
        if (deleteSetterTracepointContextCommand == null) {
          throw new ArgumentNullException(nameof(deleteSetterTracepointContextCommand));
        }

        if (enableSetterTracepointContextCommand == null) {
          throw new ArgumentNullException(nameof(enableSetterTracepointContextCommand));
        }

        if (disableSetterTracepointContextCommand == null) {
          throw new ArgumentNullException(nameof(disableSetterTracepointContextCommand));
        }

        if (editSetterTracepointContextCommand == null) {
          throw new ArgumentNullException(nameof(editSetterTracepointContextCommand));
        }

        RegisterCommand(deleteSetterTracepointContextCommand);
        RegisterCommand(enableSetterTracepointContextCommand);
        RegisterCommand(disableSetterTracepointContextCommand);
        RegisterCommand(editSetterTracepointContextCommand);
      }
      catch (Exception e)
      {
        ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e, WarnOrErrorLevel.Error);
      }
    }
  }
}
