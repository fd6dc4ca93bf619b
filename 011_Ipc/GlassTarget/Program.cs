using System;
using System.Threading;
using SolvaVex.GlassTarget.Ipc;
using SolvaVex.GlassTarget.Ipc.Server;

namespace SolvaVex.GlassTarget
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var port = args.Length > 0 ? ushort.Parse(args[0]) : Settings.ConnectionPort;
            var closeProgramEvent = new AutoResetEvent(false);

            using (Server.Run(closeProgramEvent, port))
            {
                Console.WriteLine($"Target: Listening on http://localhost:{port}");
                closeProgramEvent.WaitOne();
            }
        }
    }
}
