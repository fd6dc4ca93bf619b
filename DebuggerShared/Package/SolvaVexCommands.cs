using System;
using System.ComponentModel.Design;
using DebuggerShared.Services;
using EnvDTE;

namespace DebuggerShared.Package
{
    /// <summary>SolvaVex's Visual Studio commands: the command set and the ids its command table gives them.</summary>
    public static class SolvaVexCommands
    {
        public static readonly Guid CommandSet = new Guid("5b7d2c4e-3f0a-4c71-9a8e-1d6b2e9f4a30");

        public static readonly CommandID CreateDumpFile = new CommandID(CommandSet, 1040);

        public static readonly CommandID ContextActions = new CommandID(CommandSet, 1041);

        public static readonly CommandID ShowAllInstances = new CommandID(CommandSet, 1042);

        // The "break on exceptions" toolbar button in its three looks: all, some or no CLR exceptions break when thrown.
        public static readonly CommandID BreakOnExceptions = new CommandID(CommandSet, 1050);
        public static readonly CommandID BreakOnExceptionsSome = new CommandID(CommandSet, 1051);
        public static readonly CommandID BreakOnExceptionsNone = new CommandID(CommandSet, 1052);

        // Opens the exceptions trail tool window.
        public static readonly CommandID ExceptionsViewer = new CommandID(CommandSet, 1053);

        public static readonly CommandID TracepointsViewer = new CommandID(CommandSet, 1060);

        public static Command GetSolvaVexCommandById(int id)
        {
            return VisualStudioServices.Dte.Commands.Item(CommandSet.ToString("B"), id);
        }

        /// <summary>
        /// The name of the global key binding scope in Visual Studio's language ("Global" in English), read from the
        /// binding of a command that is bound in that scope everywhere.
        /// </summary>
        public static string GetLocalizedGlobalScope()
        {
            var bindings = (object[])VisualStudioServices.Dte.Commands.Item("File.SaveAll").Bindings;
            var binding = (string)bindings[0];
            return binding.Substring(0, binding.IndexOf("::", StringComparison.Ordinal));
        }
    }
}
