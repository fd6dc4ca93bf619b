// Stand-in for SolvaVex.Newtonsoft.Json, the shim's renamed Json.NET with its internals (not served by any registry):
// its JsonTypeReflector, with the one member the shim calls.
using Newtonsoft.Json.Utilities;

namespace Newtonsoft.Json.Serialization
{
    public static class JsonTypeReflector
    {
        public static ReflectionDelegateFactory ReflectionDelegateFactory { get; } = new ReflectionDelegateFactory();
    }
}
