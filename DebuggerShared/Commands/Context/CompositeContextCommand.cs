using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Commands.Context
{
    /// <summary>
    /// One command standing for several (a glyph's click): it runs the first of its commands, in the order they were
    /// registered, that can execute on the value.
    /// </summary>
    public abstract class CompositeContextCommand : ContextCommand
    {
        private readonly List<ContextCommand> _commands = new List<ContextCommand>();

        protected void RegisterCommand(ContextCommand command)
        {
            _commands.Add(command);
        }

        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
        {
            return FirstExecutable(context).GetTelemetryAction(context);
        }

        protected override bool CanExecuteImpl(ExpressionTextAndValue context)
        {
            return FirstExecutable(context) != null;
        }

        protected override void ExecuteImpl(ExpressionTextAndValue context)
        {
            FirstExecutable(context).Execute(context);
        }

        private ContextCommand FirstExecutable(ExpressionTextAndValue context)
        {
            return _commands.FirstOrDefault(c => c.CanExecute(context));
        }
    }
}
