using System.ComponentModel.Composition;
using EnvDTE90;

namespace DebuggerShared.Services.Exceptions
{
    /// <summary>Makes the debugger break, or not, when CLR exceptions are thrown (the "break on exceptions" toolbar button).</summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class BreakOnExceptionsEngine
    {
        /// <summary>The debugger's exception group of the CLR's exceptions.</summary>
        public const string ClrExceptionsGroup = "Common Language Runtime Exceptions";

        [ImportingConstructor]
        public BreakOnExceptionsEngine() : this(new ExceptionBreakManager(GetClrExceptionSettings))
        {
        }

        public BreakOnExceptionsEngine(ExceptionBreakManager breakManager)
        {
            BreakManager = breakManager;
        }

        public ExceptionBreakManager BreakManager { get; }

        /// <summary>Stops breaking on thrown exceptions when it breaks on all of them, otherwise breaks on all of them.</summary>
        public void ToggleExceptions()
        {
            BreakManager.RefreshCurrentState();
            BreakManager.SetBreakWhenThrown(BreakManager.CurrentState != ExceptionBreakState.AllEnabled);
        }

        private static ExceptionSettings GetClrExceptionSettings()
        {
            var debugger = VisualStudioServices.Dte?.Debugger as Debugger3;
            return debugger?.ExceptionGroups.Item(ClrExceptionsGroup);
        }
    }
}
