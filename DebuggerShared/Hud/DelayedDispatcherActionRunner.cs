using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Threading;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Hud
{
    /// <summary>
    /// Runs actions on the UI thread's dispatcher once it is done with what it is doing (background priority); an action
    /// asked for again before it ran runs once.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DelayedDispatcherActionRunner
    {
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        private readonly HashSet<Action> _pending = new HashSet<Action>();

        public void Run(Action action)
        {
            lock (_pending)
            {
                if (!_pending.Add(action))
                {
                    return;
                }
            }
            _dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                lock (_pending)
                {
                    _pending.Remove(action);
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("HUD update failed", e);
                }
            }));
        }
    }
}
