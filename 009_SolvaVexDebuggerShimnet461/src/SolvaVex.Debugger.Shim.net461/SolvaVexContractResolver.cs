using System;
using Newtonsoft.Json.Serialization;
using SolvaVexContractResolver;

namespace SolvaVex.Debugger.Shim.SerializeIntoJson
{
    /// <summary>
    /// Adds to the default resolver what the debugger shows beside an object's members: its ToString() ("$tostring").
    /// </summary>
    public class SolvaVexContractResolver : SolvaVexDefaultContractResolver
    {
        public SolvaVexContractResolver(bool serializeOnlyFieldsAndAutoProps, bool isForLameIndexing)
            : base(serializeOnlyFieldsAndAutoProps, isForLameIndexing)
        {
        }

        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            JsonObjectContract contract = base.CreateObjectContract(objectType);
            var toStringValueProvider = new SolvaVexSkippableValueProvider(new ToStringValueProvider(objectType), SkipMessageListener);
            return new SolvaVexJsonObjectContract(contract, toStringValueProvider)
            {
                IgnoreToString = IsForLameIndexing
            };
        }
    }
}
