using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using PredictTestResource;
using SolvaVex.GlassTarget.Ipc;
using SolvaVex.GlassTarget.Ipc.Client;
using SolvaVex.GlassTarget.Ipc.Server;
using Xunit;

namespace SolvaVex.Tests.Ipc
{
    public class GlassTargetIpcTests : IDisposable
    {
        private readonly ushort port = FreeLocalPort();
        private readonly IDisposable server;
        private readonly GlassTargetClient client;

        public GlassTargetIpcTests()
        {
            server = Server.Run(new AutoResetEvent(false), port);
            client = new GlassTargetClient(port);
        }

        public void Dispose() => server.Dispose();

        internal static ushort FreeLocalPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private (bool, string) RunMethod(MethodIdentifier method)
        {
            var result = new TaskCompletionSource<(bool, string)>();
            client.RunMethod(method, r => result.SetResult(r));
            Assert.True(result.Task.Wait(TimeSpan.FromSeconds(30)), "no answer from the target");
            return result.Task.Result;
        }

        [Fact]
        public void ClientHandshakesAndRunsATestResourceMethodOnTheTarget()
        {
            client.Handshake();
            var runsBefore = RecordedRun.RunCount;

            var (found, exception) = RunMethod(new MethodIdentifier(typeof(RecordedRun).GetMethod(nameof(RecordedRun.Run))));

            Assert.True(found);
            Assert.Equal(string.Empty, exception);
            Assert.Equal(runsBefore + 1, RecordedRun.RunCount);
        }

        [Fact]
        public void RunMethodAnswersNotFoundForAnUnknownMethodAndTheTextOfAThrownException()
        {
            var (found, message) = RunMethod(new MethodIdentifier(new MethodIdentifierDto
            {
                TypeFullName = typeof(RecordedRun).FullName,
                MethodName = "NoSuchMethod"
            }));
            Assert.False(found);
            Assert.Contains("PredictTestResource.RecordedRun::NoSuchMethod", message);

            var (thrownFound, exception) = RunMethod(new MethodIdentifier(typeof(ThrowingRun).GetMethod(nameof(ThrowingRun.Run))));
            Assert.True(thrownFound);
            Assert.Contains("ThrowingRun failed on purpose", exception);
        }

        [Fact]
        public void HandshakeWithNoTargetListeningRaisesGlassTargetClientException()
        {
            var noTarget = new GlassTargetClient(FreeLocalPort());

            Assert.Throws<GlassTargetClientException>(() => noTarget.Handshake());
        }

        [Fact]
        public void RunMethodWithNoTargetListeningAnswersWithTheFailure()
        {
            var noTarget = new GlassTargetClient(FreeLocalPort());
            var result = new TaskCompletionSource<(bool, string)>();

            noTarget.RunMethod(new MethodIdentifier(typeof(RecordedRun).GetMethod(nameof(RecordedRun.Run))), r => result.SetResult(r));

            Assert.True(result.Task.Wait(TimeSpan.FromSeconds(30)), "no answer");
            Assert.False(result.Task.Result.Item1);
            Assert.NotEmpty(result.Task.Result.Item2);
        }
    }
}
