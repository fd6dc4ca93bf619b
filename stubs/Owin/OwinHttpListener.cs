// Stand-in for Microsoft.Owin.Host.HttpListener's server: listens on the URL and runs the app for each request.
using System;
using System.Net;
using System.Threading.Tasks;

namespace Microsoft.Owin.Host.HttpListener
{
    internal class OwinHttpListener : IDisposable
    {
        private readonly System.Net.HttpListener listener = new System.Net.HttpListener();
        private readonly Func<IOwinContext, Task> app;

        public OwinHttpListener(string url, Func<IOwinContext, Task> app)
        {
            this.app = app;
            listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
            listener.Start();
            Task.Run(AcceptRequests);
        }

        private async Task AcceptRequests()
        {
            while (listener.IsListening)
            {
                HttpListenerContext listenerContext;
                try
                {
                    listenerContext = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }

                var _ = Task.Run(() => ProcessRequest(listenerContext));
            }
        }

        private async Task ProcessRequest(HttpListenerContext listenerContext)
        {
            try
            {
                await app(new OwinContext(listenerContext));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"OWIN host: request {listenerContext.Request.Url} failed: {e}");
                listenerContext.Response.StatusCode = 500;
            }
            finally
            {
                listenerContext.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
