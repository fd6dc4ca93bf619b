using System;
using EnvDTE;

namespace DebuggerShared.Services
{
    /// <summary>The events of one Visual Studio command, from the DTE's command events (kept referenced, so they keep coming).</summary>
    public class CommandEventsSubscription
    {
        private readonly CommandEvents _commandEvents;

        public CommandEventsSubscription(CommandEvents commandEvents)
        {
            _commandEvents = commandEvents;
            _commandEvents.BeforeExecute += OnBeforeExecute;
        }

        public event EventHandler<BeforeCommandExecutionEventArg> BeforeCommandExecuted;

        private void OnBeforeExecute(string guid, int id, object customIn, object customOut, ref bool cancelDefault)
        {
            var args = new BeforeCommandExecutionEventArg(customIn);
            BeforeCommandExecuted?.Invoke(this, args);
            cancelDefault = cancelDefault || args.Handled;
        }
    }
}
