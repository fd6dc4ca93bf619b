/*
 * Builds the nested "When set..." context-menu entry. Its submenu holds two items, the
 * setter-breakpoint item and then the setter-tracepoint item, each built by its own builder from
 * the same context.
 */
using System;
using System.Collections.Generic;
using DebuggerShared.Commands;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace SolvaVex.DebuggerSharedPro.Commands.Context
{
  using System.ComponentModel.Composition;

  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export]
  public class WhenSetMenuItemBuilder : NestedMenuItemBuilder<ExpressionTextAndValue>
  {
    private readonly AddSetterBreakpointMenuItemBuilder _addBreakpointMenu;
    private readonly AddSetterTracepointMenuItemBuilder _addTracepointMenu;

    [ImportingConstructor]
    public WhenSetMenuItemBuilder(AddSetterBreakpointMenuItemBuilder addBreakpointMenu, AddSetterTracepointMenuItemBuilder addTracepointMenu)
      
    {
      try
      {
        _addBreakpointMenu = addBreakpointMenu;
        _addTracepointMenu = addTracepointMenu;
      }
      catch (Exception e)
      {
        ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e, WarnOrErrorLevel.Error);
      }
    }

    protected override string GetIcon(ExpressionTextAndValue context)
    {
      return "QuickActions_TracepointWithBP";
    }

    protected override RichText GetHeader(ExpressionTextAndValue context)
    {
      // The plain string is converted to RichText implicitly.
      return "When set...";
    }

    /// <summary>
    /// The children are produced through yield, so each child builder runs only when the menu
    /// enumerates this sequence. It runs again on every enumeration.
    /// </summary>
    protected override IEnumerable<MenuItemViewModel> GetChildren(ExpressionTextAndValue context)
    {

      yield return _addBreakpointMenu.Build(context);
      yield return _addTracepointMenu.Build(context);
    }
  }
}
