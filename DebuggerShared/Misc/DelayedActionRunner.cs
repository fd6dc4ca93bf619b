using System;
using System.Threading;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Misc
{
    /// <summary>
    /// Runs an action once after a delay, on the synchronization context of the caller of <see cref="Run"/> (the UI
    /// thread in Visual Studio), unless it is cancelled first.
    /// </summary>
    public class DelayedActionRunner
    {
        private readonly Action _action;
        private readonly SynchronizationContext _context;
        private readonly Timer _timer;
        private int _state; // 0 waiting, 1 ran or cancelled

        private DelayedActionRunner(TimeSpan delay, Action action)
        {
            _action = action;
            _context = SynchronizationContext.Current;
            _timer = new Timer(OnElapsed, null, delay, Timeout.InfiniteTimeSpan);
        }

        public static DelayedActionRunner Run(TimeSpan delay, Action action)
        {
            return new DelayedActionRunner(delay, action);
        }

        public void Cancel()
        {
            Interlocked.Exchange(ref _state, 1);
            _timer.Dispose();
        }

        private void OnElapsed(object state)
        {
            _timer.Dispose();
            if (_context == null)
            {
                Execute(null);
            }
            else
            {
                _context.Post(Execute, null);
            }
        }

        private void Execute(object state)
        {
            if (Interlocked.Exchange(ref _state, 1) != 0)
            {
                return;
            }
            try
            {
                _action();
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Delayed action failed", e);
            }
        }
    }
}
