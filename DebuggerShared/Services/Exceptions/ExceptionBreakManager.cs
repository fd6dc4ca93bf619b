using System;
using EnvDTE90;

namespace DebuggerShared.Services.Exceptions
{
    /// <summary>
    /// Reads and sets "break when thrown" of the exceptions of one of the debugger's exception groups, and tells when
    /// their state as a whole (all, some or none set) changes.
    /// </summary>
    public class ExceptionBreakManager
    {
        private readonly Func<ExceptionSettings> _getExceptionSettings;

        public ExceptionBreakManager(Func<ExceptionSettings> getExceptionSettings)
        {
            _getExceptionSettings = getExceptionSettings;
        }

        public ExceptionBreakState CurrentState { get; private set; } = ExceptionBreakState.AllDisabled;

        public event EventHandler CurrentStateChanged;

        public void RefreshCurrentState()
        {
            var state = ReadState(_getExceptionSettings());
            if (state == CurrentState)
            {
                return;
            }

            CurrentState = state;
            CurrentStateChanged?.Invoke(this, System.EventArgs.Empty);
        }

        public void SetBreakWhenThrown(bool breakWhenThrown)
        {
            var settings = _getExceptionSettings();
            if (settings != null)
            {
                foreach (ExceptionSetting setting in settings)
                {
                    settings.SetBreakWhenThrown(breakWhenThrown, setting);
                }
            }

            RefreshCurrentState();
        }

        private static ExceptionBreakState ReadState(ExceptionSettings settings)
        {
            if (settings == null)
            {
                return ExceptionBreakState.AllDisabled;
            }

            int count = 0, breaking = 0;
            foreach (ExceptionSetting setting in settings)
            {
                count++;
                if (setting.BreakWhenThrown)
                {
                    breaking++;
                }
            }

            if (breaking == 0)
            {
                return ExceptionBreakState.AllDisabled;
            }

            return breaking == count ? ExceptionBreakState.AllEnabled : ExceptionBreakState.SomeEnabled;
        }
    }
}
