// Stand-in for SolvaVex.Newtonsoft.Json, the shim's renamed Json.NET with its internals (not served by any registry):
// the internal JsonContract.ContractType and JsonArrayContract.IsMultidimensionalArray, read from the served contracts.
namespace Newtonsoft.Json.Serialization
{
    public static class JsonContractExtensions
    {
        public static JsonContractType ContractType(this JsonContract contract)
        {
            switch (contract)
            {
                case JsonObjectContract _: return JsonContractType.Object;
                case JsonArrayContract _: return JsonContractType.Array;
                case JsonStringContract _: return JsonContractType.String;
                case JsonPrimitiveContract _: return JsonContractType.Primitive;
                case JsonDictionaryContract _: return JsonContractType.Dictionary;
                case JsonDynamicContract _: return JsonContractType.Dynamic;
                case JsonISerializableContract _: return JsonContractType.Serializable;
                case JsonLinqContract _: return JsonContractType.Linq;
                default: return JsonContractType.None;
            }
        }

        public static bool IsMultidimensionalArray(this JsonArrayContract contract)
        {
            return contract.UnderlyingType.IsArray && contract.UnderlyingType.GetArrayRank() > 1;
        }
    }
}
