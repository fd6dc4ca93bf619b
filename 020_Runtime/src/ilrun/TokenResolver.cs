/*
 * Resolves metadata tokens met while interpreting one method into types, methods, fields and
 * members, using the method's module and the generic arguments of its declaring type and of itself
 * as context. Each kind has its own token-keyed cache, so a successfully resolved token is never
 * resolved again by this resolver. ArgumentException from resolution becomes
 * InvalidMetadataException for the declaring type's assembly, while missing fields and methods
 * become the VM's built-in exceptions of the same names.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Reflection.Adds;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    class TokenResolver
    {
        /// <summary>
        /// Caches are filled only on success, because every failure path throws before the Add.
        /// </summary>
        readonly Dictionary<int, Type> m_typeCache = new Dictionary<int, Type>();
        readonly Dictionary<int, MethodBase> m_methodCache = new Dictionary<int, MethodBase>();
        readonly Dictionary<int, FieldInfo> m_fieldCache = new Dictionary<int, FieldInfo>();
        readonly Dictionary<int, MemberInfo> m_memberCache = new Dictionary<int, MemberInfo>();
        readonly MethodBase _method;
        readonly VirtualMachine _virtualMachine;
        public TokenResolver(MethodBase method, VirtualMachine virtualMachine)
        {
            _method = method;
            _virtualMachine = virtualMachine;
        }
        internal Type ResolveType(int token)
        {
            Type result;
            if (!m_typeCache.TryGetValue(token, out result))
            {
                try
                {
                    // Method generic arguments are passed only for generic methods; the declaring
                    // type's arguments supply the type-level generic context.
                    result = _method.DeclaringType.Module.ResolveType(token, _method.DeclaringType.GetGenericArguments(),
                        _method.IsGenericMethod ? _method.GetGenericArguments() : null);
                }
                catch (ArgumentException)
                {
                    throw new InvalidMetadataException(_method.DeclaringType.Assembly);
                }
                // Type proxies are replaced by the type they resolve to before caching, so callers
                // of this method never receive an ITypeProxy.
                if (result is ITypeProxy tp)
                    result = tp.GetResolvedType();
                m_typeCache.Add(token, result);
            }
            return result;
        }
        internal MethodBase ResolveMethod(int token)
        {
            MethodBase result;
            if (!m_methodCache.TryGetValue(token, out result))
            {
                try
                {
                    Type[] genericTypeArguments= null;
                    // Unlike the other resolvers, this one tolerates a method without a declaring
                    // type and resolves through the method's own module.
                    if (_method.DeclaringType != null)
                        genericTypeArguments = _method.DeclaringType.GetGenericArguments();
                    result = _method.Module.ResolveMethod(token, genericTypeArguments, 
                        _method.IsGenericMethod ? _method.GetGenericArguments() : null);
                }
                catch (ArgumentException)
                {
                    throw new InvalidMetadataException(_method.DeclaringType.Assembly);
                }
                catch (MissingMethodException e)
                {
                    // RethrowMissingMemberException always throws, so the Add below runs only
                    // after a successful resolution.
                    RethrowMissingMemberException(e);
                }
                m_methodCache.Add(token, result);
            }
            return result;
        }
        internal FieldInfo ResolveField(int token)
        {
            FieldInfo result;
            if (!m_fieldCache.TryGetValue(token, out result))
            {
                try
                {
                    result = _method.DeclaringType.Module.ResolveField(token, _method.DeclaringType.GetGenericArguments(), _method.IsGenericMethod ? _method.GetGenericArguments() : null);
                }
                catch (ArgumentException)
                {
                    throw new InvalidMetadataException(_method.DeclaringType.Assembly);
                }
                catch (MissingFieldException e)
                {
                    RethrowMissingMemberException(e);
                }
                m_fieldCache.Add(token, result);
            }
            return result;
        }
        internal MemberInfo ResolveMemberRef(int token)
        {
            MemberInfo result;
            if (!m_memberCache.TryGetValue(token, out result))
            {
                try
                {
                    result = _method.DeclaringType.Module.ResolveMember(token, _method.DeclaringType.GetGenericArguments(),
                        _method.IsGenericMethod ? _method.GetGenericArguments() : null);
                }
                catch (ArgumentException)
                {
                    throw new InvalidMetadataException(_method.DeclaringType.Assembly);
                }
                catch (MissingMemberException e)
                {
                    RethrowMissingMemberException(e);
                }
                m_memberCache.Add(token, result);
            }
            return result;
        }

        /// <summary>
        /// Maps a host missing-field or missing-method exception to the VM's built-in exception of
        /// that kind, keeping the message, so interpreted code sees it as its own exception; any
        /// other MissingMemberException is rethrown unchanged. Every path throws.
        /// </summary>
        void RethrowMissingMemberException(MissingMemberException e)
        {
            KnownType kt;
            if (e is MissingFieldException)
            {
                kt = KnownType.MissingFieldException;
            }
            else if (e is MissingMethodException)
            {
                kt = KnownType.MissingMethodException;
            }
            else
                throw e;

           throw  _virtualMachine.GetBuiltInSystemException(kt, e.Message);
        }
    }
}
