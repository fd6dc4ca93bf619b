// Stand-in for SolvaVex.Newtonsoft.Json, the shim's renamed Json.NET with its internals (not served by any registry):
// its MethodCall delegate.
namespace Newtonsoft.Json.Utilities
{
    public delegate TResult MethodCall<T, TResult>(T target, params object[] args);
}
