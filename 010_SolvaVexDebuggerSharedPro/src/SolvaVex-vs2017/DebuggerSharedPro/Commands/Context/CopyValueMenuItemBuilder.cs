using System.ComponentModel.Composition;
using DebuggerShared.Commands;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace SolvaVex.DebuggerSharedPro.Commands.Context
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CopyValueMenuItemBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue>
    {
        [ImportingConstructor]
        public CopyValueMenuItemBuilder(CopyValueContextCommand command) : base(command) { }

        protected override string GetIcon(ExpressionTextAndValue context) => nameof(Icons.Copy);

        protected override RichText GetHeader(ExpressionTextAndValue context) => MakeHeader("Copy value");
    }
}
