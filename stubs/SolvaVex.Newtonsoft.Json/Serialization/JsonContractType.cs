// Stand-in for SolvaVex.Newtonsoft.Json, the shim's renamed Json.NET with its internals (not served by any registry):
// its JsonContractType, the kind of a contract.
namespace Newtonsoft.Json.Serialization
{
    public enum JsonContractType
    {
        None,
        Object,
        Array,
        Primitive,
        String,
        Dictionary,
        Dynamic,
        Serializable,
        Linq
    }
}
