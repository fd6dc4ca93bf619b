/*
 * Hosts the Web API controllers in a self-hosted OWIN server on localhost. Run starts listening
 * immediately, and disposing the returned object stops the server.
 */
using System;
using System.Threading;
using System.Web.Http;
using Microsoft.Owin.Hosting;
using Owin;

namespace SolvaVex.GlassTarget.Ipc.Server
{
    public class Server : IDisposable
    {
        public static IDisposable Run(AutoResetEvent closeProgramEvent, ushort port) => 
            new Server(closeProgramEvent, port);

        private readonly IDisposable server;
        private readonly AutoResetEvent closeProgramEvent;

        private Server(AutoResetEvent closeProgramEvent, ushort port)
        {
            this.closeProgramEvent = closeProgramEvent;
            server = WebApp.Start($"http://localhost:{port}", Configure);
        }

        public void Configure(IAppBuilder app)
        {
            var config = new HttpConfiguration();
            config.MapHttpAttributeRoutes();
            // Attribute routes serve the Meta and Execution paths; this convention route maps
            // other controllers by controller and action name.
            config.Routes.MapHttpRoute("ActionApi", "{controller}/{action}");

            app.Use(async (ctx, next) =>
            {
                // Stored in each request's OWIN environment before Web API runs, so request
                // handling can reach the shared event under this key.
                ctx.Set("closeProgramEvent", closeProgramEvent);
                await next();
            });

            app.UseWebApi(config);
            // Finishes route setup now, so configuration errors surface at startup rather than on
            // the first request.
            config.EnsureInitialized();
        }

        public void Dispose()
        {
            server.Dispose();
        }
    }
}
