using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Debugger.Metadata;
using MetaData = Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    //This class represents a virtual function binding from a located method on a given base type to a matching implementation on
    //a derived type.  This is the logic used by CLR virtual dispatch and slot hiding.
    class VirtualDispatchResult
    {
        /// <summary>
        /// The method found for the target type; a lookup that hits the cache hands it back as is.
        /// </summary>
        MethodInfo m_result;
        List<MetaData.MethodInfo> m_newSlotMethodsThatHideBaseMethod;

        internal VirtualDispatchResult(MethodInfo result, List<MethodInfo> newSlotsThatHideBaseMethod)
        {
            m_result = result;
            m_newSlotMethodsThatHideBaseMethod = newSlotsThatHideBaseMethod;
        }

        internal MethodInfo Result
        {
            get { return m_result; }
        }

        internal List<MethodInfo> NewSlotsThatHideBaseMethod
        {
            get { return m_newSlotMethodsThatHideBaseMethod; }
        }
    }

	//This class represents a cache for virtual dispatches of the form type.GetMethod(methodInfo) for which we know that type inherits methodInfo.DeclaringType.  
	//This class is also used for caching interface dispatch.
    class VirtualDispatchCache
    {
        /// <summary>
        /// Keyed first by the derived type, then by the base method looked up on it.
        /// </summary>
        Dictionary<MetaData.Type, Dictionary<MetaData.MethodInfo, VirtualDispatchResult>> m_cache;
        private readonly object m_lock=new Object();

        internal VirtualDispatchCache()
        {
            m_cache = new Dictionary<MetaData.Type, Dictionary<MetaData.MethodInfo, VirtualDispatchResult>>();
        }

		//Looks up targetType as the key in the cache.  If found, returns the value on baseMethod, returning a new list of MethodInfos containing all of the new slots
		//that hid the source method found by resolving baseMethod as the new result list.
        internal MethodInfo ResolveVirtualFromCache(MetaData.Type targetType, MethodInfo baseMethod, List<MethodInfo> newSlotsThatHideBaseMethod)
        {
            // One lock covers both levels, so a lookup never sees either dictionary while an add
            // is changing it.
            lock (m_lock)
            {
                Dictionary<MetaData.MethodInfo, VirtualDispatchResult> derivedTypeCache;
                if (!m_cache.TryGetValue(targetType, out derivedTypeCache))
                    return null;

                VirtualDispatchResult result;
                if (!derivedTypeCache.TryGetValue(baseMethod, out result))
                    return null;
                // Appends rather than replaces, so anything already in the caller's list stays in
                // front; the caller must pass a non-null list.
                newSlotsThatHideBaseMethod.AddRange(result.NewSlotsThatHideBaseMethod);
                return result.Result;
            }
        }

		//Adds a resul to the dispatch cache.
        internal void AddResultToCache(MetaData.Type targetType, MetaData.MethodInfo baseMethod, MethodInfo result, List<MethodInfo> newSlotsThatHideBaseMethod)
        {
            lock (m_lock)
            {
                Dictionary<MetaData.MethodInfo, VirtualDispatchResult> derivedTypeCache;
                if (!m_cache.TryGetValue(targetType, out derivedTypeCache))
                {
                    derivedTypeCache = new Dictionary<MetaData.MethodInfo, VirtualDispatchResult>();
                    m_cache.Add(targetType, derivedTypeCache);
                }

                // The first result stored for a type and method pair wins; later adds for the same
                // pair are ignored.
                if (!derivedTypeCache.ContainsKey(baseMethod))
                    derivedTypeCache[baseMethod] = new VirtualDispatchResult(result, newSlotsThatHideBaseMethod);
            }
        }

        internal void Clear()
        {
            m_cache.Clear();
        }
    }
}
