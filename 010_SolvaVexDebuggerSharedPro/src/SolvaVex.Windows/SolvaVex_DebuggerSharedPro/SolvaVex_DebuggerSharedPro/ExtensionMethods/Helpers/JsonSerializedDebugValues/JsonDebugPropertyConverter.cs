/*
 * Reads a JSON graph of a serialized debug value and builds a tree of `JsonDebugProperty` nodes
 * from it; writing is not supported. `ReadJson` starts `ReadValue`, which hands objects to
 * `ReadObject`, arrays to `ReadList`, and scalars to `CreatePropFromPrimitiveValue`. Inside
 * objects, the `$type`, `$tostring`, `$id`, `$values`, `$HasMembers` and `$value` keys set node
 * state instead of adding children. Types are resolved with Roslyn speculative binding at a
 * debugger position and cached per type name and per (type, member) pair. Values are shown in C#
 * style, and each node can be handed to an optional background indexer while progress goes to an
 * optional report.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using DebuggerShared;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Helpers.JsonSerializedDebugValues;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Shared.Extensions;
using Microsoft.Diagnostics.Runtime.Interop;
using Newtonsoft.Json;
using SolvaVex.DebuggerSharedPro.Commands.Export;
using SolvaVex.Infrastructure.Common.Extensions;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.Infrastructure.Roslyn;
using SolvaVex.Newtonsoft.Json;
using TypeInfo = SolvaVex.Infrastructure.Roslyn.FindingTypes.TypeInfo;

namespace SolvaVex.DebuggerSharedPro.ExtensionMethods.Helpers.JsonSerializedDebugValues
{
    public class JsonDebugPropertyConverter : JsonConverter
    {
        private readonly string _rootName;
        private const string JsonTypeMarker = "$type";
        private const string JsonToStringMarker = "$tostring";
        private const string JsonIDMarker = "$id";
        private const string JsonValuesMarker = "$values";
        /// <summary>
        /// Location of the root. Each child adds `,index` to its parent's location, so the second
        /// member of the root's first member is "0,0,1".
        /// </summary>
        const string rootLocation = "0";

        /// <summary>
        /// Maps each object's `$id` value to the node built for it.
        /// </summary>
        private readonly Dictionary<string, JsonDebugProperty> _objects = new Dictionary<string, JsonDebugProperty>();
        /// <summary>
        /// Filled by `FindConcreteType` when an object's `$type` is read, and read by
        /// `GetMemberTypeInternal`. A parent's `$type` must therefore be read before its members
        /// for their declared types to resolve.
        /// </summary>
        private readonly Dictionary<string, ITypeSymbol> _typeNameToTypeSymbol = new Dictionary<string, ITypeSymbol>();
        /// <summary>
        /// Type given to an object or nested array node until a `$type` key supplies the real one.
        /// </summary>
        private const string Placeholder = "PLACEHOLDER";

        private readonly SymbolDisplayFormat _symbolDisplayFormat =
            SymbolDisplayFormat.FullyQualifiedFormat.WithGlobalNamespaceStyle(SymbolDisplayGlobalNamespaceStyle.Omitted);
        private const string DateTimeFormat = "yyyy/MM/dd HH:mm:ss.fffffff";
        private readonly StringInternPool _stringPool;
        private readonly SemanticPosition _semanticPosition;
        private readonly LuceneIndexer _indexer;

        private readonly ExportProgressReport _progressReport;
        private readonly bool _allowIncompleteResults;

        public JsonDebugPropertyConverter(string rootName, StringInternPool stringInternPool,
            SemanticPosition semanticPosition, LuceneIndexer indexer, ExportProgressReport progressReport = null,
            bool allowIncompleteResults = false)
        {
            _rootName = rootName;
            _stringPool = stringInternPool;
            _semanticPosition = semanticPosition;
            _indexer = indexer;
            _progressReport = progressReport;
            _allowIncompleteResults = allowIncompleteResults;
        }

        /// <summary>
        /// Thrown only when the reader runs out inside an object. The throw sits outside that
        /// `ReadObject`'s own try, so the enclosing `ReadObject` catches it. With
        /// `_allowIncompleteResults` set, that caller returns its partly filled node. At the root
        /// it leaves `ReadJson`.
        /// </summary>
        private class UnexpectedObjectEndWhenReadingExpandoObject : Exception
        {
        }

        /// <summary>
        /// Left empty because `CanWrite` is false, so Json.NET does not call it.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            var rootName = _rootName.ShortenStringByRemovingDebuggerTypeProxy();
            // The shortened root name is used as both the display name and the internal
            // expression. Child internal names are built on it, so it must be an expression that
            // binds at the debugger position.
            var jsonDebugProperty = ReadValue(reader, rootName, null, rootLocation, rootName);
            if (_indexer != null)
            {
                // Called once, after the whole tree has been read, so it follows every
                // `IndexDataInBackground` call made while reading.
                _indexer.EndIndexing();
            }

            return jsonDebugProperty;
        }


        private JsonDebugProperty ReadValue(JsonReader reader, string displayName, JsonDebugProperty parent,
            string location = "", string internalName = null)
        {
            // Comment tokens are skipped before dispatching. Running out of input here throws a
            // plain exception, not the one that allows partial results.
            while (reader.TokenType == JsonToken.Comment)
            {
                if (!reader.Read())
                {
                    throw new Exception("Unexpected end when reading ExpandoObject.");
                }
            }

            // The custom reader is assumed to wrap a `StreamReader`. Progress is the stream
            // position scaled into 0 to 0.9: for example, position 250 of 1000 reports 0.225.
            if (reader is SolvaVexJsonTextReader ozReader && _progressReport != null)
            {
                var fileStream = ((StreamReader) ozReader.Reader).BaseStream;
                var progressPercentage = 0.9 * (fileStream.Position / (double) fileStream.Length);
                _progressReport.ReportNewPercentageIfNecessary(progressPercentage);
            }

            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    return ReadObject(reader, displayName, internalName, parent, location);

                case JsonToken.StartArray:
                    // No node is made for the array. `ReadList` adds the items straight to
                    // `parent` and returns `parent` itself.
                    return ReadList(reader, parent, location);

                default:
                    if (IsPrimitiveToken(reader.TokenType))
                    {
                        if (reader.Value != null)
                        {
                            return CreatePropFromPrimitiveValue(displayName, reader.Value, parent, internalName,
                                location);
                        }

                        // A JSON null becomes a plain "null" value typed as `System.Object`. The
                        // text is not interned and is not tied to `parent`.
                        return CreateAndIndexJsonDebugProperty(displayName, "null", typeof(object).FullName,
                            internalName, location);
                    }

                    throw new Exception($"Unexpected token when converting ExpandoObject: {reader.TokenType}");
            }
        }

        public static bool IsPrimitiveToken(JsonToken token)
        {
            switch (token)
            {
                case JsonToken.Integer:
                case JsonToken.Float:
                case JsonToken.String:
                case JsonToken.Boolean:
                case JsonToken.Null:
                case JsonToken.Undefined:
                case JsonToken.Date:
                case JsonToken.Bytes:
                    return true;
                default:
                    return false;
            }
        }


        private JsonDebugProperty CreatePropFromPrimitiveValue(string name, object value, JsonDebugProperty parent,
            string internalName, string location)
        {
            // Marker values keep their raw text, typed as string and not quoted, because
            // `ReadObject` copies them into a node's `Type` or `Value`, or uses them as `$id`
            // keys.
            if (name == JsonTypeMarker || name == JsonToStringMarker)
            {
                return new JsonDebugProperty(name,
                    Convert.ToString(value, CultureInfo.InvariantCulture),
                    typeof(string).FullName, internalName, location);
            }

            // The root binds its own internal name. Other values take the declared type of that
            // member on the parent's type.
            var type = parent == null ? GetTypeSymbolByInternalName(internalName) : GetMemberType(parent, name);

            // When the declared type is `object` and the JSON holds a string or a value type, the
            // runtime type is used. An `object` field holding 5 (read by Json.NET as `Int64`)
            // shows as "System.Int64" and the value 5.
            if (type?.GetFullyQualifiedNameWithGlobalPrefix(withQuestionMarkForNulableValueTypes: true) ==
                "global::System.Object")
            {
                if (value is string || value.GetType().IsValueType)
                {
                    type = null;
                }
            }

            var typeDisplayString = type != null ? GetTypeDisplayString(type) : value.GetType().FullName;

            var valueString = FormatPrimitiveValue(value, type);
            // A `$value` under an array-typed parent carries base64 bytes and is expanded into one
            // child per byte.
            if (IsByteArray(name, parent))
            {
                return CreateByteArrayJsonDebugProperty(parent, location, valueString, type, typeDisplayString);
            }

            return CreateAndIndexJsonDebugProperty(name, _stringPool.Intern(valueString),
                typeDisplayString, internalName, location);
        }

        private JsonDebugProperty CreateByteArrayJsonDebugProperty(JsonDebugProperty parent, string location,
            string valueString, ITypeSymbol type,
            string typeDisplayString)
        {
            // For example, "AQI=" decodes to bytes 1 and 2, adding children "[0]" = 1 and "[1]" =
            // 2 at locations "loc,0" and "loc,1". The parent is returned, so no separate node is
            // created for the `$value` key.
            byte[] bytes = Convert.FromBase64String(valueString);
            for (int i = 0; i < bytes.Length; i++)
            {
                var internalValueName = $"{parent.InternalName}[{i}]";
                var valueName = $"[{i}]";
                parent.AddDataMember(new JsonDebugProperty(valueName,
                    FormatPrimitiveValue(bytes[i], type),
                    typeDisplayString,
                    internalValueName,
                    $"{location},{i}"));
            }

            return parent;
        }

        private bool IsByteArray(string name, JsonDebugProperty parent)
        {
            // True only for the `$value` key when the parent's internal name binds to an array
            // type. Other `$value` keys become ordinary members.
            return name == "$value" &&
                   GetTypeSymbolByInternalName(parent?.InternalName).IsArrayType();
        }

        private string GetTypeDisplayString(ITypeSymbol type)
        {
            // See list at https://msdn.microsoft.com/en-us/library/2bx4tbhw.aspx
            switch (type.SpecialType)
            {
                case SpecialType.System_Boolean:
                    return "bool";
                case SpecialType.System_Char:
                    return "char";
                case SpecialType.System_SByte:
                    return "sbyte";
                case SpecialType.System_Byte:
                    return "byte";
                case SpecialType.System_Int16:
                    return "short";
                case SpecialType.System_UInt16:
                    return "ushort";
                case SpecialType.System_Int32:
                    return "int";
                case SpecialType.System_UInt32:
                    return "uint";
                case SpecialType.System_Int64:
                    return "long";
                case SpecialType.System_UInt64:
                    return "ulong";
                case SpecialType.System_Decimal:
                    return "decimal";
                case SpecialType.System_Single:
                    return "float";
                case SpecialType.System_Double:
                    return "double";
                case SpecialType.System_String:
                    return "string";
                case SpecialType.System_DateTime:
                    return $"System.{nameof(DateTime)}";
                default:
                    return type.ToDisplayString(_symbolDisplayFormat);
            }
        }

        /// <summary>
        /// Formats by the runtime type: strings in double quotes, chars in single quotes,
        /// `DateTime` in `DateTimeFormat`, and other values in invariant culture.
        /// </summary>
        private string FormatPrimitiveValue(object value, Type type)
        {
            var valueString = Convert.ToString(value, CultureInfo.InvariantCulture);
            switch (value)
            {
                case string _:
                    valueString = '"' + value.ToString() + '"';
                    break;
                case char c:
                    valueString = $"'{value}'";
                    break;
                case DateTime d:
                    valueString = d.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
                    break;
                case Enum _:
                    // A flags enum printed as "Read, Write" becomes "Read|Write", but only when
                    // every part is a member name of `type`. Otherwise the invariant text is kept.
                    var enumList = valueString.Replace(" ", string.Empty).Split(",".ToCharArray());
                    if (enumList.All(v => type.GetMembers().Any(m => m.Name == v)))
                    {
                        valueString = enumList.ToDelimitedString("|");
                    }

                    break;
            }

            return valueString;
        }

        /// <summary>
        /// Same rules as the overload above, but chosen by the declared symbol instead of the
        /// runtime type. With no symbol, the runtime-type overload is used.
        /// </summary>
        private string FormatPrimitiveValue(object value, ITypeSymbol type)
        {
            if (type == null)
            {
                return FormatPrimitiveValue(value, value.GetType());
            }

            var valueString = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (type.SpecialType == SpecialType.System_String)
            {
                valueString = '"' + value.ToString() + '"';
            }
            else if (type.SpecialType == SpecialType.System_Char)
            {
                valueString = $"'{value}'";
            }
            else if (type.SpecialType == SpecialType.System_DateTime)
            {
                // The cast assumes a value declared as `DateTime` was read by Json.NET as a
                // `DateTime` token.
                valueString = ((DateTime) value).ToString(DateTimeFormat, CultureInfo.InvariantCulture);
            }
            else if (type.IsEnum())
            {
                var enumList = valueString.Replace(" ", string.Empty).Split(",".ToCharArray());
                if (enumList.All(v => type.GetMembers().Any(m => m.Name == v)))
                {
                    valueString = enumList.ToDelimitedString("|");
                }
            }

            return valueString;
        }


        private JsonDebugProperty ReadList(JsonReader reader, JsonDebugProperty collection,
            string location)
        {
            // Counts only real items. Comments are skipped without advancing it, so `[n]`,
            // `parent[n]` and `location,n` stay continuous.
            var count = 0;

            while (reader.Read())
            {
                var internalName = $"{collection.InternalName}[{count}]";
                var valueName = $"[{count}]";
                var subLocation = $"{location},{count}";
                switch (reader.TokenType)
                {
                    case JsonToken.StartArray:
                        // A nested array gets its own node with the placeholder type, and the
                        // inner items are added to that node. It is then added as a single item of
                        // the outer collection.
                        var newCollection = new JsonDebugProperty(valueName, string.Empty, Placeholder,
                            internalName, location);
                        var listItem = ReadValue(reader, valueName, newCollection, subLocation, internalName);
                        collection.AddDataMember(listItem);
                        count++;
                        break;

                    case JsonToken.EndArray:
                        // Returns the node that was passed in, which now holds the items. Running
                        // out before `EndArray` throws a plain exception.
                        return collection;

                    case JsonToken.Comment:
                        break;

                    default:
                        var item = ReadValue(reader, valueName, collection, subLocation, internalName);
                        collection.AddDataMember(item);
                        count++;
                        break;
                }
            }

            throw new Exception("Unexpected end when reading ExpandoObject.");
        }

        private static string GetInternalName(string name, string parentName, string parentType)
        {
            // Marker keys starting with `$` get no expression. A collection index such as "[3]" is
            // appended directly, so "items" becomes "items[3]". Any other name becomes
            // "parent.name", for example "order.Total".
            if (string.IsNullOrEmpty(name) || name[0] == '$')
            {
                return string.Empty;
            }

            if (DebuggerNameAndValueStringParser.IsCollectionIndex(name))
            {
                return parentName + name;
            }

            if (parentType.IsAnonymousType())
            {
                // A member of an anonymous type is reached by wrapping the parent in Json.NET's
                // dynamic helper, not by plain member access.
                return $"(Newtonsoft.Json.Utilities.DynamicUtil.AsDynamic({parentName}).{name})";
            }


            return parentName + "." + name;
        }

        public ITypeSymbol GetTypeSymbolByInternalName(string internalName)
        {
            // The expression is bound speculatively at the debugger position in
            // `_semanticPosition`. An error type, meaning the name did not bind, gives null.
            var internalParsed =
                SyntaxFactory.ParseExpression(internalName);
            var ti = _semanticPosition.SemanticModel.GetSpeculativeTypeInfo(_semanticPosition.DebuggerPosition, internalParsed,
                SpeculativeBindingOption.BindAsExpression);
            return !ti.Type.IsErrorType() ? ti.Type : null;
        }

        private void FindConcreteType(JsonDebugProperty parent, JsonDebugProperty value)
        {
            // Results are cached by the `$type` string, so only the first object with a given type
            // name is resolved. Later objects reuse that symbol. For the root, the internal
            // expression is tried before the type finder.
            if (parent == null)
            {
                this._typeNameToTypeSymbol.GetOrCreateValue(value.Type,
                    (_) => GetTypeSymbolByInternalName(value.InternalName) ??
                           global::DebuggerShared.Package.VisualizerShared.TypeFinder.GetTypeInfo(value.Type).Symbol);
            }
            else
            {
                this._typeNameToTypeSymbol.GetOrCreateValue(value.Type, (_) =>
                {
                    ITypeSymbol concreteType = global::DebuggerShared.Package.VisualizerShared.TypeFinder.GetTypeInfo(value.Type).Symbol;
                    // Below the root, the type finder's symbol is used unless it is missing or an
                    // error type. In that case the declared type of this member on the parent's
                    // type is used.
                    return concreteType != null && !concreteType.IsErrorType() ? concreteType : GetMemberType(parent, value.DisplayName);
                });
            }
        }

        [CanBeNull]
        private ITypeSymbol GetMemberType(JsonDebugProperty parent, string memberName)
        {
            var memberInfo = new MemberInfo(parent.Type, memberName);
            // Cached per (parent type name, member name). A null result is stored too, so a failed
            // lookup is not repeated.
            if (_getMemberTypeCache.TryGetValue(memberInfo, out var symbol))
            {
                return symbol;
            }

            return _getMemberTypeCache[memberInfo] = GetMemberTypeInternal(parent, memberName);
        }

        /// <summary>
        /// Value-equality key for `_getMemberTypeCache`. Two keys are equal when both strings are
        /// equal, and null strings hash as 0.
        /// </summary>
        public struct MemberInfo : IEquatable<MemberInfo>
        {
            public MemberInfo(string typeName, string memberName)
            {
                TypeName = typeName;
                MemberName = memberName;
            }

            public bool Equals(MemberInfo other)
            {
                return string.Equals(TypeName, other.TypeName) && string.Equals(MemberName, other.MemberName);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj))
                {
                    return false;
                }

                return obj is MemberInfo && Equals((MemberInfo) obj);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    return ((TypeName != null ? TypeName.GetHashCode() : 0) * 397) ^
                           (MemberName != null ? MemberName.GetHashCode() : 0);
                }
            }

            public string TypeName { get; private set; }

            public string MemberName { get; private set; }
        }

        private readonly Dictionary<MemberInfo, ITypeSymbol> _getMemberTypeCache =
            new Dictionary<MemberInfo, ITypeSymbol>();

        private ITypeSymbol GetMemberTypeInternal(JsonDebugProperty parent, string memberName)
        {
            ITypeSymbol typeSymbol;
            // Resolves only if the parent's `$type` has already been cached by `FindConcreteType`.
            // Otherwise the result is null.
            _typeNameToTypeSymbol.TryGetValue(parent.Type, out typeSymbol);
            if (typeSymbol == null)
                return null;
            // For a collection parent, every member gets the element type and `memberName` is
            // ignored. This is how `[n]` items of a list get their item type.
            if (typeSymbol.AllInterfaces.Any(i => i.IsGenericIEnumerable()))
                return typeSymbol.GetTypesOfItemsInIEnumerable();
            else if (typeSymbol.IsGenericIEnumerable())
                return typeSymbol.GetTypeArguments().First();
            else if (typeSymbol.IsNullableType())
                typeSymbol = typeSymbol.GetTypeArguments().First();
            // Takes the first property or field with the name and returns its type. Any other
            // symbol kind, or no match, gives null.
            return new SwitchOnType<ISymbol, ITypeSymbol>(typeSymbol.GetMembers().FirstOrDefault(m =>
                    (m.IsKind(SymbolKind.Property) || m.IsKind(SymbolKind.Field)) && m.Name == memberName))
                .Case<IPropertySymbol>(m => m.Type)
                .Case<IFieldSymbol>(m => m.Type)
                .Default(m => null);
        }

        private JsonDebugProperty CreateAndIndexJsonDebugProperty(string displayName, string value, string type,
            string internalName,
            string location)
        {
            var jsonDebugProperty = new JsonDebugProperty(displayName, value, type, internalName, location);
            // The same node is queued with its location. With no indexer, only the node is built.
            _indexer?.IndexDataInBackground((jsonDebugProperty, location, true));
            return jsonDebugProperty;
        }

        private JsonDebugProperty ReadObject(JsonReader reader, string name, string fullName,
            JsonDebugProperty parent, string location)
        {
            // Starts with an empty value and the placeholder type. Both can be replaced by
            // `$tostring` and `$type` keys, and an object without `$type` keeps the placeholder.
            var answer = new JsonDebugProperty(name, string.Empty, Placeholder, fullName, location);
            // Advanced only for ordinary members, so marker keys take no place in the children's
            // locations.
            var propertyId = 0;

            while (reader.Read())
            {
                try
                {
                    JsonDebugProperty item;
                    switch (reader.TokenType)
                    {
                        case JsonToken.PropertyName:
                            var propertyName = _stringPool.Intern(reader.Value.ToString());
                            if (!reader.Read())
                            {
                                throw new Exception("Unexpected end when reading object.");
                            }

                            switch (propertyName)
                            {
                                case "$HasMembers":
                                    // Only the `$HasMembers` flag is kept, and the value read here
                                    // is discarded.
                                    ReadValue(reader, propertyName, answer, location, propertyName);
                                    answer.HasLazyLoadMembers = true;
                                    break;
                                case JsonToStringMarker:
                                    item = ReadValue(reader, propertyName, answer, location, propertyName);
                                    answer.Value = item.Value;
                                    break;
                                case JsonTypeMarker:
                                    item = ReadValue(reader, propertyName, answer, location, propertyName);
                                    // `reader` is still on the `$type` value token, so its raw
                                    // text becomes the node's type. The concrete type is then
                                    // resolved and cached for the node's members.
                                    answer.Type = _stringPool.Intern(reader.Value.ToString());
                                    FindConcreteType(parent, answer);
                                    break;
                                case JsonIDMarker:
                                    item = ReadValue(reader, propertyName, answer, location, propertyName);
                                    // A duplicate `$id` value replaces the earlier entry.
                                    _objects[item.Value] = answer;
                                    break;
                                case JsonValuesMarker:
                                    // The values array is read with this object as its parent, so
                                    // the items become this node's own members instead of a child
                                    // node.
                                    ReadValue(reader, propertyName, answer, location);
                                    break;
                                // The guard is checked only for the `$value` key. Byte data for an
                                // array-typed object is expanded into this node's members.
                                case "$value" when GetTypeSymbolByInternalName(answer.InternalName).IsArrayType():
                                    ReadValue(reader, propertyName, answer, location);
                                    break;
                                default:
                                    var internalName = GetInternalName(propertyName, answer.InternalName, answer.Type);
                                    item = ReadValue(reader, propertyName, answer, $"{location},{propertyId}",
                                        internalName);
                                    answer.AddDataMember(item);
                                    propertyId++;
                                    break;
                            }

                            break;
                        case JsonToken.EndObject:
                            // The node is queued for indexing when its object ends, after its
                            // children were queued while being read.
                            _indexer?.IndexDataInBackground((answer, location, true));
                            // An object without `$tostring` shows its type name as its value.
                            if (answer.Value == "" && answer.Type != null)
                            {
                                answer.Value = answer.Type;
                            }

                            return answer;
                        case JsonToken.Comment:
                        default:
                            break;
                    }
                }
                catch (UnexpectedObjectEndWhenReadingExpandoObject)
                {
                    if (_allowIncompleteResults)
                    {
                        return answer;
                    }

                    throw;
                }
            }

            throw new UnexpectedObjectEndWhenReadingExpandoObject();
        }

        private static void CopyMembers(JsonDebugProperty origin, JsonDebugProperty target)
        {
            var membersCollection = origin.GetDataMembersCollection();
            // Appends each of `origin`'s members to `target` in order, re-enumerating with
            // `Count`/`ElementAt` on each pass.
            for (var i = 0; i < membersCollection.Count(); ++i)
            {
                target.AddDataMember(
                    (JsonDebugProperty) membersCollection.ElementAt(i));
            }
        }

        public override bool CanConvert(Type objectType)
        {
            // Only requests for `JsonDebugProperty` are handled by this converter.
            return objectType == typeof(JsonDebugProperty);
        }

        public override bool CanWrite => false;
    }
}
