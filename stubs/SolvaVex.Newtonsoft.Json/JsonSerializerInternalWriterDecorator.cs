// Stand-in for SolvaVex.Newtonsoft.Json, the shim's renamed Json.NET with its internals (not served by any registry):
// Json.NET's internal serializer writer, opened up so that the shim can take over parts of it (values, object members,
// list items, object starts, type names). It writes through the served JsonWriter, resolves contracts with the served
// contract resolver and raises the served JsonSerializer's Error event. Reference preserving ($id/$ref) is left out:
// the shim serializes with PreserveReferencesHandling.None.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Binder = Microsoft.CSharp.RuntimeBinder.Binder;

namespace SolvaVex.Newtonsoft.Json
{
    public abstract class JsonSerializerInternalWriterDecorator
    {
        private const string TypePropertyName = "$type";
        private const string ValuePropertyName = "$value";
        private const string ArrayValuesPropertyName = "$values";

        private static readonly ConstructorInfo ErrorContextConstructor = typeof(ErrorContext).GetConstructor(
            BindingFlags.Instance | BindingFlags.NonPublic, null,
            new[] { typeof(object), typeof(object), typeof(string), typeof(Exception) }, null);
        private static readonly MethodInfo OnErrorMethod = typeof(JsonSerializer).GetMethod("OnError", BindingFlags.Instance | BindingFlags.NonPublic);

        private readonly List<object> _serializeStack = new List<object>();
        private ErrorContext _currentErrorContext;

        protected JsonSerializerInternalWriterDecorator(JsonSerializer serializer)
        {
            Serializer = serializer;
        }

        public JsonSerializer Serializer { get; }

        public void Serialize(JsonWriter jsonWriter, object value)
        {
            JsonContract contract = GetContractSafe(value);
            try
            {
                SerializeValue(jsonWriter, value, contract, null, null, null);
            }
            catch (Exception ex)
            {
                if (IsErrorHandled(null, contract, null, null, jsonWriter.Path, ex))
                {
                    HandleError(jsonWriter, 0);
                }
                else
                {
                    ClearErrorContext();
                    throw;
                }
            }
        }

        protected abstract string GetTypeName(Type type);

        protected abstract void SerializeObjectsProperties(JsonWriter writer, object value, JsonObjectContract contract, JsonProperty member, int initialDepth);

        protected void SerializeValue(JsonWriter writer, object value, JsonContract valueContract, JsonProperty member, JsonContainerContract containerContract, JsonProperty containerProperty)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            JsonConverter converter = member?.Converter ?? containerProperty?.ItemConverter ?? containerContract?.ItemConverter ??
                                      valueContract.Converter ?? GetMatchingConverter(valueContract.UnderlyingType);
            if (converter != null && converter.CanWrite)
            {
                converter.WriteJson(writer, value, Serializer);
                return;
            }

            SerializeValueInternal(writer, value, valueContract, member, containerContract, containerProperty);
        }

        /// <summary>Writes the kinds of values the shim leaves to Json.NET: dictionaries and LINQ to JSON tokens.</summary>
        protected virtual void SerializeValueInternal(JsonWriter writer, object value, JsonContract valueContract, JsonProperty member, JsonContainerContract containerContract, JsonProperty containerProperty)
        {
            switch (valueContract.ContractType())
            {
                case JsonContractType.Dictionary:
                    SerializeDictionary(writer, (IEnumerable)value, (JsonDictionaryContract)valueContract, member, containerContract, containerProperty);
                    break;
                case JsonContractType.Linq:
                    ((JToken)value).WriteTo(writer, new List<JsonConverter>(Serializer.Converters).ToArray());
                    break;
                default:
                    throw new JsonSerializationException($"Cannot serialize {valueContract.UnderlyingType} with a {valueContract.GetType().Name}.");
            }
        }

        private JsonConverter GetMatchingConverter(Type type)
        {
            foreach (JsonConverter converter in Serializer.Converters)
            {
                if (converter.CanConvert(type))
                    return converter;
            }

            return null;
        }

        private JsonContract GetContractSafe(object value)
        {
            return value == null ? null : Serializer.ContractResolver.ResolveContract(value.GetType());
        }

        protected void SerializePrimitive(JsonWriter writer, object value, JsonPrimitiveContract contract, JsonProperty member, JsonContainerContract containerContract, JsonProperty containerProperty)
        {
            if (value is byte[] && ShouldWriteType(TypeNameHandling.Objects, contract, member, containerContract, containerProperty))
            {
                writer.WriteStartObject();
                WriteTypeProperty(writer, contract.CreatedType);
                writer.WritePropertyName(ValuePropertyName, false);
                writer.WriteValue(value);
                writer.WriteEndObject();
                return;
            }

            writer.WriteValue(value);
        }

        protected void SerializeString(JsonWriter writer, object value, JsonStringContract contract)
        {
            writer.WriteValue(value is Type type ? type.AssemblyQualifiedName : TypeDescriptor.GetConverter(contract.UnderlyingType).ConvertToInvariantString(value));
        }

        protected void SerializeObject(JsonWriter writer, object value, JsonObjectContract contract, JsonProperty member, JsonContainerContract collectionContract, JsonProperty containerProperty)
        {
            _serializeStack.Add(value);
            WriteObjectStart(writer, value, contract, member, collectionContract, containerProperty);
            SerializeObjectsProperties(writer, value, contract, member, writer.Top());
            writer.WriteEndObject();
            _serializeStack.RemoveAt(_serializeStack.Count - 1);
        }

        protected virtual void WriteObjectStart(JsonWriter writer, object value, JsonContract contract, JsonProperty member, JsonContainerContract collectionContract, JsonProperty containerProperty)
        {
            writer.WriteStartObject();
            if (ShouldWriteType(TypeNameHandling.Objects, contract, member, collectionContract, containerProperty))
                WriteTypeProperty(writer, contract.UnderlyingType);
        }

        private void WriteTypeProperty(JsonWriter writer, Type type)
        {
            writer.WritePropertyName(TypePropertyName, false);
            writer.WriteValue(GetTypeName(type));
        }

        private bool ShouldWriteType(TypeNameHandling typeNameHandlingFlag, JsonContract contract, JsonProperty member, JsonContainerContract containerContract, JsonProperty containerProperty)
        {
            TypeNameHandling resolvedTypeNameHandling = member?.TypeNameHandling ?? containerProperty?.ItemTypeNameHandling ??
                                                        containerContract?.ItemTypeNameHandling ?? Serializer.TypeNameHandling;
            return (resolvedTypeNameHandling & typeNameHandlingFlag) == typeNameHandlingFlag;
        }

        protected bool CalculatePropertyValues(JsonWriter writer, object value, JsonContainerContract contract, JsonProperty member, JsonProperty property, out JsonContract memberContract, out object memberValue)
        {
            if (!property.Ignored && property.Readable && (property.ShouldSerialize == null || property.ShouldSerialize(value)) &&
                (property.GetIsSpecified == null || property.GetIsSpecified(value)))
            {
                memberValue = property.ValueProvider.GetValue(value);
                memberContract = GetContractSafe(memberValue) ?? Serializer.ContractResolver.ResolveContract(property.PropertyType);
                bool ignoreNull = (property.NullValueHandling ?? Serializer.NullValueHandling) == NullValueHandling.Ignore;
                if (!(memberValue == null && ignoreNull))
                    return CheckForCircularReference(writer, memberValue, property, memberContract, contract, member);
            }

            memberContract = null;
            memberValue = null;
            return false;
        }

        private bool CheckForCircularReference(JsonWriter writer, object value, JsonProperty property, JsonContract contract, JsonContainerContract containerContract, JsonProperty containerProperty)
        {
            if (value == null || contract.ContractType() == JsonContractType.Primitive || contract.ContractType() == JsonContractType.String)
                return true;
            if (!_serializeStack.Contains(value))
                return true;

            ReferenceLoopHandling referenceLoopHandling = property?.ReferenceLoopHandling ?? containerProperty?.ItemReferenceLoopHandling ??
                                                          containerContract?.ItemReferenceLoopHandling ?? Serializer.ReferenceLoopHandling;
            switch (referenceLoopHandling)
            {
                case ReferenceLoopHandling.Error:
                    throw new JsonSerializationException($"Self referencing loop detected with type '{value.GetType()}'. Path '{writer.Path}'.");
                case ReferenceLoopHandling.Ignore:
                    return false;
                default:
                    return true;
            }
        }

        protected void SerializeList(JsonWriter writer, IEnumerable values, JsonArrayContract contract, JsonProperty member, JsonContainerContract collectionContract, JsonProperty containerProperty)
        {
            _serializeStack.Add(values);
            bool hasWrittenMetadataObject = WriteStartArray(writer, values, contract, member, collectionContract, containerProperty);
            writer.WriteStartArray();
            SerializeListInternal(writer, values, contract, member, values, writer.Top());
            writer.WriteEndArray();
            if (hasWrittenMetadataObject)
                writer.WriteEndObject();
            _serializeStack.RemoveAt(_serializeStack.Count - 1);
        }

        protected virtual void SerializeListInternal(JsonWriter writer, IEnumerable values, JsonArrayContract contract, JsonProperty member, object underlyingList, int initialDepth)
        {
            int index = 0;
            foreach (object value in values)
                SerializeItem(writer, value, underlyingList, contract, member, index++, initialDepth);
        }

        private void SerializeItem(JsonWriter writer, object value, object container, JsonArrayContract contract, JsonProperty member, int index, int initialDepth)
        {
            try
            {
                JsonContract valueContract = GetContractSafe(value);
                if (CheckForCircularReference(writer, value, null, valueContract, contract, member))
                    SerializeValue(writer, value, valueContract, null, contract, member);
            }
            catch (Exception ex)
            {
                if (IsErrorHandled(container, contract, index, null, writer.ContainerPath(), ex))
                    HandleError(writer, initialDepth);
                else
                    throw;
            }
        }

        private bool WriteStartArray(JsonWriter writer, object values, JsonArrayContract contract, JsonProperty member, JsonContainerContract containerContract, JsonProperty containerProperty)
        {
            bool includeTypeDetails = ShouldWriteType(TypeNameHandling.Arrays, contract, member, containerContract, containerProperty);
            if (includeTypeDetails)
            {
                writer.WriteStartObject();
                WriteTypeProperty(writer, values.GetType());
                writer.WritePropertyName(ArrayValuesPropertyName, false);
            }

            return includeTypeDetails;
        }

        protected void SerializeMultidimensionalArray(JsonWriter writer, Array values, JsonArrayContract contract, JsonProperty member, JsonContainerContract collectionContract, JsonProperty containerProperty)
        {
            _serializeStack.Add(values);
            bool hasWrittenMetadataObject = WriteStartArray(writer, values, contract, member, collectionContract, containerProperty);
            SerializeMultidimensionalArray(writer, values, contract, member, writer.Top(), new int[0]);
            if (hasWrittenMetadataObject)
                writer.WriteEndObject();
            _serializeStack.RemoveAt(_serializeStack.Count - 1);
        }

        private void SerializeMultidimensionalArray(JsonWriter writer, Array values, JsonArrayContract contract, JsonProperty member, int initialDepth, int[] indices)
        {
            int dimension = indices.Length;
            int[] newIndices = new int[dimension + 1];
            indices.CopyTo(newIndices, 0);

            writer.WriteStartArray();
            for (int i = values.GetLowerBound(dimension); i <= values.GetUpperBound(dimension); i++)
            {
                newIndices[dimension] = i;
                if (newIndices.Length != values.Rank)
                {
                    SerializeMultidimensionalArray(writer, values, contract, member, initialDepth + 1, newIndices);
                    continue;
                }

                SerializeItem(writer, values.GetValue(newIndices), values, contract, member, i, initialDepth + 1);
            }

            writer.WriteEndArray();
        }

        private void SerializeDictionary(JsonWriter writer, IEnumerable values, JsonDictionaryContract contract, JsonProperty member, JsonContainerContract collectionContract, JsonProperty containerProperty)
        {
            _serializeStack.Add(values);
            WriteObjectStart(writer, values, contract, member, collectionContract, containerProperty);
            int initialDepth = writer.Top();
            foreach (KeyValuePair<object, object> entry in GetEntries(values))
            {
                string propertyName = Convert.ToString(entry.Key, CultureInfo.InvariantCulture);
                if (contract.DictionaryKeyResolver != null)
                    propertyName = contract.DictionaryKeyResolver(propertyName);
                SerializeEntry(writer, values, contract, member, propertyName, () => entry.Value, initialDepth);
            }

            writer.WriteEndObject();
            _serializeStack.RemoveAt(_serializeStack.Count - 1);
        }

        private void SerializeEntry(JsonWriter writer, object container, JsonContainerContract contract, JsonProperty member, string propertyName, Func<object> getValue, int initialDepth)
        {
            try
            {
                object value = getValue();
                JsonContract valueContract = GetContractSafe(value);
                if (CheckForCircularReference(writer, value, null, valueContract, contract, member))
                {
                    writer.WritePropertyName(propertyName);
                    SerializeValue(writer, value, valueContract, null, contract, member);
                }
            }
            catch (Exception ex)
            {
                if (IsErrorHandled(container, contract, propertyName, null, writer.ContainerPath(), ex))
                    HandleError(writer, initialDepth);
                else
                    throw;
            }
        }

        private static IEnumerable<KeyValuePair<object, object>> GetEntries(IEnumerable dictionary)
        {
            if (dictionary is IDictionary nonGeneric)
            {
                foreach (DictionaryEntry entry in nonGeneric)
                    yield return new KeyValuePair<object, object>(entry.Key, entry.Value);
                yield break;
            }

            foreach (object pair in dictionary)
            {
                Type pairType = pair.GetType();
                yield return new KeyValuePair<object, object>(pairType.GetProperty("Key").GetValue(pair), pairType.GetProperty("Value").GetValue(pair));
            }
        }

        protected void SerializeDynamic(JsonWriter writer, IDynamicMetaObjectProvider value, JsonDynamicContract contract, JsonProperty member, JsonContainerContract collectionContract, JsonProperty containerProperty)
        {
            _serializeStack.Add(value);
            WriteObjectStart(writer, value, contract, member, collectionContract, containerProperty);
            int initialDepth = writer.Top();
            foreach (string memberName in value.GetMetaObject(Expression.Constant(value)).GetDynamicMemberNames())
            {
                string propertyName = contract.PropertyNameResolver != null ? contract.PropertyNameResolver(memberName) : memberName;
                SerializeEntry(writer, value, contract, member, propertyName, () => GetDynamicMember(value, memberName), initialDepth);
            }

            writer.WriteEndObject();
            _serializeStack.RemoveAt(_serializeStack.Count - 1);
        }

        private static object GetDynamicMember(IDynamicMetaObjectProvider value, string memberName)
        {
            var callSite = CallSite<Func<CallSite, object, object>>.Create(Binder.GetMember(CSharpBinderFlags.None, memberName,
                typeof(JsonSerializerInternalWriterDecorator), new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));
            return callSite.Target(callSite, value);
        }

        /// <summary>Offers the error to the contract's error callbacks and to the serializer's Error event.</summary>
        protected bool IsErrorHandled(object currentObject, JsonContract contract, object keyValue, IJsonLineInfo lineInfo, string path, Exception ex)
        {
            ErrorContext errorContext = GetErrorContext(currentObject, keyValue, path, ex);
            if (contract != null && currentObject != null)
            {
                foreach (SerializationErrorCallback callback in contract.OnErrorCallbacks)
                    callback(currentObject, Serializer.Context, errorContext);
            }

            if (!errorContext.Handled)
            {
                try
                {
                    OnErrorMethod.Invoke(Serializer, new object[] { new ErrorEventArgs(currentObject, errorContext) });
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }

            return errorContext.Handled;
        }

        private ErrorContext GetErrorContext(object currentObject, object member, string path, Exception error)
        {
            if (_currentErrorContext == null)
                _currentErrorContext = (ErrorContext)ErrorContextConstructor.Invoke(new[] { currentObject, member, path, error });

            if (_currentErrorContext.Error != error)
                throw new InvalidOperationException("Current error context error is different to requested error.");

            return _currentErrorContext;
        }

        private void ClearErrorContext()
        {
            if (_currentErrorContext == null)
                throw new InvalidOperationException("Could not clear error context. Error context is already null.");

            _currentErrorContext = null;
        }

        /// <summary>After a handled error: closes what the failed value left open, down to initialDepth.</summary>
        protected void HandleError(JsonWriter writer, int initialDepth)
        {
            ClearErrorContext();
            if (writer.WriteState == WriteState.Property)
                writer.WriteNull();

            while (writer.Top() > initialDepth)
                writer.WriteEnd();
        }
    }
}
