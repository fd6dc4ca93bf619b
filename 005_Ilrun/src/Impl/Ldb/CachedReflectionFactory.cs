using System;
using System.Collections.Generic;
using MetaData=Microsoft.VisualStudio.Debugger.Metadata;
using Microsoft.MetadataReader;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;


namespace Ilrun
{
	internal class CachedReflectionFactory : DefaultFactory
	{
		public CachedReflectionFactory()
		{
		}

		internal void RemoveModuleFromCache(MetaData.Module m)
		{
			MetadataOnlyModule mm = m as MetadataOnlyModule;
			// A module that was never cached gives null here, and nothing is flushed.
			ModuleEntry me = Util.Remove(m_moduleCache, mm);
			if (me != null)
			{
				// Flush the typeRef caches on this module entry.
				me.InvalidateCachedTypeRefs();

				// Flush our generic instantation list
				List<GenericInstantiation> deps = me.DetachDependentGenericInstantiationList();
				// Skips taking the generic cache lock when no instantiation depends on this
				// module.
				if (deps.Count > 0)
				{
					lock (m_genericCacheLock)
					{
						foreach (GenericInstantiation gi in deps)
						{
							m_genericInstantiationCache.Remove(gi);
						}
					}
				}
			}
		}

		public override MetadataOnlyCommonType CreateSimpleType(MetadataOnlyModule scope, Token tokenTypeDef)
		{
			return GetModuleEntry(scope).ResolveTypeDef(tokenTypeDef);
		}

		public override MetadataOnlyCommonType CreateGenericType(MetadataOnlyModule scope, Token tokenTypeDef, MetaData.Type[] typeArgs)
		{
			// The challenge we face here is deduping type instantiations without actually
			// resolving typerefs (which can cause module loads and perfomance loss). So
			// what we do here is filter the type args to only resolve type refs that have
			// already been resolved.
			int i = 0;
			// Every slot gets filled, because any argument with open generic parameters returns
			// early.
			MetaData.Type[] filteredTypeArgs = new MetaData.Type[typeArgs.Length];
			foreach (MetaData.Type rawTypeArg in typeArgs)
			{
				// If it's not resolved, fallback to base creation.
				if (rawTypeArg.ContainsGenericParameters)
					return base.CreateGenericType(scope, tokenTypeDef, typeArgs);

				// filter down to resolved types
				filteredTypeArgs[i++] = ResolveType(rawTypeArg);
			}

			// Next, lookup the typedef.
			ModuleEntry me = GetModuleEntry(scope);
			CachedTypeDef ctd = me.ResolveTypeDef(tokenTypeDef);
			// Now we can combine the two to search the generic instantiation cache.
			GenericInstantiation gi = new GenericInstantiation(ctd, filteredTypeArgs);

			CachedTypeDef newMe;
			bool createdNewInstantiation = false;
			// Search/add
			lock (m_genericCacheLock)
			{
				// The check and the add share one lock, so two threads creating the same
				// instantiation both get the same CachedTypeDef.
				if (!m_genericInstantiationCache.TryGetValue(gi, out newMe))
				{
					newMe = new CachedTypeDef(scope, me, tokenTypeDef, filteredTypeArgs);
					m_genericInstantiationCache.Add(gi, newMe);
					createdNewInstantiation = true;
				}
			}

			// Setup invalidation (outside lock to avoid deadlocks)
			if (createdNewInstantiation)
			{
				// Registers the instantiation with every module its arguments come from, so
				// removing any of those modules drops it from the cache.
				List<MetaData.Module> dependentModules = new List<MetaData.Module>();				
				FillModuleDependencyList(newMe, dependentModules);
				foreach (MetaData.Module m in dependentModules)
				{
					me = GetModuleEntry((MetadataOnlyModule)m);
					me.OnNewDependentGenericInstantiation(gi);
				}
			}
			return newMe;			
		}

		public override MetaData.Type CreateTypeRef(MetadataOnlyModule scope, Token tokenTypeRef)
		{
			return GetModuleEntry(scope).ResolveTypeRef(tokenTypeRef);
		}

		public override MetaData.MethodBase CreateMethodOrConstructor(MetadataOnlyModule resolver, Token methodDef, MetaData.Type[] typeArgs, MetaData.Type[] methodArgs)
		{
			ModuleEntry me = GetModuleEntry(resolver);
			CachedMethod retval = me.ResolveMethodDef(methodDef, typeArgs, methodArgs);
			// ResolveMethodDef yields a method even for .ctor and .cctor, so those are wrapped as
			// constructors.
			if (IsRawConstructor(retval))
				return new MetadataOnlyConstructorInfo(retval);
			else
				return retval;
		}

		public override MetadataOnlyCommonType CreateVectorType(MetadataOnlyCommonType elementType)
		{
			return new VectorType(elementType);
		}

		public override bool AreModulesEqual(MetadataOnlyModule module1, MetadataOnlyModule module2)
		{
			// Plain reference equality is used only when both are manifest modules; any other
			// module goes through the base comparison.
			if (module1.Assembly.ManifestModule != module1 ||
				module2.Assembly.ManifestModule != module2)
			{
				return base.AreModulesEqual(module1, module2);
			}
			else
			{
				return (module1 == module2);
			}
		}

		public override bool TryCreateMethodBody(MetadataOnlyMethodInfo method, ref MetaData.MethodBody body)
		{
			// Only an instantiated generic method, or a method on an instantiated generic type,
			// gets a cached body; open definitions fall through to false.
			if (method.IsGenericMethod &&
				!method.IsGenericMethodDefinition)
			{
				CachedMethodBody cm;
				if (CachedMethodBody.TryCreate(method, out cm))
				{
					body = cm;
					return true;
				}
			}
			MetaData.Type type = method.DeclaringType;
			if (type == null)
				return false;
			if (type.IsGenericType &&
				!type.IsGenericTypeDefinition)
			{
				CachedMethodBody cm;
				if (CachedMethodBody.TryCreate(method, out cm))
				{
					body = cm;
					return true;
				}
				
			}

			return false;
		}

		// -------------------------------
		// caching code below here
		// -------------------------------
		Dictionary<MetadataOnlyModule, ModuleEntry> m_moduleCache = new Dictionary<MetadataOnlyModule, ModuleEntry>();
		private object m_genericCacheLock = new Object();
		Dictionary<GenericInstantiation, CachedTypeDef> m_genericInstantiationCache = new Dictionary<GenericInstantiation, CachedTypeDef>();

		private ModuleEntry GetModuleEntry(MetadataOnlyModule scope)
		{
			// Creates the module entry on first use, under the dictionary's lock.
			return Util.LookupAndAdd(m_moduleCache, scope,
				delegate(MetadataOnlyModule key)
				{
					return new ModuleEntry(key);
				});
		}

		/// <summary>
		/// Rebuilds arrays, pointers and byrefs around the resolved element type; for example, a
		/// byref to a rank-2 array of a proxy becomes a byref to a rank-2 array of the resolved
		/// type.
		/// </summary>
		private static MetaData.Type ResolveType(MetaData.Type type)
		{
			if (type.HasElementType)
			{
				// First get the element type....
				MetaData.Type et = type.GetElementType();
				// now resolve it
				et = ResolveType(et);
				// now reconstruct based upon the type of elementtype that it was
				if (type.IsArray)
				{
					// A vector has to stay a vector: MakeArrayType(1) would build a rank-1
					// multidimensional array, which is a different type.
					if (type is MetadataOnlyVectorType)
						return et.MakeArrayType();
					return et.MakeArrayType(type.GetArrayRank());
				}
				if (type.IsPointer)
					return et.MakePointerType();
				return et.MakeByRefType();
			}

			// Loops because a proxy may resolve to another proxy.
			while (type is TypeProxy)
				type = ((TypeProxy) type).GetResolvedType();

			return type;
		}

		private static void FillModuleDependencyList(MetaData.Type type, List<MetaData.Module> moduleList)
		{
			// Only the innermost element type's module is recorded, plus the modules of its
			// generic arguments, recursively; duplicates are skipped.
			while (type.HasElementType)
				type = type.GetElementType();

			if (! moduleList.Contains(type.Module))
				moduleList.Add(type.Module);
			
			if (type.IsGenericType)
			{
				foreach (MetaData.Type t in type.GetGenericArguments())
				{
					FillModuleDependencyList(t, moduleList);
				}
			}
		}

		/// <summary>
		/// A name alone is not enough; the method must also carry RTSpecialName.
		/// </summary>
		private static bool IsRawConstructor(MetaData.MethodInfo m)
		{
			// Check that we are a runtime ctor...
			if ((m.Attributes & System.Reflection.MethodAttributes.RTSpecialName) == 0)
				return false;

			// Check the name for an ordinary ctor...
			string name = m.Name;
			if (name.Equals(System.Reflection.ConstructorInfo.ConstructorName, StringComparison.Ordinal))
				return true; // definition is a ctor

			// Also need to check for cctor...
			if (name.Equals(System.Reflection.ConstructorInfo.TypeConstructorName, StringComparison.Ordinal))
				return true; // definition is a type ctor
			
			return false;
		}
    }
}
