/*
 * Builds the Show All Instances menu entry on top of ShowAllInstancesContextCommand, putting the
 * value's concrete type name in the header.
 */
using DebuggerShared.Commands;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using Microsoft.CodeAnalysis;

namespace SolvaVex.DebuggerSharedPro.Commands.Context
{
  using System.ComponentModel.Composition;

  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export]
  public class ShowAllInstancesMenuItemBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue>
  {
    [ImportingConstructor]
    public ShowAllInstancesMenuItemBuilder(ShowAllInstancesContextCommand command)
      : base(command)
    {
    }
    protected override string GetIcon(ExpressionTextAndValue context)
    {
      return "ShowAllInstances";
    }

    protected override RichText GetHeader(ExpressionTextAndValue context)
    {
      // MinimallyQualifiedFormat drops namespaces, so a List<int> value supplies List<int> for the
      // {0} placeholder. That is shorter than the qualified name the command passes to the
      // service. The header without a type name is used only when the display string is null.
      string name = context.Value.GetConcreteType().ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat);
        if (name != null)
      {
        return MenuItemBuilder.MakeHeader("Show All Instances of {0}",false, name);
      }
      return MenuItemBuilder.MakeHeader("Show all _instances of ");
    }
  }
}
