// Stand-in for System.Web.Http.Owin's WebApiAppBuilderExtensions: puts ASP.NET Web API into the OWIN pipeline.
using System.Web.Http;
using System.Web.Http.Owin;

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder builder, HttpConfiguration configuration)
        {
            var adapter = new HttpMessageHandlerAdapter(new HttpServer(configuration));
            return builder.Use(adapter.Invoke);
        }
    }
}
