// Stand-in for glass2.exe: `glass2 -mode "<mode>" -serverPort "<port>" [-attachDebugger]` serves the Glass REST API
// (GlassTools.GlassClient's calls) at http://localhost:<port>/ozcodeapi/ until it is killed.
using System;
using System.Threading;
using System.Web.Http;
using Microsoft.Owin.Hosting;
using Owin;

namespace Glass
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var port = ArgumentValue(args, "-serverPort");
            Console.WriteLine($"Glass stand-in (no debugger): mode {ArgumentValue(args, "-mode")}, port {port}");

            using (WebApp.Start($"http://localhost:{port}", app =>
            {
                var config = new HttpConfiguration();
                config.MapHttpAttributeRoutes();
                app.UseWebApi(config);
                config.EnsureInitialized();
            }))
            {
                // GlassRunner waits for this signal when asked to (named events do not cross processes under Mono).
                if (EventWaitHandle.TryOpenExisting(port, out var ready))
                {
                    ready.Set();
                }

                Thread.Sleep(Timeout.Infinite);
            }
        }

        private static string ArgumentValue(string[] args, string key)
        {
            var index = Array.IndexOf(args, key);
            return index >= 0 && index + 1 < args.Length ? args[index + 1] : null;
        }
    }
}
