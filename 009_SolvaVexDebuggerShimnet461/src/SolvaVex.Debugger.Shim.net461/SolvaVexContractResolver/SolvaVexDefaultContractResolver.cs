using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SolvaVex.Debugger.Shim.SerializeIntoJson;
using SolvaVex.Newtonsoft.Json;

namespace SolvaVexContractResolver
{
    /// <summary>
    /// Json.NET's contract resolver for the shim: every member becomes a SolvaVexJsonProperty whose value the extension
    /// can skip (through the SkipMessageListener, which aborts the member's getter); optionally only fields and auto-properties are read, so that no
    /// property getter runs.
    /// </summary>
    public class SolvaVexDefaultContractResolver : DefaultContractResolver
    {
        private readonly bool _serializeOnlyFieldsAndAutoProps;

        public SolvaVexDefaultContractResolver(bool serializeOnlyFieldsAndAutoProps, bool isForLameIndexing)
        {
            _serializeOnlyFieldsAndAutoProps = serializeOnlyFieldsAndAutoProps;
            IsForLameIndexing = isForLameIndexing;
        }

        public SkipMessageListener SkipMessageListener { get; set; }

        protected bool IsForLameIndexing { get; }

        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            List<MemberInfo> members = base.GetSerializableMembers(objectType);
            if (!_serializeOnlyFieldsAndAutoProps)
                return members;
            return members.Where(member => member is FieldInfo || IsAutoProperty(member as PropertyInfo)).ToList();
        }

        private static bool IsAutoProperty(PropertyInfo property)
        {
            MethodInfo getter = property?.GetGetMethod(true);
            return getter != null && getter.IsDefined(typeof(CompilerGeneratedAttribute), false);
        }

        protected override IValueProvider CreateMemberValueProvider(MemberInfo member)
        {
            return new AbortableValueProvider(member, base.CreateMemberValueProvider(member));
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            return new SolvaVexJsonProperty(property, member)
            {
                ValueProvider = new SolvaVexSkippableValueProvider(property.ValueProvider, SkipMessageListener)
            };
        }
    }
}
