// Stand-in for Owin's IAppBuilder (Owin.dll) with Microsoft.Owin's Use(handler) overload: the app's middleware pipeline.
using System;
using System.Threading.Tasks;
using Microsoft.Owin;

namespace Owin
{
    public interface IAppBuilder
    {
        IAppBuilder Use(Func<IOwinContext, Func<Task>, Task> handler);
    }
}
