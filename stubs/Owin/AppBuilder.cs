// Stand-in for Owin's app builder (Microsoft.Owin.Builder.AppBuilder): collects middleware and chains it into one app.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Owin;

namespace Owin
{
    internal class AppBuilder : IAppBuilder
    {
        private readonly List<Func<IOwinContext, Func<Task>, Task>> middleware = new List<Func<IOwinContext, Func<Task>, Task>>();

        public IAppBuilder Use(Func<IOwinContext, Func<Task>, Task> handler)
        {
            middleware.Add(handler);
            return this;
        }

        // The end of the pipeline answers 404, as an OWIN host does when no middleware handled the request.
        internal Func<IOwinContext, Task> Build()
        {
            Func<IOwinContext, Task> app = context =>
            {
                ((OwinContext)context).ListenerContext.Response.StatusCode = 404;
                return Task.FromResult(0);
            };

            for (var i = middleware.Count - 1; i >= 0; i--)
            {
                var handler = middleware[i];
                var next = app;
                app = context => handler(context, () => next(context));
            }

            return app;
        }
    }
}
