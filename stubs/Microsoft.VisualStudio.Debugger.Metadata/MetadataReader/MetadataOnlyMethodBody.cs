// Stands in for Microsoft.MetadataReader.MetadataOnlyMethodBody and IEHClause (the debugger's metadata reader, LMR):
// a method's IL, locals and exception clauses, read with System.Reflection.Metadata. The interpreter subclasses
// it (CachedMethodBody) to share the raw parts of a generic method's definition; locals and clauses are then
// decoded from those raw parts in the method's own generic context.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using Metadata = Microsoft.VisualStudio.Debugger.Metadata;

namespace Microsoft.MetadataReader
{
    /// <summary>An exception clause as the method body stores it: the catch type is still a token.</summary>
    public interface IEHClause
    {
        Metadata.ExceptionHandlingClauseOptions Flags { get; }
        int TryOffset { get; }
        int TryLength { get; }
        int HandlerOffset { get; }
        int HandlerLength { get; }
        int FilterOffset { get; }
        int ClassToken { get; }
    }

    public class MetadataOnlyMethodBody : Metadata.MethodBody
    {
        readonly MetadataOnlyMethodInfo m_method;
        readonly Lazy<MethodBodyBlock> m_block;

        public MetadataOnlyMethodBody(MetadataOnlyMethodInfo method)
        {
            m_method = method;
            m_block = new Lazy<MethodBodyBlock>(() => method.Resolver.GetMethodBodyBlock(method.MetadataToken));
        }

        protected MetadataOnlyMethodInfo Method { get { return m_method; } }

        public override int LocalSignatureMetadataToken { get { return m_block.Value.LocalSignature.IsNil ? 0 : MetadataTokens.GetToken(m_block.Value.LocalSignature); } }
        public override int MaxStackSize { get { return m_block.Value.MaxStack; } }
        public override bool InitLocals { get { return m_block.Value.LocalVariablesInitialized; } }
        public override byte[] GetILAsByteArray() { return m_block.Value.GetILBytes(); }

        internal virtual byte[] GetLocalSignatureBlob()
        {
            return m_method.Resolver.GetStandaloneSignatureBlob(LocalSignatureMetadataToken);
        }

        internal virtual IEHClause[] GetRawHandlerClauses()
        {
            return m_block.Value.ExceptionRegions.Select(r => (IEHClause)new EHClause(r)).ToArray();
        }

        public override IList<Metadata.LocalVariableInfo> LocalVariables
        {
            get
            {
                System.Type[] typeArgs = GenericArguments(m_method.DeclaringType == null ? null : m_method.DeclaringType.GetGenericArguments());
                System.Type[] methodArgs = GenericArguments(m_method.IsGenericMethod ? m_method.GetGenericArguments() : null);
                return m_method.Resolver.DecodeLocals(LocalSignatureMetadataToken, typeArgs, methodArgs);
            }
        }

        public override IList<Metadata.ExceptionHandlingClause> ExceptionHandlingClauses
        {
            get
            {
                Metadata.Type[] typeArgs = m_method.DeclaringType == null ? null : m_method.DeclaringType.GetGenericArguments();
                Metadata.Type[] methodArgs = m_method.IsGenericMethod ? m_method.GetGenericArguments() : null;
                return GetRawHandlerClauses().Select(c => new Metadata.ExceptionHandlingClause(c.Flags, c.TryOffset, c.TryLength, c.HandlerOffset,
                    c.HandlerLength, c.FilterOffset,
                    c.Flags == Metadata.ExceptionHandlingClauseOptions.Clause ? m_method.Resolver.ResolveType(c.ClassToken, typeArgs, methodArgs) : null)).ToList();
            }
        }

        static System.Type[] GenericArguments(Metadata.Type[] types) { return System.Reflection.Adds.DefaultUniverse.Unwrap(types); }

        sealed class EHClause : IEHClause
        {
            public EHClause(ExceptionRegion region)
            {
                switch (region.Kind)
                {
                    case ExceptionRegionKind.Filter: Flags = Metadata.ExceptionHandlingClauseOptions.Filter; break;
                    case ExceptionRegionKind.Finally: Flags = Metadata.ExceptionHandlingClauseOptions.Finally; break;
                    case ExceptionRegionKind.Fault: Flags = Metadata.ExceptionHandlingClauseOptions.Fault; break;
                    default: Flags = Metadata.ExceptionHandlingClauseOptions.Clause; break;
                }
                TryOffset = region.TryOffset; TryLength = region.TryLength;
                HandlerOffset = region.HandlerOffset; HandlerLength = region.HandlerLength;
                FilterOffset = region.FilterOffset;
                ClassToken = region.CatchType.IsNil ? 0 : MetadataTokens.GetToken(region.CatchType);
            }
            public Metadata.ExceptionHandlingClauseOptions Flags { get; }
            public int TryOffset { get; }
            public int TryLength { get; }
            public int HandlerOffset { get; }
            public int HandlerLength { get; }
            public int FilterOffset { get; }
            public int ClassToken { get; }
        }
    }
}
