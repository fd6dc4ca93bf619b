/*
 * A method body that forwards its IL bytes, local signature, stack size, InitLocals flag and
 * exception clauses to another body. That body is found by resolving the method's metadata token
 * on its module and reading the resolved method's body. TryCreate yields nothing when that lookup
 * returns no body, so callers get either a fully backed instance or false.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reflection.Adds;
using Microsoft.MetadataReader;
using System.Reflection.Adds.BaseTypes;
using System.Diagnostics.SymbolStore;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    internal class CachedMethodBody : MetadataOnlyMethodBody
    {
        private readonly MetadataOnlyMethodBody m_definitionBody;

        /// <summary>
        /// The definition body is looked up eagerly, so TryCreate can check it right after
        /// construction.
        /// </summary>
        private CachedMethodBody(MetadataOnlyMethodInfo method) : base(method)
        {
            this.m_definitionBody = FindOriginalBody(method);
        }                

        public static bool TryCreate(MetadataOnlyMethodInfo method, out CachedMethodBody cachedMethodBody)
        {
            cachedMethodBody = new CachedMethodBody(method);
            if (cachedMethodBody.m_definitionBody == null)
            {
                // Without a definition body every override here would dereference null, so no
                // instance is returned.
                cachedMethodBody = null;
                return false;
            }

            return true;
        }

        public override int LocalSignatureMetadataToken
        {
            get { return this.m_definitionBody.LocalSignatureMetadataToken; }
        }
        public override int MaxStackSize
        {
            get { return this.m_definitionBody.MaxStackSize; }
        }
        public override bool InitLocals
        {
            get { return this.m_definitionBody.InitLocals; }
        }

        public override byte[] GetILAsByteArray()
        {
            return this.m_definitionBody.GetILAsByteArray();
        }
        internal override byte[] GetLocalSignatureBlob()
        {
            return this.m_definitionBody.GetLocalSignatureBlob();
        }

        internal override IEHClause[] GetRawHandlerClauses()
        {
            return this.m_definitionBody.GetRawHandlerClauses();
        }

        /// <summary>
        /// Resolves the method again by its token on its own module, so the body comes from the
        /// module's method for that token rather than from this method object.
        /// </summary>
        private static MetadataOnlyMethodBody FindOriginalBody(MethodInfo method)
        {
            return (MetadataOnlyMethodBody)((MetadataOnlyModule)method.Module).ResolveMethod(method.MetadataToken).GetMethodBody();
        }

    }
}
