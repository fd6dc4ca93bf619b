using System;
using System.Collections.Generic;
using Microsoft.MetadataReader;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Diagnostics;
using System.Reflection.Adds;

namespace Ilrun
{
    internal class VirtualDispatchResolver2 : IVirtualDispatchResolver
    {
        private VirtualDispatchCache m_cache;

        internal VirtualDispatchResolver2()
        {
            m_cache = new VirtualDispatchCache();
        }

        #region IVirtualDispatchResolver Members

        public MethodInfo ResolveVirtual(Slot slotThis, MethodInfo method)
        {
            // Only resolve virtual calls
            if (!method.IsVirtual)
            {
                return method;
            }
            // Nothing to resolve if it's null
            if (slotThis.IsNull())
            {
                return method;
            }
            // Don't resolve COM objects
            if (slotThis.IsComObject)
            {
                return method;
            }

            Microsoft.VisualStudio.Debugger.Metadata.Type slotType = slotThis.GetTypeX();
            // A by-ref receiver is resolved by its element type.
            if (slotType.IsByRef)
            {
                slotType = slotType.GetElementType();
            }

            // Transparent proxy require special handling
            if (slotThis.Host.IsTransparentProxy(slotType))
            {
                throw new UnableToDecodeTransparentProxyException();
            }

            // A hooked interface method for this runtime version wins before the delegate,
            // assignability and equality checks are made.
            RuntimeAddedMethodInfo method2 = GetVersion(slotThis.Host).GetHookedInterfaceMethod(method, slotType);
            if (null != method2)
            {
                return method2;
            }

            // Delegate handlers need to return the actual MethodInfo
            if (Utility.IsDelegate(((MemberInfo)method).DeclaringType))
            {
                return method;
            }

            // Virtual call targets must inherit from declaring type
            if (!((MemberInfo)method).DeclaringType.IsAssignableFrom(slotType))
            {
                throw new InterpreterExecutionException();
            }

            // Shortcut when dispatch is not necessary
            if (slotType.Equals(((MemberInfo)method).DeclaringType))
            {
                return method;
            }

            // Under native compilation an array receiver is looked up as the SystemArray known
            // type made generic over the element type. For example, an int[] receiver is searched
            // as that type instantiated with int.
            if (slotType.IsArray && slotThis.Host.IsClrNativeCompilation())
            {
                Microsoft.VisualStudio.Debugger.Metadata.Type[] args = { slotType.GetElementType() };
                slotType = slotThis.Host.TypeUniverse.GetKnownType(KnownType.SystemArray).MakeGenericType(args);
            }

            // The search runs on the open generic definition, and baseMethod is stripped to match,
            // so both sides are compared in terms of the definition's own generic parameters.
            Microsoft.VisualStudio.Debugger.Metadata.Type findMethodFrom = slotType;
            if (findMethodFrom.IsGenericType)
            {
                findMethodFrom = findMethodFrom.GetGenericTypeDefinition();
            }

            MethodInfo baseMethod = method;
            Microsoft.VisualStudio.Debugger.Metadata.Type[] genericArgsForBaseMethod = null;

            if (baseMethod.IsGenericMethod||((MemberInfo)baseMethod).DeclaringType.IsGenericType)
            {
                baseMethod = StripGenericTypeInstantiations(slotType, method, out genericArgsForBaseMethod);
            }

            // A fresh hiding list is used for each resolution, and the recursion fills it.
            MethodInfo resolvedMethod = ResolveVirtualWorker(
                findMethodFrom,
                baseMethod,
                new List<MethodInfo>()
                );

            // Resolution worked on open definitions. When the resolved method's declaring type is
            // still open, it is closed again with the arguments that slotType gives that declaring
            // type, found by walking slotType's bases or interfaces.
            if (((MemberInfo)resolvedMethod).DeclaringType.ContainsGenericParameters)
            {
                Microsoft.VisualStudio.Debugger.Metadata.Type instType = GetInstantiatedResolvedMethodType(slotType, ((MemberInfo)resolvedMethod).DeclaringType);
                resolvedMethod = (MethodInfo)(MemberInfo)LmrServices.ReInstantiateMethod(resolvedMethod, instType.GetGenericArguments(), null);
            }

            // Method-level generic arguments come from the call itself. For example, a call to
            // M<string> that resolves to an override M<T> is instantiated with string.
            if (((MethodBase)resolvedMethod).ContainsGenericParameters)
            {
                resolvedMethod = resolvedMethod.MakeGenericMethod(((MethodBase)method).GetGenericArguments());
            }

            return resolvedMethod;
        }

        public void ClearDispatchCache()
        {
            m_cache.Clear();
        }

        #endregion

        /// <summary>
        /// Identify the instantiated type of the resolved method.
        /// This is used to instantiate the generic type parameters in case the method is located via a direct or indirect generic baseType.
        /// 
        /// Example:
        /// C : IList<int>
        /// targetType is C
        /// baseType is IList<int>
        /// resolvedMethod is ICollection<int>.Add, which is a superinterface of IList<int> and corresponds to type param T being instantiated with int
        /// genericArgsForAddMethod contains associated generic args [0] int
        /// In this case, this method would figure out that IList<int> is the instantiated type we're looking for, and the recursion back at the call site would 
        /// properly instantiate the resolved method to be a call to ICollection<int>.Add.
        /// </summary>
        private static Microsoft.VisualStudio.Debugger.Metadata.Type GetInstantiatedResolvedMethodType(Microsoft.VisualStudio.Debugger.Metadata.Type targetType, Microsoft.VisualStudio.Debugger.Metadata.Type baseType)
        {
            // Each raw base or raw interface is instantiated with targetType's arguments. The one
            // whose raw form equals baseType is returned. No match returns null, and more than one
            // match throws.
            Microsoft.VisualStudio.Debugger.Metadata.Type rawBaseType = GenericHelper.GetRawType(targetType);
            Microsoft.VisualStudio.Debugger.Metadata.Type instantiatedType = null;
            if (baseType.IsInterface)
            {
                foreach (Microsoft.VisualStudio.Debugger.Metadata.Type rawInterface in rawBaseType.GetInterfaces())
                {
                    Microsoft.VisualStudio.Debugger.Metadata.Type instInterface = GenericHelper.InstantiateGenericTypeArguments(targetType, rawInterface);
                    if (rawInterface.Equals(baseType))
                    {
                        if (null == instantiatedType)
                        {
                            instantiatedType = instInterface;
                        }
                        else
                        {
                            throw new InterpreterExecutionException("Resolved type ambiguous");
                        }
                    }
                }
            }
            else
            {
                for (Microsoft.VisualStudio.Debugger.Metadata.Type t = rawBaseType; null != t; t = t.BaseType)
                {
                    Microsoft.VisualStudio.Debugger.Metadata.Type instType = GenericHelper.InstantiateGenericTypeArguments(targetType, t);
                    if (t.Equals(baseType))
                    {
                        if (null == instantiatedType)
                        {
                            instantiatedType = instType;
                        }
                        else
                        {
                            // Ambiguous
                            throw new InterpreterExecutionException("Resolved type ambiguous");
                        }
                    }
                }
            }

            return instantiatedType;
        }

        /// <summary>
        /// Given the base's instantiated type, we attempt to locate a superinterface in the targetType's superinterface hierarchy that
        /// is generic-instantiation-equivalent to the instantiated interface, but whose generic parameters are not types in our domain. We record
        /// the generic arguments of the superinterface in the event we need to instantiate the resolved method. The generic arguments will act
        /// as an instantiation of the generic parameters of the resolved method.
        /// 
        /// Example:
        /// C : IList<int>
        /// targetType is C
        /// baseType is IList<int>
        /// 
        /// On return, results = { IList<T>, ICollection<T>, IEnumerable<T> }
        /// genericArgList contains the generic args for every type in results (trivially, { T }, { T }, and { T }) respectively
        /// </summary>
        private static void StripGenericTypeInstantiationsHelper(
            Microsoft.VisualStudio.Debugger.Metadata.Type type,
            Microsoft.VisualStudio.Debugger.Metadata.Type baseType,
            Microsoft.VisualStudio.Debugger.Metadata.Type instantiatedOrigType,
            List<Microsoft.VisualStudio.Debugger.Metadata.Type> results,
            List<Microsoft.VisualStudio.Debugger.Metadata.Type[]> genericArgList
            )
        {
            Microsoft.VisualStudio.Debugger.Metadata.Type rawBaseType;

            // When the arities agree, baseType's definition is closed again over
            // instantiatedOrigType's arguments. Otherwise baseType is compared as it is. For
            // example, with Dictionary<string,int> and IDictionary<string,int> the result is
            // IDictionary<string,int>.
            if (baseType.GetGenericArguments().Length == instantiatedOrigType.GetGenericArguments().Length)
            {
                rawBaseType = baseType.GetGenericTypeDefinition().MakeGenericType(instantiatedOrigType.GetGenericArguments());
            }
            else
            {
                rawBaseType = baseType;
            }

            if (baseType.IsInterface)
            {
                // Each raw interface is instantiated against instantiatedOrigType before it is
                // compared. The matching raw interface and its instantiated arguments are added at
                // the same index in results and genericArgList.
                foreach (Microsoft.VisualStudio.Debugger.Metadata.Type rawInterface in type.GetInterfaces())
                {
                    Microsoft.VisualStudio.Debugger.Metadata.Type instInterface = GenericHelper.InstantiateGenericTypeArguments(instantiatedOrigType, rawInterface);
                    if (instInterface.Equals(rawBaseType))
                    {
                        genericArgList.Add(instInterface.GetGenericArguments());
                        results.Add(rawInterface);
                    }
                }
            }
            else
            {
                for (Microsoft.VisualStudio.Debugger.Metadata.Type t = type; null != t; t = t.BaseType)
                {
                    Microsoft.VisualStudio.Debugger.Metadata.Type instType = GenericHelper.InstantiateGenericTypeArguments(instantiatedOrigType, t);
                    if (instType.Equals(rawBaseType))
                    {
                        genericArgList.Add(instType.GetGenericArguments());
                        results.Add(t);
                    }
                }
            }
        }

        /// <summary>
        /// First does a pass to strip out the instantiation of any generic parameters that are from our domain. This will substitute
        /// the instantiated version of a generic parameter for the defining version of the generic parameter. It then finds an instantiation
        /// of it within the type heirarchy of "type" that is strippable, then applies that known instantiation to the stripped "type". 
        /// Note these classes will not be available by reflectable metadata, because there are generic parameter types involved.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="method"></param>
        /// <param name="genericArgsForRawMethod"></param>
        /// <returns></returns>
        private static MethodInfo StripGenericTypeInstantiations(
            Microsoft.VisualStudio.Debugger.Metadata.Type type,
            MethodInfo method,
            out Microsoft.VisualStudio.Debugger.Metadata.Type[] genericArgsForRawMethod
            )
        {
            // A non-generic or already open type has nothing to strip at type level. A generic
            // method is still reduced to its definition so that signatures are compared open.
            if (!type.IsGenericType || type.IsGenericTypeDefinition)
            {
                genericArgsForRawMethod = null;
                if (((MethodBase)method).IsGenericMethod)
                {
                    return method.GetGenericMethodDefinition();
                }
                else
                {
                    return method;
                }
            }

            Microsoft.VisualStudio.Debugger.Metadata.Type rawType = type.GetGenericTypeDefinition();
            List<Microsoft.VisualStudio.Debugger.Metadata.Type> resultTypes = new List<Microsoft.VisualStudio.Debugger.Metadata.Type>();
            List<Microsoft.VisualStudio.Debugger.Metadata.Type[]> genericArgsList = new List<Microsoft.VisualStudio.Debugger.Metadata.Type[]>();
            StripGenericTypeInstantiationsHelper(rawType, ((MemberInfo)method).DeclaringType, type, resultTypes, genericArgsList);

            // Exactly one match is expected. The assert only fires in debug builds. Any other
            // count, zero or several, takes the throwing branch below.
            Debug.Assert(1 >= resultTypes.Count);

            if (1 == resultTypes.Count)
            {
                // We know the instantiation of the unstrippable generic arguments
                genericArgsForRawMethod = genericArgsList[0];
                // We know the strippable generic arguments
                return (MethodInfo)(MemberInfo)LmrServices.ReInstantiateMethod(method, resultTypes[0].GetGenericArguments(), null);
            }
            else
            {
                // 0 == resultTypes.Count
                throw new InterpreterExecutionException("Generic stripping ambiguous");
            }
        }

        /// <summary>
        /// The recursion reaches the declaring type first and then unwinds toward targetType, so
        /// each more derived level gets the last chance to override. Reaching a type with no base
        /// before the declaring type throws. The declaring-type check comes first so a call made on
        /// the root type itself still resolves.
        /// </summary>
        private MethodInfo ResolveVirtualWorker(
            Microsoft.VisualStudio.Debugger.Metadata.Type targetType,
            MethodInfo baseMethod,
            List<MethodInfo> newSlotMethodsThatHideBaseMethod
            )
        {
            // Check for the virtual call's target type is the base type
            if (((MemberInfo)baseMethod).DeclaringType.Equals(targetType))
            {
                return baseMethod;
            }

            if (null == targetType.BaseType)
            {
                throw new InterpreterExecutionException("Cannot find virtual method implementation");
            }

            // The hiding list is passed because the outcome at a level depends on which newslot
            // methods were met above it.
            MethodInfo result = ResolveVirtualFromCache(targetType, baseMethod, newSlotMethodsThatHideBaseMethod);
            if (null != result)
            {
                return result;
            }

            // For interface methods, an implementation declared directly at this level is taken
            // before the base chain is walked.
            if (((MemberInfo)baseMethod).DeclaringType.IsInterface)
            {
                // Does targetType directly implement an interface that would dispatch this base method
                MethodInfo interfaceImplementationMethod = GetInterfaceImplementationOnType(
                    targetType,
                    baseMethod
                    );
                if (interfaceImplementationMethod != null)
                {
                    AddResultToCache(targetType, baseMethod, interfaceImplementationMethod, newSlotMethodsThatHideBaseMethod);
                    return interfaceImplementationMethod;
                }
            }

            // Recurse up the derivation chain
            MethodInfo resultFromBase = ResolveVirtualWorker(
                targetType.BaseType,
                baseMethod,
                newSlotMethodsThatHideBaseMethod
                );

            // If the virtual base method is no longer accessible or is final,
            // there's no way to dispatch from this level or lower on the chain
            if (AccessCheck.IsMethodVisibleTo(targetType, resultFromBase)
                && !((MethodBase)resultFromBase).IsFinal)
            {
                MethodInfo methodAtThisLevel = FindMatchingMethod(targetType, resultFromBase);
                if (null != methodAtThisLevel && methodAtThisLevel.IsVirtual)
                {
                    // A newslot method does not override the inherited one. It goes onto the
                    // shared hiding list and is not taken as the result here. The recursion
                    // returns base levels first, so derived levels see every newslot method
                    // declared above them.
                    methodAtThisLevel = ProcessNewSlotAttribute(methodAtThisLevel, newSlotMethodsThatHideBaseMethod);
                    if (null != methodAtThisLevel)
                    {
                        // Check for new-slot hiding

                        foreach (MethodInfo newSlotMethodsThatHideBaseMethodItem in newSlotMethodsThatHideBaseMethod)
                        {
                            if (AccessCheck.IsMethodVisibleTo(targetType, newSlotMethodsThatHideBaseMethodItem))
                            {
                                methodAtThisLevel = null;
                            }
                        }
                        if (null != methodAtThisLevel)
                        {
                            AddResultToCache(targetType, baseMethod, methodAtThisLevel, newSlotMethodsThatHideBaseMethod);
                            return methodAtThisLevel;
                        }
                    }
                }
            }

            // Fallback to base method, if the declaring type is not publicly accessible
            AddResultToCache(targetType, baseMethod, resultFromBase, newSlotMethodsThatHideBaseMethod);
            return resultFromBase;
        }

        private void AddResultToCache(
            Microsoft.VisualStudio.Debugger.Metadata.Type targetType,
            MethodInfo baseMethod,
            MethodInfo result,
            List<MethodInfo> newSlotMethodsThatHideBaseMethod
            )
        {
            // A null cache only disables caching. Resolution still proceeds.
            if (null != m_cache)
            {
                m_cache.AddResultToCache(targetType, baseMethod, result, newSlotMethodsThatHideBaseMethod);
            }
        }

        private MethodInfo ResolveVirtualFromCache(
            Microsoft.VisualStudio.Debugger.Metadata.Type targetType,
            MethodInfo baseMethod,
            List<MethodInfo> newSlotMethodsThatHideBaseMethod
            )
        {
            if (null == m_cache)
            {
                return null;
            }

            return m_cache.ResolveVirtualFromCache(targetType, baseMethod, newSlotMethodsThatHideBaseMethod);
        }

        private static MethodInfo ProcessNewSlotAttribute(
            MethodInfo result,
            List<MethodInfo> newSlotMethodsThatHideBaseMethod
            )
        {
            if (null != result)
            {
                if (IsNewSlot(result))
                {
                    newSlotMethodsThatHideBaseMethod.Add(result);
                    return null;
                }
            }
            return result;
        }

        /// <summary>
        /// The search order is: an explicit implementation on targetType, then the interface match
        /// (exact, then variant), then the base levels, then a variant explicit implementation.
        /// Null is returned only when targetType does not declare the interface at all.
        /// </summary>
        private static MethodInfo GetInterfaceImplementationOnType(
            Microsoft.VisualStudio.Debugger.Metadata.Type targetType,
            MethodInfo baseMethod
            )
        {
            // Is there a direct explicit method implementation for this method base
            MethodInfo resultMethod = GetDirectExplicitInterfaceImplemention(targetType, baseMethod);
            if (null != resultMethod)
            {
                return resultMethod;
            }

            MethodInfo matchingInterfaceMethod = FindingMatchingImplementedInterfaceMethod(targetType, baseMethod);
            if (matchingInterfaceMethod != null)
            {
                Microsoft.VisualStudio.Debugger.Metadata.Type currentType = targetType;
                while (true)
                {
                    // Find an explicit implementation method at this level
                    if (currentType != targetType)
                    {
                        // Explicit implementation are not visible to this derived class, so don't bother searching for this level
                        resultMethod = GetDirectExplicitInterfaceImplemention(currentType, matchingInterfaceMethod);
                        if (null != resultMethod)
                        {
                            return resultMethod;
                        }
                    }

                    // No explicit implementation, look for an instance implementation
                    resultMethod = FindMatchingMethod(currentType, matchingInterfaceMethod);
                    // Only a public method is taken as an implicit implementation. A non-public
                    // method with the same signature is skipped and the walk continues upward.
                    if (null != resultMethod && ((MethodBase)resultMethod).IsPublic)
                    {
                        return resultMethod;
                    }
                    if (null == currentType.BaseType)
                    {
                        break;
                    }

                    currentType = currentType.BaseType;
                }

                // If we've gotten to this point, we've examined all the base types and haven't found a match:

                // Check for variance
                resultMethod = GetVariantExplicitInterfaceImplemention(targetType, baseMethod);
                if (null != resultMethod)
                {
                    return resultMethod;
                }

                // Since we already found a matching method for the base class, there should be an interface implementer method
                Debug.Assert(null != resultMethod, "Can't find interface implementation method");
                // At this point resultMethod is always null, so the assert fires in debug builds,
                // and release builds throw.
                throw new AssertedInterpreterExecutionException(String.Format(
                    "Interface method implementation ({0}.{1}) cannot be found",
                    matchingInterfaceMethod.DeclaringType.FullName,
                    matchingInterfaceMethod.Name));
            }

            return null;
        }

        private static MethodInfo GetDirectExplicitInterfaceImplemention(Microsoft.VisualStudio.Debugger.Metadata.Type targetType, MethodInfo baseMethod)
        {
            // Note explicit properties are listed individually as explicit interface implementations
            foreach (Microsoft.VisualStudio.Debugger.Metadata.Type.ExplicitInterfaceInfo pair in targetType.GetExplicitInterfaceImplementations())
            {
                // The first equivalent interface method wins.
                if (pair.InterfaceMethod.IsEquivalentTo(baseMethod))
                {
                    return pair.ImplementationMethod;
                }
            }
            return null;
        }

        #region Variance matching

        /// <summary>
        /// Given baseMethod, test to see if targetType has an explicit implementation for a related
        /// method according to the rules of generic type variance.
        /// <para>This function is intended to match earlier versions of the CLR that did not fully
        /// support generic type variance, and interfaces that have been modified to conform to the variance rules.</para>
        /// <para>Supplemented with DB#249362 - 20 Jan 2013</para>
        /// </summary>
        /// <param name="targetType">The type of the target for which this method is being called.</param>
        /// <param name="baseMethod">The metadata for the method being called.</param>
        /// <returns>The metadata for the method that should be called, or null if none is found.</returns>
        private static MethodInfo GetVariantExplicitInterfaceImplemention(Microsoft.VisualStudio.Debugger.Metadata.Type targetType, MethodInfo baseMethod)
        {
            Microsoft.VisualStudio.Debugger.Metadata.Type baseDeclaringType = baseMethod.DeclaringType;
            if (baseDeclaringType.IsGenericType)
            {
                foreach (Microsoft.VisualStudio.Debugger.Metadata.Type.ExplicitInterfaceInfo pair in targetType.GetExplicitInterfaceImplementations())
                {
                    Microsoft.VisualStudio.Debugger.Metadata.Type explicitDeclType = pair.InterfaceMethod.DeclaringType;
                    if (explicitDeclType.IsGenericType)
                    {
                        if (Microsoft.MetadataReader.Utility.IsGenericAssignableWithVariance(baseDeclaringType, explicitDeclType))
                        {
                            // There may be more than one method based on the type parameters of the enclosing type, but only one of them
                            // can be valid (the other would introduce an ambiguity) so this is not a problem.
                            return pair.ImplementationMethod;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Determine if targetType is declared to implement the interface for the specified method,
        /// even if the implementation must be modified to allow for generic type variance.
        /// </summary>
        /// <param name="targetType">The type of the target for which this method is being called.</param>
        /// <param name="baseMethod">The metadata for the method being called.</param>
        /// <returns>The metadata for the matching method.</returns>
        private static MethodInfo FindingMatchingImplementedInterfaceMethod(
            Microsoft.VisualStudio.Debugger.Metadata.Type targetType,
            MethodInfo baseMethod
            )
        {
            // An exact interface match is tried before variance, so variance is only a fallback. A
            // variant interface's methods are matched to baseMethod by metadata token, because
            // every instantiation of a generic interface shares its definition's tokens.
            if (null != FindMatchingInterface(targetType, baseMethod.DeclaringType, false))
            {
                // Exact match
                return baseMethod;
            }
            Microsoft.VisualStudio.Debugger.Metadata.Type declType = FindMatchingInterface(targetType, baseMethod.DeclaringType, true);
            if (null != declType)
            {
                BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
                foreach (MethodInfo interfaceMethod in declType.GetMethods(flags))
                {
                    if (interfaceMethod.MetadataToken == baseMethod.MetadataToken)
                    {
                        // We don't need to return instantiations, that is handled by GetVariantExplicitInterfaceImplemention
                        return interfaceMethod;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Find the matching interface, optionally using variance rules as fallback.
        /// </summary>
        /// <param name="targetType"></param>
        /// <param name="interfaceType"></param>
        /// <param name="allowVariance"></param>
        /// <returns>The matching or variant interface declaration.</returns>
        private static Microsoft.VisualStudio.Debugger.Metadata.Type FindMatchingInterface(
            Microsoft.VisualStudio.Debugger.Metadata.Type targetType,
            Microsoft.VisualStudio.Debugger.Metadata.Type interfaceType,
            bool allowVariance
            )
        {
            // The walk is depth-first over direct interfaces and the first hit wins. A variance
            // match on an earlier direct interface therefore wins over an exact match deeper in
            // the hierarchy.
            foreach (Microsoft.VisualStudio.Debugger.Metadata.Type directInterfaceType in LmrServices.GetDirectInterfacesOfType(targetType))
            {
                // Exact match: internal to the MD library, GenericHelper.GetMethodsFromInterface, we call GetEquivalentInstantiations
                if (directInterfaceType.IsEquivalentTo(interfaceType))
                {
                    return directInterfaceType;
                }

                // Variance match: VariantExplicitInterfaceImplemention
                if (allowVariance
                    && interfaceType.IsGenericType
                    && directInterfaceType.IsGenericType
                    && Microsoft.MetadataReader.Utility.IsGenericAssignableWithVariance(interfaceType, directInterfaceType))
                {
                    return directInterfaceType;
                }

                // Recurse
                Microsoft.VisualStudio.Debugger.Metadata.Type foundInterfaceType = FindMatchingInterface(directInterfaceType, interfaceType,
                                                                      allowVariance);
                if (null != foundInterfaceType)
                {
                    return foundInterfaceType;
                }
            }

            // We did not find the target type, abort and don't try to find a matching method
            return null;
        }
        #endregion Variance matching

        /// <summary>
        /// Attempt to find the exact method implementation at this level
        /// </summary>
        /// <param name="targetType"></param>
        /// <param name="baseMethod"></param>
        /// <returns></returns>
        private static MethodInfo FindMatchingMethod(
            Microsoft.VisualStudio.Debugger.Metadata.Type targetType,
            MethodInfo baseMethod
            )
        {
            // Only instance methods declared on this exact type are searched, and the first
            // signature match wins.
            foreach (MethodInfo method in targetType.GetMethods((BindingFlags.Public | BindingFlags.NonPublic) | (BindingFlags.DeclaredOnly | BindingFlags.Instance)))
            {
                if (MatchSignatures(method, baseMethod))
                {
                    return method;
                }
            }
            return null;
        }

        private static bool IsNewSlot(MethodInfo method)
        {
            // The method opens a new vtable slot whenever the layout bits are anything other than
            // ReuseSlot.
            return ((((MethodBase)method).Attributes & System.Reflection.MethodAttributes.VtableLayoutMask) != System.Reflection.MethodAttributes.ReuseSlot);
        }

        private static bool MatchSignatures(MethodInfo candidate, MethodInfo baseMethod)
        {
            // The name comparison is an ordinal, case-sensitive string comparison.
            if (!((MemberInfo)candidate).Name.Equals(((MemberInfo)baseMethod).Name))
            {
                return false;
            }
            if (((MethodBase)candidate).IsGenericMethod != ((MethodBase)baseMethod).IsGenericMethod)
            {
                return false;
            }
            if (((MethodBase)candidate).IsGenericMethod && (((MethodBase)candidate).GetGenericArguments().Length != ((MethodBase)baseMethod).GetGenericArguments().Length))
            {
                return false;
            }
            ParameterInfo[] candParms = ((MethodBase)candidate).GetParameters();
            ParameterInfo[] baseMethodParms = ((MethodBase)baseMethod).GetParameters();
            if (candParms.Length != baseMethodParms.Length)
            {
                return false;
            }
            for (int i = 0; i < candParms.Length; i++)
            {
                if (!MatchTypesInMethodSignature(candParms[i].ParameterType, baseMethodParms[i].ParameterType))
                {
                    return false;
                }
            }
            Microsoft.VisualStudio.Debugger.Metadata.Type returnType = candidate.ReturnType;
            Microsoft.VisualStudio.Debugger.Metadata.Type baseReturnType = baseMethod.ReturnType;
            // A null return type matches only another null return type.
            if (returnType != null && baseReturnType != null)
            {
                if (!MatchTypesInMethodSignature(returnType, baseReturnType))
                {
                    return false;
                }
            }
            else if (returnType != baseReturnType)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The types are compared structurally: array, pointer and by-ref shape first, then array
        /// rank, then the element type, then the generic definition and each argument in turn.
        /// </summary>
        private static bool MatchTypesInMethodSignature(Microsoft.VisualStudio.Debugger.Metadata.Type t1, Microsoft.VisualStudio.Debugger.Metadata.Type t2)
        {
            if (t1.IsArray != t2.IsArray || t1.IsPointer != t2.IsPointer || t1.IsByRef != t2.IsByRef)
            {
                return false;
            }
            if (t1.IsArray && t1.GetArrayRank() != t2.GetArrayRank())
            {
                return false;
            }
            if (t1.IsArray || t1.IsPointer || t1.IsByRef)
            {
                return MatchTypesInMethodSignature(t1.GetElementType(), t2.GetElementType());
            }
            if (t1.IsGenericType != t2.IsGenericType)
            {
                return false;
            }
            if (t1.IsGenericTypeDefinition != t2.IsGenericTypeDefinition)
            {
                return false;
            }
            if (t1.IsGenericType && !t1.IsGenericTypeDefinition)
            {
                Microsoft.VisualStudio.Debugger.Metadata.Type[] t1Args = t1.GetGenericArguments();
                Microsoft.VisualStudio.Debugger.Metadata.Type[] t2Args = t2.GetGenericArguments();
                if (t1Args.Length != t2Args.Length)
                {
                    return false;
                }
                if (!MatchTypesInMethodSignature(t1.GetGenericTypeDefinition(), t2.GetGenericTypeDefinition()))
                {
                    return false;
                }
                for (int i = 0; i < t1Args.Length; i++)
                {
                    if (!MatchTypesInMethodSignature(t1Args[i], t2Args[i]))
                    {
                        return false;
                    }
                }
                return true;
            }
            if (t1.IsGenericParameter != t2.IsGenericParameter)
            {
                return false;
            }
            if (t1.IsGenericParameter)
            {
                // Generic parameters of two different methods are distinct objects, so they are
                // matched by position and attributes. For example, an override's first method
                // parameter T matches the base method's first parameter. Type-level parameters
                // must be equal.
                if (null != t1.DeclaringMethod)
                {
                    if (null == t2.DeclaringMethod)
                    {
                        return false;
                    }
                    if (t1.GenericParameterAttributes != t2.GenericParameterAttributes)
                    {
                        return false;
                    }
                    if (t1.GenericParameterPosition != t2.GenericParameterPosition)
                    {
                        return false;
                    }
                    return true;
                }
                else
                {
                    return t1.Equals(t2);
                }
            }
            return t1.IsEquivalentTo(t2);
        }

        private static ClrVersion GetVersion(IHost host)
        {
            return ClrVersionUtility.GetClrVersion(host);
        }
    }
}
