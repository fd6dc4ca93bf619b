using System;
using System.Threading;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Misc
{
    /// <summary>
    /// Runs an action once after a delay, on the synchronization context of the caller of <see cref="Run(TimeSpan, Action)"/> (the UI
    /// thread in Visual Studio), unless it is cancelled first; <see cref="Run()"/> waits the delay anew.
    /// </summary>
    public class DelayedActionRunner
    {
        private readonly Action _action;
        private readonly SynchronizationContext _context;
        private readonly TimeSpan _delay;
        private Timer _timer;
        private int _state; // 0 waiting, 1 ran or cancelled
        private int _generation; // which wait a timer's call belongs to (a call of a cancelled wait is ignored)

        private DelayedActionRunner(TimeSpan delay, Action action)
        {
            _action = action;
            _delay = delay;
            _context = SynchronizationContext.Current;
            _timer = new Timer(OnElapsed, 0, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            _timer.Change(delay, Timeout.InfiniteTimeSpan);
        }

        /// <summary>Waits the delay again and then runs the action (a wait still running is cancelled).</summary>
        public void Run()
        {
            Cancel();
            int generation = Interlocked.Increment(ref _generation);
            Interlocked.Exchange(ref _state, 0);
            _timer = new Timer(OnElapsed, generation, _delay, Timeout.InfiniteTimeSpan);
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
            if ((int)state != _generation)
            {
                return;
            }
            _timer.Dispose();
            if (_context == null)
            {
                Execute(state);
            }
            else
            {
                _context.Post(Execute, state);
            }
        }

        private void Execute(object state)
        {
            if ((int)state != _generation || Interlocked.Exchange(ref _state, 1) != 0)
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
