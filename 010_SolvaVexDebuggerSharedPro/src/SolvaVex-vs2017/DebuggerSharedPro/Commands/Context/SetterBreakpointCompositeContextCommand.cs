/*
 * Groups the four context commands that delete, enable, disable and edit a setter breakpoint into
 * one composite command. MEF supplies the four commands, and the constructor checks each for null
 * before registering them through RegisterCommand in delete, enable, disable, edit order.
 */
namespace SolvaVex.DebuggerSharedPro.Commands.Context {
  using global::DebuggerShared.Commands.Context;
  using global::DebuggerShared.Services.ErrorNotification;

  using JetBrains.Annotations;

  using System;
  using System.ComponentModel.Composition;

  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export]
  public class SetterBreakpointCompositeContextCommand : CompositeContextCommand {
    [ImportingConstructor]
    public SetterBreakpointCompositeContextCommand(
      [NotNull] DeleteSetterBreakpointContextCommand deleteSetterBreakpointContextCommand,
      [NotNull] EnableSetterBreakpointContextCommand enableSetterBreakpointContextCommand,
      [NotNull] DisableSetterBreakpointContextCommand disableSetterBreakpointContextCommand,
      [NotNull] EditSetterBreakpointContextCommand editSetterBreakpointContextCommand)
    {
      try
      {
        // All four null checks run before any registration, so a single null argument leaves the
        // composite with none of the four commands registered. The ArgumentNullException is caught
        // and logged below rather than rethrown, so composition of the part still completes.
        if (deleteSetterBreakpointContextCommand == null) {
          throw new ArgumentNullException(nameof(deleteSetterBreakpointContextCommand));
        }

        if (enableSetterBreakpointContextCommand == null) {
          throw new ArgumentNullException(nameof(enableSetterBreakpointContextCommand));
        }

        if (disableSetterBreakpointContextCommand == null) {
          throw new ArgumentNullException(nameof(disableSetterBreakpointContextCommand));
        }

        if (editSetterBreakpointContextCommand == null) {
          throw new ArgumentNullException(nameof(editSetterBreakpointContextCommand));
        }

        RegisterCommand(deleteSetterBreakpointContextCommand);
        RegisterCommand(enableSetterBreakpointContextCommand);
        RegisterCommand(disableSetterBreakpointContextCommand);
        RegisterCommand(editSetterBreakpointContextCommand);
      }
      catch (Exception e)
      {
        ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e, WarnOrErrorLevel.Error);
      }
      }
  }
}
