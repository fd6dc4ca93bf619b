/*
 * Builds the context-menu entry for selecting the left side of a comparison. It passes
 * SelectForComparisonCommand to its base builder and supplies only the icon key and the header
 * text.
 */
using DebuggerShared.Commands;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Infrastructure.Commands.Context.EditorContext;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace SolvaVex.DebuggerSharedPro.Commands.Context
{
  using System.ComponentModel.Composition;

  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export]
  public class SelectLeftSideForCompareMenuItemBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue>
  {
    [ImportingConstructor]
    public SelectLeftSideForCompareMenuItemBuilder(SelectForComparisonCommand command) 
      : base(command)
    {
    }

    protected override string GetIcon(ExpressionTextAndValue context)
    {
      return "WatchMenu_SelectLeftSideForCompare";
    }

    protected override RichText GetHeader(ExpressionTextAndValue context)
    {
      return MenuItemBuilder.MakeHeader("Select left side for compare");
    }
  }
}
