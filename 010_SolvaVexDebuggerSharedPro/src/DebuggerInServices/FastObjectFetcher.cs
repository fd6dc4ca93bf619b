/*
 * Turns debugger values into fuller object graphs by building serialization requests and sending
 * them to a JSON serialization engine tied to one semantic position. Serialized results are cached
 * per request, so a repeated request is answered without serializing again. The fetch method
 * passes through values it cannot serialize, serializes stale values that have lazy-load members
 * one at a time, and serializes all other cache misses in one batch at the end. Because of this,
 * the results list is not in the same order as the input.
 */
using System.Collections.Generic;
using DebuggerShared;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.WatchTree.UI;
using SolvaVex.Infrastructure.DataValues;
using SolvaVex.Infrastructure.ExtensionMethods;
using SolvaVex.Infrastructure.Roslyn;
using SolvaVex.DebuggerSharedPro.ExtensionMethods.Helpers.JsonSerializedDebugValues;

namespace SolvaVex.DebuggerSharedPro.Visualizer.WatchTree.UI
{
    public class FastObjectFetcher
    {
        private readonly SemanticPosition _semanticPosition;

        /// <summary>
        /// Keyed by request and filled only by Serialize. Entries stay until ClearCache is called.
        /// </summary>
        readonly Dictionary<SerializeValueRequest, DebugValue> _cachedValues =
            new Dictionary<SerializeValueRequest, DebugValue>();

        public FastObjectFetcher(SemanticPosition semanticPosition)
        {
            this._semanticPosition = semanticPosition;
        }

        public bool FetchObjectGraphViaSerialization(IEnumerable<IDataValue> originalValues,
            int objectGraphDepth, out List<IDataValue> results, LuceneIndexer indexer = null,
            bool serializeOnlyFeildsAndProps = false)
        {
            results = new List<IDataValue>();

            var serializationRequests = new List<SerializeValueRequest>();
            // Combined with &= so that a single failed stale serialization makes the whole fetch
            // return false.
            var isStaleSerializationSuccessful = true;

            foreach (var value in originalValues)
            {
                var debugValue = value as DebugValue;
                if (debugValue == null)
                {
                    results.Add(value);
                    continue;
                }

                var request = new SerializeValueRequest(
                    debugValue.GetHirarchyOfNameAndTypeInValue().GetProxtWithCastedCollection(), debugValue.InternalName,
                    objectGraphDepth, debugValue.DisplayName);


                // A stale value skips the cache lookup. If it has lazy-load members it is
                // serialized at once as its own one-item batch, and otherwise it is returned
                // unchanged.
                if (debugValue.IsStale)
                {
                    if (debugValue.HasLazyLoadMembers)
                    {
                        isStaleSerializationSuccessful &= Serialize(new List<SerializeValueRequest>() { request }, results, indexer,  false);
                        continue;
                    }

                    results.Add(debugValue);
                    continue;
                }

                DebugValue cachedValue;
                if (_cachedValues.TryGetValue(request, out cachedValue))
                {
                    results.Add(cachedValue);
                }
                else
                {
                    serializationRequests.Add(request);
                }
            }

            // Cache misses are added after everything gathered in the loop. The method returns
            // true only if both this batch and every stale serialization succeeded. Items that did
            // succeed stay in results even when it returns false.
            return Serialize(serializationRequests, results, indexer, serializeOnlyFeildsAndProps) && isStaleSerializationSuccessful;
        }

        public void IndexObjectFeildsAndAutoProps(DebugValue originalValue, LuceneIndexer indexer, int timeout, bool serializeOnlyFeildsAndProps)
        {
            // Uses a fixed graph depth of 3. The result is neither cached nor returned.
            var request = new SerializeValueRequest(
                   originalValue.GetHirarchyOfNameAndTypeInValue().GetProxtWithCastedCollection(), originalValue.InternalName,
                   3, originalValue.DisplayName);

            var jsonSerializationEngine = new JsonSerializationEngine(_semanticPosition);

            jsonSerializationEngine.SerializeAndDeserializeForLameSearch(request, indexer, timeout, serializeOnlyFeildsAndProps);
        }

        private bool Serialize(List<SerializeValueRequest> requests, List<IDataValue> results, LuceneIndexer indexer = null,
            bool serializeOnlyFeildsAndProps = false)
        {
            // An empty batch counts as success and never creates an engine.
            if(requests.IsEmpty())
                return true;

            var jsonSerializationEngine = new JsonSerializationEngine(_semanticPosition);
            var isSerializationSuccessful = false;

            List<DebugValue> deserializedResults;
            if (jsonSerializationEngine.SerializeAndDeserialize(requests, out deserializedResults, indexer, serializeOnlyFeildsAndProps))
            {
                for (var i = 0; i < deserializedResults.Count; i++)
                {
                    results.Add(deserializedResults[i]);
                    if (!serializeOnlyFeildsAndProps)
                    {
                        // Assumes deserialized results line up one-to-one with requests by index.
                        // Results limited to fields and properties are not cached, so a later full
                        // request cannot receive them.
                        _cachedValues[requests[i]] = deserializedResults[i];
                    }
                }

                isSerializationSuccessful = true;
            }

            return isSerializationSuccessful;
        }

        public bool CanSerializeFromCurrentProcess()
        {
            return DebuggerShimLoader.CanLoadShim();
        }

        internal void ClearCache()
        {
            _cachedValues.Clear();
        }
    }
}
