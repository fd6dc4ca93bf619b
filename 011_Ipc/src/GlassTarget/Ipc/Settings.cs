/*
 * Holds the port number as a ushort constant, the same type that Server.Run and the
 * GlassTargetClient constructor take.
 */
namespace SolvaVex.GlassTarget.Ipc
{
    public class Settings
    {
        public const ushort ConnectionPort = 55136;
    }
}
