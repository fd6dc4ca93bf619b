/*
 * Owns a launched process and hands out clients bound to its port, tracking each client through a
 * weak reference. Disposing the instance disposes any clients still alive, then kills the process,
 * waits for it to exit and releases its handle. Close simply calls Dispose. The finalizer path
 * skips the clients and only ends the process. disposedValue turns repeat calls into no-ops.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace GlassTools
{
    sealed public class GlassInstance : IDisposable
    {
        private readonly Process process;
        private readonly int serverPort;
        private LinkedList<WeakReference<GlassClient>> openClients;
        private bool disposedValue;

        public GlassInstance(int serverPort, Process process)
        {
            this.process = process;
            this.serverPort = serverPort;
            this.openClients = new LinkedList<WeakReference<GlassClient>>();
        }

        public GlassClient GetClient()
        {
            var newClient = new GlassClient(serverPort);
            // A weak reference does not keep the client alive, so clients that were already
            // collected are skipped at dispose time.
            openClients.AddLast(new WeakReference<GlassClient>(newClient));
            return newClient;
        }

        public void Close()
        {
            Dispose();
        }

        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Clients are touched only on an explicit Dispose, because during finalization
                // other managed objects may already have been finalized.
                if (disposing)
                {
                    foreach (var weakReference in openClients)
                    {
                        if (weakReference.TryGetTarget(out var client))
                        {
                            client.Dispose();
                        }
                    }
                }

                process.Kill();
                // Waiting after Kill ensures the process has ended before its handle is closed.
                process.WaitForExit();
                process.Close();

                disposedValue = true;
            }
        }

        ~GlassInstance()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Cleanup has run, so the finalizer is suppressed and will not kill the process a
            // second time.
            GC.SuppressFinalize(this);
        }
    }
}
