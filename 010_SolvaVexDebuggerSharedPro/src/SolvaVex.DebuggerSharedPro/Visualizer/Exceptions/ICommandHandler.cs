/*
 * Handles one command type; in makes it contravariant, so a base-command handler also serves
 * derived commands.
 */
namespace SolvaVex.DebuggerSharedPro.Visualizer.Exceptions
{
    public interface ICommandHandler<in TCommand>
    {
        void Handle(TCommand command);
    }
}
