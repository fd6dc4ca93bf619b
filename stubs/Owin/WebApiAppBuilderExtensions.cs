// Stand-in for System.Web.Http.Owin's WebApiAppBuilderExtensions: puts ASP.NET Web API into the OWIN pipeline.
using System;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using System.Web.Http.Owin;

namespace Owin
{
    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder builder, HttpConfiguration configuration)
        {
            configuration.Services.Replace(typeof(IHttpControllerTypeResolver), new DefaultHttpControllerTypeResolver(IsControllerType));
            var adapter = new HttpMessageHandlerAdapter(new HttpServer(configuration));
            return builder.Use(adapter.Invoke);
        }

        // Web API's own test, except that under Mono it loads the types of a type's fields, and a type whose field
        // types cannot be loaded here (WPF's, Visual Studio's) throws: such a type is no controller.
        private static bool IsControllerType(Type type)
        {
            try
            {
                return type != null && type.IsClass && type.IsVisible && !type.IsAbstract &&
                       typeof(IHttpController).IsAssignableFrom(type) &&
                       type.Name.EndsWith(DefaultHttpControllerSelector.ControllerSuffix, StringComparison.OrdinalIgnoreCase);
            }
            catch (TypeLoadException)
            {
                return false;
            }
        }
    }
}
