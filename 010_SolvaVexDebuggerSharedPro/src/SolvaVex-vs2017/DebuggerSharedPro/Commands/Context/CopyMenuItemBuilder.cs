using System.ComponentModel.Composition;
using DebuggerShared.Commands;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace SolvaVex.DebuggerSharedPro.Commands.Context
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class CopyMenuItemBuilder : OzCommandMenuItemBuilder<ExpressionTextAndValue>
    {
        [ImportingConstructor]
        public CopyMenuItemBuilder(CopyContextCommand command) : base(command) { }

        protected override string GetIcon(ExpressionTextAndValue context) => nameof(Icons.Copy);

        protected override RichText GetHeader(ExpressionTextAndValue context) => MakeHeader("Copy");
    }
}
