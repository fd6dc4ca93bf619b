using Newtonsoft.Json.Serialization;

namespace SolvaVexContractResolver
{
    /// <summary>Json.NET's contract of an object, with the provider of the object's ToString().</summary>
    public class SolvaVexJsonObjectContract : JsonObjectContract
    {
        public SolvaVexJsonObjectContract(JsonObjectContract contract, IValueProvider toStringValueProvider) : base(contract.UnderlyingType)
        {
            MemberSerialization = contract.MemberSerialization;
            IsReference = contract.IsReference;
            Converter = contract.Converter;
            ItemConverter = contract.ItemConverter;
            ItemIsReference = contract.ItemIsReference;
            ItemTypeNameHandling = contract.ItemTypeNameHandling;
            ItemReferenceLoopHandling = contract.ItemReferenceLoopHandling;
            foreach (JsonProperty property in contract.Properties)
                Properties.AddProperty(property);
            ToStringValueProvider = toStringValueProvider;
        }

        public IValueProvider ToStringValueProvider { get; }

        /// <summary>Once set, "$tostring" holds the type name instead of calling ToString().</summary>
        public bool IgnoreToString { get; set; }
    }
}
