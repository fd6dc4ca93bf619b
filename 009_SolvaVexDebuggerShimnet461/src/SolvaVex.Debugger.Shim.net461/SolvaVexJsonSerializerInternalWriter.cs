/*
 * Customises Newtonsoft's internal serialization for inspecting live objects. Each value first
 * polls an optional named cancellation event, and objects past the depth limit are cut off. Types
 * with a debugger proxy are shown through the proxy plus a "Raw View" marker, and every SolvaVex
 * object contract gets a "$tostring" entry. Properties hidden from debuggers are dropped, and each
 * property write checks a time budget that starts at the first property. Per-property failures go
 * through Newtonsoft's error handling, except the time-out, which escapes; type names are emitted
 * in C# syntax through a cached CodeDom conversion.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.Diagnostics;
using System.Dynamic;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Utilities;
using System.Collections.Generic;
using SolvaVex.Newtonsoft.Json;
using SolvaVexContractResolver;

namespace SolvaVex.Debugger.Shim.SerializeIntoJson
{
    class SolvaVexJsonSerializerInternalWriter : JsonSerializerInternalWriterDecorator
    {
        private readonly int _timeoutMilliSeconds;
        /// <summary>
        /// Null when no name was given or the event could not be opened, which disables
        /// cancellation polling.
        /// </summary>
        private readonly EventWaitHandle _cancellationRequested;
        private readonly ThreadSafeStore<Type, string> _typeNameCache;
        private readonly CodeDomProvider _csharpProvider;
        private int _lastCancellationCheck;
        /// <summary>
        /// Created lazily at the first property, so time spent before any property is written does
        /// not count against the budget.
        /// </summary>
        private Stopwatch _workTime;

        public SolvaVexJsonSerializerInternalWriter(JsonSerializer serializer, string cancellationSignalName, int timeoutMilliSeconds) : base(serializer)
        {
            _timeoutMilliSeconds = timeoutMilliSeconds;
            // Each type is converted once; later lookups return the cached string.
            _typeNameCache = new ThreadSafeStore<Type, string>(ToCSharpTypeReference);
            _csharpProvider = CodeDomProvider.CreateProvider("CSharp");
            _cancellationRequested = TryCreateSignal(cancellationSignalName);
        }

        private EventWaitHandle TryCreateSignal(string cancellationSignalName)
        {
            try
            {
                // Any failure, such as a named event that does not exist, disables cancellation
                // instead of failing construction.
                if (cancellationSignalName != null)
                    return EventWaitHandle.OpenExisting(cancellationSignalName);
            }
            catch (Exception)
            {
                // ignored
            }

            return null;
        }

        protected override string GetTypeName(Type type)
        {
            return _typeNameCache.Get(type);
        }

        private string ToCSharpTypeReference(Type type)
        {
            // CodeTypeReference parses the CLR full name and the C# provider prints it in C#
            // syntax, for example with generic arguments in angle brackets.
            CodeTypeReference typeReference = new CodeTypeReference(type.FullName);
            return _csharpProvider.GetTypeOutput(typeReference);
        }

        protected override void SerializeValueInternal(JsonWriter writer, object value, JsonContract valueContract, JsonProperty member, JsonContainerContract containerContract, JsonProperty containerProperty)
        {
            // Cancellation surfaces as OperationCanceledException from whatever value is being
            // written.
            if (WasCancellationRequested())
            {
                throw new OperationCanceledException();
            }

            // These five contract types are dispatched here so the overridden object and list
            // paths run. Other contract types fall back to the base implementation.
            switch (valueContract.ContractType())
            {
                case JsonContractType.Object:
                    SerializeObject(writer, value, (JsonObjectContract)valueContract, member, containerContract, containerProperty);
                    break;
                case JsonContractType.Array:
                    JsonArrayContract arrayContract = (JsonArrayContract)valueContract;
                    // Multidimensional arrays need the Array-based path; other arrays are
                    // enumerated.
                    if (!arrayContract.IsMultidimensionalArray())
                    {
                        SerializeList(writer, (IEnumerable)value, arrayContract, member, containerContract, containerProperty);
                    }
                    else
                    {
                        SerializeMultidimensionalArray(writer, (Array)value, arrayContract, member, containerContract, containerProperty);
                    }
                    break;
                case JsonContractType.Primitive:
                    SerializePrimitive(writer, value, (JsonPrimitiveContract)valueContract, member, containerContract, containerProperty);
                    break;
                case JsonContractType.String:
                    SerializeString(writer, value, (JsonStringContract)valueContract);
                    break;
                case JsonContractType.Dynamic:
                    SerializeDynamic(writer, (IDynamicMetaObjectProvider)value, (JsonDynamicContract)valueContract, member, containerContract, containerProperty);
                    break;
                default:
                    base.SerializeValueInternal(writer, value, valueContract, member, containerContract, containerProperty);
                    break;
            }
        }

        private bool WasCancellationRequested()
        {
            int newTime = Environment.TickCount;
            // The unchecked uint difference survives TickCount wrap-around. For example, with a
            // last check at 100, a time of 140 gives 40 and skips the poll, while 151 gives 51 and
            // polls.
            if (_cancellationRequested != null && unchecked((uint)(newTime - _lastCancellationCheck)) > 50)
            {
                _lastCancellationCheck = newTime;
                return _cancellationRequested.WaitOne(0); // Zero timeout so we return immediately
            }

            return false;
        }
        protected override void SerializeObjectsProperties(JsonWriter writer, object value,
            JsonObjectContract contract, JsonProperty member, int initialDepth)
        {
            if (CheckReachedMaxDepth(writer))
            {
                // Instead of members, a "$HasMembers" name marks an object cut off at the depth
                // limit.
                writer.WritePropertyName("$HasMembers", false);
                return;
            }
            
            var debuggerTypeProxy = GetDebuggerTypeProxy(value, contract, out Type proxyType);

            if (debuggerTypeProxy != null)
            {
                // The proxy's own contract drives serialization, and excludePrivates limits it to
                // members with public getters. The real members are then not serialized.
                var proxyContract = (JsonObjectContract)Serializer.ContractResolver.ResolveContract(proxyType);
                SerializeProperties(writer, debuggerTypeProxy, proxyContract, member, initialDepth, true);
                writer.WritePropertyName("Raw View");
                writer.WriteNull();
                return;
            }

            SerializeProperties(writer, value, contract, member, initialDepth);
        }

        private bool CheckReachedMaxDepth(JsonWriter writer)
        {
            var textWriter = (SolvaVexJsonTextWriter)writer;
            // Requires the SolvaVexJsonTextWriter, whose CurrentDepth counts open objects. With
            // MaxDepth 4, an object at CurrentDepth 3 gets members, while one at 4 gives 5 > 4 and
            // is cut off.
            return (textWriter.CurrentDepth + 1) > Serializer.MaxDepth;
        }

        private object GetDebuggerTypeProxy(object value, JsonObjectContract contract, out Type proxyType)
        {
            // A null proxy type, or a proxy without a matching constructor, means the object is
            // serialized normally.
            proxyType = DebugTypeReflector.GetDebuggerProxyFromAttribute(contract.UnderlyingType);
            if (proxyType != null)
            {
                return CreateDebuggerTypeProxy(value, contract.UnderlyingType, ref proxyType);
            }

            return null;
        }

        protected override void SerializeListInternal(JsonWriter writer, IEnumerable values, JsonArrayContract contract, JsonProperty member,
            object underlyingList, int initialDepth)
        {
            // Only objects raise CurrentDepth, so this check reflects the enclosing object, and an
            // array at the limit writes no items.
            if (CheckReachedMaxDepth(writer))
                return;

            try
            {
                base.SerializeListInternal(writer, values, contract, member, underlyingList, initialDepth);

            }
            catch (Exception exception)
            {
                // Index -1 with a null member describes a failure of the list as a whole. If the
                // Error event handles it, HandleError unwinds the writer back to initialDepth.
                if (IsErrorHandled(underlyingList, contract, -1, null, writer.ContainerPath(), exception))
                {
                    HandleError(writer, initialDepth);
                }
                else throw;
            }
        }
        

        private void SerializeProperties(JsonWriter writer, object value, JsonObjectContract contract, JsonProperty member, int initialDepth,
            bool excludePrivates = false)
        {
            for (int index = 0; index < contract.Properties.Count; index++)
            {
                SolvaVexJsonProperty property = (SolvaVexJsonProperty)contract.Properties[index];
                // Each property has its own try block, so one failing member does not stop its
                // siblings.
                try
                {
                    SerializeProperty(writer, value, contract, member, excludePrivates, property);
                }
                catch (Exception ex)
                {
                    // Rethrown before error handling, so no placeholder is written and the whole
                    // serialization stops.
                    if (ex is SerializationTimedOutException)
                        throw;
                    
                    if (IsErrorHandled(value, contract, property, null, writer.ContainerPath(), ex))
                        HandleError(writer, initialDepth);
                    else
                        throw;
                }
            }
        }

        protected virtual void SerializeProperty(JsonWriter writer, object value, JsonObjectContract contract, JsonProperty member, bool excludePrivates,
            SolvaVexJsonProperty property)
        {
            // Members marked DebuggerBrowsableState.Never are omitted, as a debugger would hide
            // them.
            if (property.BrowsableState == DebuggerBrowsableState.Never)
                return;
            
            if (excludePrivates && !property.HasPublicGetter)
                return;
            if (!CalculatePropertyValues(writer, value, contract, member, property, out JsonContract memberContract, out object memberValue))
                return;
            
            // Checked before the name is written, so a time-out never leaves a property name
            // without a value.
            CheckTimeoutNotReached();
            
            property.WritePropertyName(writer);
            SerializeValue(writer, memberValue, memberContract, property, contract, member);
        }

        private void CheckTimeoutNotReached()
        {
            if (_workTime == null)
            {
                _workTime = new Stopwatch();
                _workTime.Start();
            }

            // With the default 12000 ms, the first property reached 12 seconds after the first
            // property was written throws.
            if (_workTime.Elapsed.TotalMilliseconds >= _timeoutMilliSeconds)
                throw new SerializationTimedOutException();
        }

        protected override void WriteObjectStart(JsonWriter writer, object value, JsonContract contract, JsonProperty member,
            JsonContainerContract collectionContract, JsonProperty containerProperty)
        {
            base.WriteObjectStart(writer, value, contract, member, collectionContract, containerProperty);
            if (contract is SolvaVexJsonObjectContract solvaVexJsonObjectContract)
            {
                WriteToString(writer, value, solvaVexJsonObjectContract);
            }
        }

        private const string ToStringProperty = "$tostring";

        protected virtual void WriteToString(JsonWriter writer, object value,
            SolvaVexJsonObjectContract contract)
        {
            if (value == null)
                return;
            
            writer.WritePropertyName(ToStringProperty, false);
            writer.WriteValue(GetToString(value, contract));
        }

        private static object GetToString(object value, SolvaVexJsonObjectContract contract)
        {
            // Once a ToString read has been skipped, the contract is flagged. Later objects with
            // that contract then get "{Full.Type.Name}" without calling ToString again.
            if (contract.IgnoreToString)
                return "{" + value.GetType().FullName + "}";
            try
            {
                return contract.ToStringValueProvider.GetValue(value);
            }
            catch (Exception e)
            {
                if (e is PropertySkippedException)
                {
                    contract.IgnoreToString = true;
                    return "{" + value.GetType().FullName + "}";
                }

                throw;
            }
        }

        private object CreateDebuggerTypeProxy(object value, Type valueType, ref Type proxyType)
        {
            if (proxyType.IsGenericType)
            {
                // An open generic proxy is closed with the value's type arguments; for a List<int>
                // value, the proxy is closed over int.
                proxyType = proxyType.MakeGenericType(valueType.GetGenericArguments());
            }
            // The constructor must take exactly the value's type; without one, no proxy is used.
            var constructor = proxyType.GetConstructor(new[] {valueType});
            if (constructor == null)
                return null;
            var ctor = JsonTypeReflector.ReflectionDelegateFactory.CreateMethodCall<object>(constructor);
            return ctor(null, new object[] {value});
        }
    }
}
