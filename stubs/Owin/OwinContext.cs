// Stand-in for Microsoft.Owin's OwinContext, over the HttpListener request it was made for.
using System.Collections.Generic;
using System.Net;

namespace Microsoft.Owin
{
    public class OwinContext : IOwinContext
    {
        internal OwinContext(HttpListenerContext listenerContext)
        {
            ListenerContext = listenerContext;
        }

        internal HttpListenerContext ListenerContext { get; }

        public IDictionary<string, object> Environment { get; } = new Dictionary<string, object>();

        public IOwinContext Set<T>(string key, T value)
        {
            Environment[key] = value;
            return this;
        }

        public T Get<T>(string key) => Environment.TryGetValue(key, out var value) ? (T)value : default(T);
    }
}
