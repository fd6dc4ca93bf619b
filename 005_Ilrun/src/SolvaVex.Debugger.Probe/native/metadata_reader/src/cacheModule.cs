/*
 * Per-module cache layered over a MetadataOnlyModule. Type definitions and non-generic method
 * definitions are built once per token and reused. Type references resolved through this module
 * are memoized under the reference token. The module owning the resolved type records each such
 * reference so it can later invalidate it. Generic instantiations that depend on the module are
 * collected and can be handed off in one step. The two lists are guarded by m_lock, while
 * ResolveTypeRef locks the type cache's SyncRoot.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection.Adds;
using Microsoft.MetadataReader;
using System.Reflection.Adds.BaseTypes;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Collections.Generic;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    internal class ModuleEntry
    {
        private MetadataOnlyModule m_resolver;
        /// <summary>
        /// Guards m_referencesToModule and m_dependentGenericInstantiations.
        /// </summary>
        private object m_lock = new object();
        private Dictionary<Token, CachedTypeDef> m_typeCache = new Dictionary<Token, CachedTypeDef>();
        private Dictionary<Token, CachedMethod> m_methodCache = new Dictionary<Token, CachedMethod>();
        /// <summary>
        /// Type references, usually from other modules, whose resolution ended in this module;
        /// InvalidateCachedTypeRefs walks them.
        /// </summary>
        private List<CachedTypeRef> m_referencesToModule = new List<CachedTypeRef>();
        private List<GenericInstantiation> m_dependentGenericInstantiations = new List<GenericInstantiation>();

        internal ModuleEntry(MetadataOnlyModule resolver)
        {
            this.m_resolver = resolver;
        }

        internal MetadataOnlyModule Module
        {
            get
            {
                return m_resolver;
            }
        }

        internal CachedTypeDef ResolveTypeDef(Token tokenTypeDef)
        {
            // Creates the CachedTypeDef on the first request for a token and returns the same
            // instance afterwards.
            return Util.LookupAndAdd<Token, CachedTypeDef>(this.m_typeCache, tokenTypeDef, (key) => new CachedTypeDef(this.m_resolver, this, key));
        }

        internal CachedTypeRef ResolveTypeRef(Token tokenTypeRef)
        {
            // Type reference wrappers are not cached; each call builds a new one.
            return new CachedTypeRef(tokenTypeRef, this);
        }

        internal CachedTypeDef ResolveTypeRef(CachedTypeRef typeRef)
        {
            CachedTypeDef resolvedType;

            // Lookup and insert happen under one lock so two threads cannot both add the same
            // token, which would make Add throw; definition and reference tokens share this
            // dictionary.
            lock(((System.Collections.ICollection)this.m_typeCache).SyncRoot)
            {
                if (!this.m_typeCache.TryGetValue(typeRef.TypeRefToken, out resolvedType))
                {
                    resolvedType = (CachedTypeDef)typeRef.BaseGetResolvedType();                    
                    // Registers the reference with the module that owns the resolved type, so
                    // invalidating that module reaches this reference.
                    resolvedType.CachedModule.OnReferenceResolvedToModule(typeRef);
                    this.m_typeCache.Add(typeRef.TypeRefToken, resolvedType);
                        
                }
            }
                        
            return resolvedType;
        }

        internal CachedMethod ResolveMethodDef(Token methodDef, Type[] typeArgs, Type[] methodArgs)
        {
            // Only plain method definitions are cached; any type or method arguments produce a
            // fresh CachedMethod each call.
            if (Util.IsNullOrEmpty(typeArgs) && Util.IsNullOrEmpty(methodArgs))
            {
                return Util.LookupAndAdd<Token, CachedMethod>(this.m_methodCache, methodDef, (key) => new CachedMethod(this.m_resolver, key, null, null));
            }

            return new CachedMethod(this.m_resolver, methodDef, typeArgs, methodArgs);
        }

        internal void OnReferenceResolvedToModule(CachedTypeRef referencingTypeRef)
        {
            lock(this.m_lock)
            {
                this.m_referencesToModule.Add(referencingTypeRef);
            }
        }

        internal void OnNewDependentGenericInstantiation(GenericInstantiation instantiation)
        {
            lock (this.m_lock)
            {
                this.m_dependentGenericInstantiations.Add(instantiation);
            }
        }

        /// <summary>
        /// Tells every recorded reference to drop its cached result, then forgets them until they
        /// are resolved again.
        /// </summary>
        internal void InvalidateCachedTypeRefs()
        {
            lock(this.m_lock)
            {
                foreach (var typeRef in this.m_referencesToModule)
                {
                    typeRef.InvalidateCache();
                }

                this.m_referencesToModule.Clear();
            }
        }

        /// <summary>
        /// Hands the collected list to the caller and leaves the field null; the swap happens under
        /// m_lock so it cannot interleave with an add.
        /// </summary>
        internal List<GenericInstantiation> DetachDependentGenericInstantiationList()
        {
            lock(this.m_lock)
            {
                var instantiationList = this.m_dependentGenericInstantiations;
                this.m_dependentGenericInstantiations = null;
                return instantiationList;
            }
        }

    }
}
