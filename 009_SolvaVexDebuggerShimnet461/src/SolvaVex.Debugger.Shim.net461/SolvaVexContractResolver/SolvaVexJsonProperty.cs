using System.Diagnostics;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SolvaVex.Debugger.Shim.SerializeIntoJson;

namespace SolvaVexContractResolver
{
    /// <summary>Json.NET's property of a member, with what the debugger knows of that member.</summary>
    public class SolvaVexJsonProperty : JsonProperty
    {
        public SolvaVexJsonProperty(JsonProperty property, MemberInfo member)
        {
            PropertyName = property.PropertyName;
            UnderlyingName = property.UnderlyingName;
            DeclaringType = property.DeclaringType;
            PropertyType = property.PropertyType;
            AttributeProvider = property.AttributeProvider;
            Order = property.Order;
            Converter = property.Converter;
            Ignored = property.Ignored;
            Readable = property.Readable;
            Writable = property.Writable;
            IsReference = property.IsReference;
            NullValueHandling = property.NullValueHandling;
            DefaultValueHandling = property.DefaultValueHandling;
            ReferenceLoopHandling = property.ReferenceLoopHandling;
            TypeNameHandling = property.TypeNameHandling;
            ShouldSerialize = property.ShouldSerialize;
            GetIsSpecified = property.GetIsSpecified;
            ItemConverter = property.ItemConverter;
            ItemIsReference = property.ItemIsReference;
            ItemTypeNameHandling = property.ItemTypeNameHandling;
            ItemReferenceLoopHandling = property.ItemReferenceLoopHandling;

            FullName = member.ToFullyQualifiedName();
            HasPublicGetter = member is FieldInfo field ? field.IsPublic : ((PropertyInfo)member).GetGetMethod() != null;
            BrowsableState = member.GetCustomAttribute<DebuggerBrowsableAttribute>()?.State ?? DebuggerBrowsableState.Collapsed;
        }

        /// <summary>The declaring type's full name and the member's name, as the extension names the member.</summary>
        public string FullName { get; }

        public bool HasPublicGetter { get; }

        public DebuggerBrowsableState BrowsableState { get; }

        public void WritePropertyName(JsonWriter writer)
        {
            writer.WritePropertyName(PropertyName);
        }
    }
}
