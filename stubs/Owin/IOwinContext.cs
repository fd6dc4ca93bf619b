// Stand-in for Microsoft.Owin's IOwinContext: the per-request environment.
using System.Collections.Generic;

namespace Microsoft.Owin
{
    public interface IOwinContext
    {
        IDictionary<string, object> Environment { get; }

        IOwinContext Set<T>(string key, T value);

        T Get<T>(string key);
    }
}
