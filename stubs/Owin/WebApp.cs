// Stand-in for Microsoft.Owin.Hosting's WebApp: starts an HTTP server at the URL and runs the app the startup builds.
using System;
using Owin;
using Microsoft.Owin.Host.HttpListener;

namespace Microsoft.Owin.Hosting
{
    public static class WebApp
    {
        public static IDisposable Start(string url, Action<IAppBuilder> startup)
        {
            var builder = new AppBuilder();
            startup(builder);
            return new OwinHttpListener(url, builder.Build());
        }
    }
}
