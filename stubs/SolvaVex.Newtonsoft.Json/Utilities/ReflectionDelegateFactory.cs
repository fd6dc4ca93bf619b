// Stand-in for SolvaVex.Newtonsoft.Json, the shim's renamed Json.NET with its internals (not served by any registry):
// its ReflectionDelegateFactory, here the late-bound one that calls through reflection.
using System.Reflection;

namespace Newtonsoft.Json.Utilities
{
    public class ReflectionDelegateFactory
    {
        public MethodCall<T, object> CreateMethodCall<T>(MethodBase method)
        {
            ValidationUtils.ArgumentNotNull(method, nameof(method));
            if (method is ConstructorInfo constructor)
                return (target, args) => constructor.Invoke(args);
            return (target, args) => method.Invoke(target, args);
        }
    }
}
