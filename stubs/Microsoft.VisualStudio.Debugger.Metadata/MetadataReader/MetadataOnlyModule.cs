// Stands in for Microsoft.MetadataReader.MetadataOnlyModule (the debugger's metadata reader, LMR): a module read
// from metadata. Types and members come from System.Reflection.MetadataLoadContext; tokens (which it does not
// resolve) are read with System.Reflection.Metadata from the same file and looked up there.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Adds;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using Metadata = Microsoft.VisualStudio.Debugger.Metadata;

namespace Microsoft.MetadataReader
{
    public class MetadataOnlyModule : Metadata.Module
    {
        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

        readonly DefaultUniverse m_universe;
        readonly Module m_module;
        readonly Lazy<PEReader> m_peReader;
        readonly Lazy<Dictionary<int, System.Type>> m_typeDefs;
        readonly ConcurrentDictionary<int, System.Type> m_typeRefs = new ConcurrentDictionary<int, System.Type>();

        internal MetadataOnlyModule(DefaultUniverse universe, Module module)
        {
            m_universe = universe;
            m_module = module;
            m_peReader = new Lazy<PEReader>(() => new PEReader(File.OpenRead(module.FullyQualifiedName)));
            m_typeDefs = new Lazy<Dictionary<int, System.Type>>(() =>
            {
                var types = new Dictionary<int, System.Type>();
                foreach (System.Type t in module.GetTypes()) types[t.MetadataToken] = t;
                return types;
            });
        }

        internal DefaultUniverse Universe { get { return m_universe; } }
        public DefaultFactory Factory { get { return m_universe.Factory; } }
        System.Reflection.Metadata.MetadataReader Reader { get { return m_peReader.Value.GetMetadataReader(); } }

        public override Metadata.Assembly Assembly { get { return m_universe.WrapAssembly(m_module.Assembly); } }
        public override string Name { get { return m_module.Name; } }
        public override string FullyQualifiedName { get { return m_module.FullyQualifiedName; } }
        public override Guid ModuleVersionId { get { return m_module.ModuleVersionId; } }
        public override int MetadataToken { get { return m_module.MetadataToken; } }
        public override Metadata.Type[] GetTypes() { return m_universe.Wrap(m_module.GetTypes()); }
        public override Metadata.Type GetType(string className, bool throwOnError, bool ignoreCase) { return m_universe.Wrap(m_module.GetType(className, throwOnError, ignoreCase)); }
        public override IList<Metadata.CustomAttributeData> GetCustomAttributesData() { return m_universe.WrapAttributes(m_module.GetCustomAttributesData()); }

        /// <summary>The interfaces <paramref name="type"/> declares itself (not those of its base types).</summary>
        public IEnumerable<Metadata.Type> GetInterfacesOnType(Metadata.Type type)
        {
            System.Type t = DefaultUniverse.Unwrap(type);
            var definition = (TypeDefinitionHandle)MetadataTokens.Handle(t.IsGenericType ? t.GetGenericTypeDefinition().MetadataToken : t.MetadataToken);
            var context = new SignatureContext(t.IsGenericType ? t.GetGenericArguments() : null, null);
            foreach (InterfaceImplementationHandle h in Reader.GetTypeDefinition(definition).GetInterfaceImplementations())
            {
                yield return m_universe.Wrap(ResolveTypeHandle(Reader.GetInterfaceImplementation(h).Interface, context));
            }
        }

        /// <summary>The MethodImpl rows of <paramref name="type"/>, resolved in its generic context.</summary>
        internal Metadata.Type.ExplicitInterfaceInfo[] GetExplicitInterfaceImplementations(Metadata.Type type)
        {
            System.Type t = DefaultUniverse.Unwrap(type);
            if (t.HasElementType || t.IsGenericParameter)
                return new Metadata.Type.ExplicitInterfaceInfo[0];
            System.Type definition = t.IsGenericType ? t.GetGenericTypeDefinition() : t;
            Metadata.Type[] typeArgs = t.IsGenericType ? type.GetGenericArguments() : null;
            var result = new List<Metadata.Type.ExplicitInterfaceInfo>();
            foreach (MethodImplementationHandle h in Reader.GetTypeDefinition((TypeDefinitionHandle)MetadataTokens.Handle(definition.MetadataToken)).GetMethodImplementations())
            {
                MethodImplementation impl = Reader.GetMethodImplementation(h);
                var declaration = ResolveMethod(MetadataTokens.GetToken(impl.MethodDeclaration), typeArgs, null) as Metadata.MethodInfo;
                var body = ResolveMethod(MetadataTokens.GetToken(impl.MethodBody), typeArgs, null) as Metadata.MethodInfo;
                if (declaration != null && body != null)
                    result.Add(new Metadata.Type.ExplicitInterfaceInfo(declaration, body));
            }
            return result.ToArray();
        }

        /// <summary>Whether <paramref name="member"/> carries an attribute of the given simple or full type name.</summary>
        public bool IsCustomAttributePresent(Metadata.MemberInfo member, string attributeName)
        {
            return member.GetCustomAttributesData().Any(a => a.Constructor.DeclaringType.Name == attributeName || a.Constructor.DeclaringType.FullName == attributeName);
        }

        // ---- token resolution ----

        public override Metadata.Type ResolveType(int metadataToken, Metadata.Type[] genericTypeArguments, Metadata.Type[] genericMethodArguments)
        {
            var token = new Token(metadataToken);
            switch (token.TokenType)
            {
                case TokenType.TypeDef: return Factory.CreateSimpleType(this, token);
                case TokenType.TypeRef: return Factory.CreateTypeRef(this, token);
                case TokenType.TypeSpec:
                    return m_universe.Wrap(ResolveTypeHandle(MetadataTokens.EntityHandle(metadataToken), Context(genericTypeArguments, genericMethodArguments)));
                default: throw new ArgumentException("Token " + token + " is not a type.", nameof(metadataToken));
            }
        }

        public override Metadata.MethodBase ResolveMethod(int metadataToken, Metadata.Type[] genericTypeArguments, Metadata.Type[] genericMethodArguments)
        {
            MemberInfo member = ResolveMemberCore(metadataToken, Context(genericTypeArguments, genericMethodArguments));
            if (!(member is MethodBase)) throw new ArgumentException("Token 0x" + metadataToken.ToString("x8") + " is not a method.", nameof(metadataToken));
            return m_universe.WrapMethod((MethodBase)member);
        }

        public override Metadata.FieldInfo ResolveField(int metadataToken, Metadata.Type[] genericTypeArguments, Metadata.Type[] genericMethodArguments)
        {
            MemberInfo member = ResolveMemberCore(metadataToken, Context(genericTypeArguments, genericMethodArguments));
            if (!(member is FieldInfo)) throw new ArgumentException("Token 0x" + metadataToken.ToString("x8") + " is not a field.", nameof(metadataToken));
            return m_universe.WrapField((FieldInfo)member);
        }

        public override Metadata.MemberInfo ResolveMember(int metadataToken, Metadata.Type[] genericTypeArguments, Metadata.Type[] genericMethodArguments)
        {
            var token = new Token(metadataToken);
            if (token.TokenType == TokenType.TypeDef || token.TokenType == TokenType.TypeRef || token.TokenType == TokenType.TypeSpec)
                return ResolveType(metadataToken, genericTypeArguments, genericMethodArguments);
            return m_universe.WrapMember(ResolveMemberCore(metadataToken, Context(genericTypeArguments, genericMethodArguments)));
        }

        public override string ResolveString(int metadataToken)
        {
            if (new Token(metadataToken).TokenType != TokenType.String) throw new ArgumentException("Token is not a string.", nameof(metadataToken));
            return Reader.GetUserString(MetadataTokens.UserStringHandle(metadataToken & 0x00ffffff));
        }

        static SignatureContext Context(Metadata.Type[] typeArgs, Metadata.Type[] methodArgs)
        {
            return new SignatureContext(DefaultUniverse.Unwrap(typeArgs), DefaultUniverse.Unwrap(methodArgs));
        }

        internal System.Type GetTypeDefinition(Token typeDef)
        {
            System.Type type;
            if (typeDef.TokenType != TokenType.TypeDef || !m_typeDefs.Value.TryGetValue(typeDef.Value, out type))
                throw new ArgumentException("Token " + typeDef + " is not a type definition of " + Name + ".", nameof(typeDef));
            return type;
        }

        /// <summary>The method definition <paramref name="methodDef"/>, on its type instantiated over <paramref name="typeArgs"/>
        /// and itself instantiated over <paramref name="methodArgs"/> when they are given.</summary>
        internal MethodBase GetMethodDefinition(Token methodDef, System.Type[] typeArgs, System.Type[] methodArgs)
        {
            if (methodDef.TokenType != TokenType.MethodDef)
                throw new ArgumentException("Token " + methodDef + " is not a method definition.", nameof(methodDef));
            TypeDefinitionHandle owner = Reader.GetMethodDefinition(MetadataTokens.MethodDefinitionHandle(methodDef.Index)).GetDeclaringType();
            System.Type type = GetTypeDefinition(new Token(MetadataTokens.GetToken(owner)));
            if (typeArgs != null && typeArgs.Length > 0 && type.IsGenericTypeDefinition && !typeArgs.SequenceEqual(type.GetGenericArguments()))
                type = type.MakeGenericType(typeArgs);
            MethodBase method = FindByToken(type, methodDef.Value);
            if (methodArgs != null && methodArgs.Length > 0 && method.IsGenericMethodDefinition && !methodArgs.SequenceEqual(method.GetGenericArguments()))
                method = ((MethodInfo)method).MakeGenericMethod(methodArgs);
            return method;
        }

        static MethodBase FindByToken(System.Type type, int token)
        {
            MethodBase found = type.GetMethods(All).Cast<MethodBase>().Concat(type.GetConstructors(All)).FirstOrDefault(m => m.MetadataToken == token);
            if (found == null) throw new MissingMethodException(type.FullName, "0x" + token.ToString("x8"));
            return found;
        }

        internal Metadata.Type ResolveTypeRefTarget(Token typeRef)
        {
            return m_universe.Wrap(ResolveTypeReference(MetadataTokens.TypeReferenceHandle(typeRef.Index)));
        }

        internal bool HasMethodBody(int methodToken)
        {
            return Reader.GetMethodDefinition(MetadataTokens.MethodDefinitionHandle(methodToken & 0x00ffffff)).RelativeVirtualAddress != 0;
        }

        internal MethodBodyBlock GetMethodBodyBlock(int methodToken)
        {
            int rva = Reader.GetMethodDefinition(MetadataTokens.MethodDefinitionHandle(methodToken & 0x00ffffff)).RelativeVirtualAddress;
            return rva == 0 ? null : m_peReader.Value.GetMethodBody(rva);
        }

        internal byte[] GetStandaloneSignatureBlob(int token)
        {
            if ((token & 0x00ffffff) == 0) return null;
            return Reader.GetBlobBytes(Reader.GetStandaloneSignature(MetadataTokens.StandaloneSignatureHandle(token & 0x00ffffff)).Signature);
        }

        /// <summary>The types of the locals a LocalVarSig blob lists, in the given generic context.</summary>
        internal IList<Metadata.LocalVariableInfo> DecodeLocals(int localSignatureToken, System.Type[] typeArgs, System.Type[] methodArgs)
        {
            var result = new List<Metadata.LocalVariableInfo>();
            if ((localSignatureToken & 0x00ffffff) == 0) return result;
            StandaloneSignature signature = Reader.GetStandaloneSignature(MetadataTokens.StandaloneSignatureHandle(localSignatureToken & 0x00ffffff));
            var provider = new TypeProvider(this);
            var context = new SignatureContext(typeArgs, methodArgs);
            BlobReader blob = Reader.GetBlobReader(signature.Signature);
            blob.ReadSignatureHeader();
            int count = blob.ReadCompressedInteger();
            for (int i = 0; i < count; i++)
            {
                // A pinned local (ELEMENT_TYPE_PINNED) decodes as its type (TypeProvider.GetPinnedType).
                var decoder = new SignatureDecoder<System.Type, SignatureContext>(provider, Reader, context);
                System.Type type = decoder.DecodeType(ref blob, allowTypeSpecifications: false);
                result.Add(new Metadata.LocalVariableInfo(m_universe.Wrap(type)));
            }
            return result;
        }

        internal byte[] GetFieldRvaData(FieldInfo field)
        {
            FieldDefinition definition = Reader.GetFieldDefinition(MetadataTokens.FieldDefinitionHandle(field.MetadataToken & 0x00ffffff));
            int rva = definition.GetRelativeVirtualAddress();
            if (rva == 0) throw new InvalidOperationException(field.Name + " has no RVA data.");
            int size = SizeOf(field.FieldType);
            PEMemoryBlock block = m_peReader.Value.GetSectionData(rva);
            return block.GetContent(0, size).ToArray();
        }

        int SizeOf(System.Type type)
        {
            switch (type.FullName)
            {
                case "System.Boolean": case "System.Byte": case "System.SByte": return 1;
                case "System.Char": case "System.Int16": case "System.UInt16": return 2;
                case "System.Int32": case "System.UInt32": case "System.Single": return 4;
                case "System.Int64": case "System.UInt64": case "System.Double": return 8;
            }
            if (type.Module == m_module && !type.IsGenericType)
                return Reader.GetTypeDefinition((TypeDefinitionHandle)MetadataTokens.Handle(type.MetadataToken)).GetLayout().Size;
            return type.StructLayoutAttribute.Size;
        }

        // ---- handles to MetadataLoadContext objects ----

        internal System.Type ResolveTypeHandle(EntityHandle handle, SignatureContext context)
        {
            switch (handle.Kind)
            {
                case HandleKind.TypeDefinition: return GetTypeDefinition(new Token(MetadataTokens.GetToken(handle)));
                case HandleKind.TypeReference: return ResolveTypeReference((TypeReferenceHandle)handle);
                case HandleKind.TypeSpecification:
                    TypeSpecification spec = Reader.GetTypeSpecification((TypeSpecificationHandle)handle);
                    return spec.DecodeSignature(new TypeProvider(this), context);
                default: throw new ArgumentException("Handle is not a type.", nameof(handle));
            }
        }

        internal System.Type ResolveTypeReference(TypeReferenceHandle handle)
        {
            return m_typeRefs.GetOrAdd(MetadataTokens.GetToken(handle), _ =>
            {
                TypeReference reference = Reader.GetTypeReference(handle);
                string name = Reader.GetString(reference.Name);
                string ns = Reader.GetString(reference.Namespace);
                string fullName = ns.Length == 0 ? name : ns + "." + name;
                EntityHandle scope = reference.ResolutionScope;
                System.Type result;
                switch (scope.Kind)
                {
                    case HandleKind.TypeReference:
                        result = ResolveTypeReference((TypeReferenceHandle)scope).GetNestedType(name, BindingFlags.Public | BindingFlags.NonPublic);
                        break;
                    case HandleKind.AssemblyReference:
                        AssemblyName assemblyName = Reader.GetAssemblyReference((AssemblyReferenceHandle)scope).GetAssemblyName();
                        result = LoadReferenced(assemblyName).GetType(fullName, false);
                        break;
                    default:
                        result = m_module.Assembly.GetType(fullName, false);
                        break;
                }
                if (result == null) throw new TypeLoadException("Could not resolve type " + fullName + " referenced by " + Name + ".");
                return result;
            });
        }

        Assembly LoadReferenced(AssemblyName name)
        {
            return ((MetadataOnlyAssembly)m_universe.ResolveAssembly(new Metadata.AssemblyName(name))).UnderlyingAssembly;
        }

        internal MemberInfo ResolveMemberCore(int metadataToken, SignatureContext context)
        {
            var token = new Token(metadataToken);
            switch (token.TokenType)
            {
                case TokenType.MethodDef:
                    return GetMethodDefinition(token, null, null);
                case TokenType.FieldDef:
                {
                    TypeDefinitionHandle owner = Reader.GetFieldDefinition(MetadataTokens.FieldDefinitionHandle(token.Index)).GetDeclaringType();
                    System.Type type = GetTypeDefinition(new Token(MetadataTokens.GetToken(owner)));
                    FieldInfo field = type.GetFields(All).FirstOrDefault(f => f.MetadataToken == metadataToken);
                    if (field == null) throw new MissingFieldException(type.FullName, "0x" + metadataToken.ToString("x8"));
                    return field;
                }
                case TokenType.MemberRef:
                    return ResolveMemberReference(MetadataTokens.MemberReferenceHandle(token.Index), context);
                case TokenType.MethodSpec:
                {
                    MethodSpecification spec = Reader.GetMethodSpecification(MetadataTokens.MethodSpecificationHandle(token.Index));
                    var method = (MethodInfo)ResolveMemberCore(MetadataTokens.GetToken(spec.Method), context);
                    System.Type[] args = spec.DecodeSignature(new TypeProvider(this), context).ToArray();
                    return method.MakeGenericMethod(args);
                }
                default:
                    throw new ArgumentException("Token " + token + " is not a member.", nameof(metadataToken));
            }
        }

        MemberInfo ResolveMemberReference(MemberReferenceHandle handle, SignatureContext context)
        {
            MemberReference reference = Reader.GetMemberReference(handle);
            string name = Reader.GetString(reference.Name);
            System.Type parent;
            switch (reference.Parent.Kind)
            {
                case HandleKind.MethodDefinition:
                    return GetMethodDefinition(new Token(MetadataTokens.GetToken(reference.Parent)), null, null);
                case HandleKind.ModuleReference:
                    throw new ArgumentException("Global members of other modules are not supported: " + name);
                default:
                    parent = ResolveTypeHandle(reference.Parent, context);
                    break;
            }

            if (reference.GetKind() == MemberReferenceKind.Field)
            {
                FieldInfo field = parent.GetField(name, All);
                if (field == null) throw new MissingFieldException(parent.FullName, name);
                return field;
            }

            MethodSignature<string> wanted = reference.DecodeMethodSignature(new ShapeProvider(this), null);
            System.Type definitionType = parent.IsGenericType && !parent.IsGenericTypeDefinition ? parent.GetGenericTypeDefinition() : parent;
            MethodBase[] candidates = parent.GetMethods(All).Cast<MethodBase>().Concat(parent.GetConstructors(All))
                .Where(m => m.Name == name).ToArray();
            foreach (MethodBase candidate in candidates)
            {
                MethodBase definition = ReferenceEquals(definitionType, parent) ? candidate : FindByToken(definitionType, candidate.MetadataToken);
                if (ShapeProvider.Matches(definition, wanted))
                    return candidate;
            }
            throw new MissingMethodException(parent.FullName, name);
        }

        public override bool Equals(object obj)
        {
            var other = obj as MetadataOnlyModule;
            return other != null && (ReferenceEquals(other, this) || Factory.AreModulesEqual(this, other));
        }

        public override int GetHashCode() { return m_module.ModuleVersionId.GetHashCode(); }
    }
}
