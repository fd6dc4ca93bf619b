// Stand-in for glass2.exe: the GlassTarget (011) it is connected to, and the answer of the method it last ran there.
using System;
using System.Threading;
using System.Threading.Tasks;
using SolvaVex.GlassTarget.Ipc;
using SolvaVex.GlassTarget.Ipc.Client;

namespace Glass
{
    internal static class TargetConnection
    {
        private static GlassTargetClient client;
        private static TaskCompletionSource<(bool, string)> methodRunResult = new TaskCompletionSource<(bool, string)>();

        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(100);

        // Waits for the target's ready event where named events cross processes (Windows), else for its handshake.
        public static void Connect(string readyEventName, ushort port)
        {
            if (readyEventName != null && EventWaitHandle.TryOpenExisting(readyEventName, out var ready) && !ready.WaitOne(Timeout))
            {
                throw new TimeoutException($"Target did not signal {readyEventName}");
            }

            var newClient = new GlassTargetClient(port);
            var deadline = DateTime.UtcNow + Timeout;
            while (true)
            {
                try
                {
                    newClient.Handshake();
                    break;
                }
                catch (GlassTargetClientException) when (DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(200);
                }
            }
            client = newClient;
        }

        public static (bool, string) RunMethod(MethodIdentifierDto method)
        {
            if (client == null)
            {
                return (false, "Not connected to a target");
            }

            var result = new TaskCompletionSource<(bool, string)>();
            methodRunResult = result;
            client.RunMethod(new MethodIdentifier(method), answer => result.TrySetResult(answer));
            return (true, string.Empty);
        }

        public static (bool, string) WaitForMethodRunResult() =>
            methodRunResult.Task.Wait(Timeout) ? methodRunResult.Task.Result : (false, "No method run result");
    }
}
