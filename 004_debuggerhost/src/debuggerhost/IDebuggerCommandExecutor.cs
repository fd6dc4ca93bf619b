/*
 * Runs one debugger command and returns its text output.
 */
namespace DebuggerHost
{
    internal interface IDebuggerCommandExecutor
    {
        string Execute(string command);
    }
}
