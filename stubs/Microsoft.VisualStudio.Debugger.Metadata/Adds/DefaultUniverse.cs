// Stands in for the type universe of the debugger's metadata reader (LMR, System.Reflection.Adds): the assemblies
// the interpreter reads. It loads them into a System.Reflection.MetadataLoadContext (the real work is done there)
// and wraps what that returns in the LMR classes of Microsoft.MetadataReader, through the DefaultFactory.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.MetadataReader;
using Lmr = Microsoft.VisualStudio.Debugger.Metadata;

namespace System.Reflection.Adds
{
    public class DefaultUniverse : ITypeUniverse, IDisposable
    {
        readonly MetadataLoadContext m_context;
        readonly ConcurrentDictionary<object, object> m_wrappers = new ConcurrentDictionary<object, object>();
        Lmr.Assembly m_entryPoint;

        /// <param name="assemblyPaths">The assemblies types may come from; the system assembly (mscorlib) is found among
        /// them, or else the running runtime's is used.</param>
        /// <param name="factory">Creates the type and member objects (the interpreter passes its caching factory).</param>
        public DefaultUniverse(IEnumerable<string> assemblyPaths, DefaultFactory factory = null)
        {
            var paths = assemblyPaths.Select(Path.GetFullPath).ToList();
            string runtimeDir = Path.GetDirectoryName(typeof(object).Assembly.Location);
            if (!paths.Any(p => string.Equals(Path.GetFileName(p), "mscorlib.dll", StringComparison.OrdinalIgnoreCase)))
            {
                paths.Add(typeof(object).Assembly.Location);
            }
            // Framework assemblies beside mscorlib resolve too, as they would for the debuggee.
            foreach (string file in Directory.GetFiles(runtimeDir, "*.dll"))
            {
                if (!paths.Any(p => string.Equals(Path.GetFileName(p), Path.GetFileName(file), StringComparison.OrdinalIgnoreCase)))
                    paths.Add(file);
            }
            m_context = new MetadataLoadContext(new PathAssemblyResolver(paths), "mscorlib");
            Factory = factory ?? new DefaultFactory();
        }

        public DefaultFactory Factory { get; }

        /// <summary>Loads an assembly from a file; it becomes the entry point assembly if it has an entry point and none was set.</summary>
        public Lmr.Assembly LoadAssemblyFromFile(string path)
        {
            Lmr.Assembly assembly = WrapAssembly(m_context.LoadFromAssemblyPath(Path.GetFullPath(path)));
            if (m_entryPoint == null && assembly.EntryPoint != null)
                m_entryPoint = assembly;
            return assembly;
        }

        public Lmr.Assembly TryGetEntryPointAssembly() { return m_entryPoint; }

        public Lmr.Assembly GetSystemAssembly() { return WrapAssembly(m_context.CoreAssembly); }

        public Lmr.Assembly ResolveAssembly(Lmr.AssemblyName name, bool throwOnError = true)
        {
            try
            {
                return WrapAssembly(m_context.LoadFromAssemblyName(name.Inner));
            }
            catch (FileNotFoundException) when (!throwOnError)
            {
                return null;
            }
        }

        public Lmr.Type GetKnownTypeNoThrow(KnownType knownType)
        {
            try
            {
                return GetKnownType(knownType);
            }
            catch (TypeLoadException)
            {
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>The manifest module of the assembly in <paramref name="fileName"/>, loading it if needed.</summary>
        public Lmr.Module ResolveModule(string fileName)
        {
            return LoadAssemblyFromFile(fileName).ManifestModule;
        }

        public Lmr.Type GetBuiltInType(CorElementType elementType)
        {
            return Wrap(GetCoreType(elementType));
        }

        public Lmr.Type GetKnownType(KnownType knownType)
        {
            // Aliases share a value; the member that carries the name is the one to read.
            var name = typeof(KnownType).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => (KnownType)f.GetValue(null) == knownType)
                .SelectMany(f => f.GetCustomAttributes(typeof(KnownTypeNameAttribute), false).Cast<KnownTypeNameAttribute>())
                .FirstOrDefault();
            if (name == null)
                throw new ArgumentException("No type is known as " + knownType, nameof(knownType));
            System.Type type = m_context.CoreAssembly.GetType(name.FullName, false);
            if (type == null)
            {
                // A few well-known types live outside mscorlib (System.dll, System.Core.dll ...).
                type = m_context.GetAssemblies().Select(a => a.GetType(name.FullName, false)).FirstOrDefault(t => t != null);
            }
            if (type == null)
                throw new TypeLoadException("The known type " + name.FullName + " is not in the system assembly.");
            return Wrap(type);
        }

        internal System.Type GetCoreType(CorElementType elementType)
        {
            string name;
            switch (elementType)
            {
                case CorElementType.Void: name = "Void"; break;
                case CorElementType.Bool: name = "Boolean"; break;
                case CorElementType.Char: name = "Char"; break;
                case CorElementType.SByte: name = "SByte"; break;
                case CorElementType.Byte: name = "Byte"; break;
                case CorElementType.Short: name = "Int16"; break;
                case CorElementType.UShort: name = "UInt16"; break;
                case CorElementType.Int: name = "Int32"; break;
                case CorElementType.UInt: name = "UInt32"; break;
                case CorElementType.Long: name = "Int64"; break;
                case CorElementType.ULong: name = "UInt64"; break;
                case CorElementType.Float: name = "Single"; break;
                case CorElementType.Double: name = "Double"; break;
                case CorElementType.String: name = "String"; break;
                case CorElementType.IntPtr: name = "IntPtr"; break;
                case CorElementType.UIntPtr: name = "UIntPtr"; break;
                case CorElementType.Object: name = "Object"; break;
                case CorElementType.TypedByRef: name = "TypedReference"; break;
                case CorElementType.Type: name = "Type"; break;
                case CorElementType.Enum: name = "Enum"; break;
                case CorElementType.ValueType: name = "ValueType"; break;
                case CorElementType.Array: name = "Array"; break;
                default: throw new ArgumentException(elementType + " is not a built-in type.", nameof(elementType));
            }
            return m_context.CoreAssembly.GetType("System." + name, true);
        }

        // ---- wrapping MetadataLoadContext objects in the LMR classes ----

        internal Lmr.Assembly WrapAssembly(Assembly assembly)
        {
            if (assembly == null) return null;
            return (Lmr.Assembly)m_wrappers.GetOrAdd(assembly, a => new MetadataOnlyAssembly(this, (Assembly)a));
        }

        internal MetadataOnlyModule WrapModule(Module module)
        {
            if (module == null) return null;
            return (MetadataOnlyModule)m_wrappers.GetOrAdd(module, m => new MetadataOnlyModule(this, (Module)m));
        }

        internal Lmr.Type Wrap(System.Type type)
        {
            if (type == null) return null;
            object found;
            if (m_wrappers.TryGetValue(type, out found)) return (Lmr.Type)found;
            Lmr.Type created;
            if (type.IsArray && type.GetElementType().MakeArrayType() == type)
            {
                created = Factory.CreateVectorType((MetadataOnlyCommonType)Wrap(type.GetElementType()));
            }
            else if (type.IsGenericType && !type.IsGenericTypeDefinition)
            {
                created = Factory.CreateGenericType(WrapModule(type.Module), new Token(type.MetadataToken), Wrap(type.GetGenericArguments()));
            }
            else if (!type.HasElementType && !type.IsGenericParameter)
            {
                created = Factory.CreateSimpleType(WrapModule(type.Module), new Token(type.MetadataToken));
            }
            else
            {
                created = new MetadataOnlyCommonType(WrapModule(type.Module), type);
            }
            return (Lmr.Type)m_wrappers.GetOrAdd(type, created);
        }

        internal Lmr.Type[] Wrap(System.Type[] types)
        {
            return types == null ? null : types.Select(Wrap).ToArray();
        }

        internal Lmr.MethodBase WrapMethod(MethodBase method)
        {
            if (method == null) return null;
            object found;
            if (m_wrappers.TryGetValue(method, out found)) return (Lmr.MethodBase)found;
            System.Type declaring = method.DeclaringType;
            Lmr.Type[] typeArgs = declaring != null && declaring.IsGenericType ? Wrap(declaring.GetGenericArguments()) : null;
            Lmr.Type[] methodArgs = method.IsGenericMethod && !method.IsGenericMethodDefinition ? Wrap(method.GetGenericArguments()) : null;
            // The runtime's methods of an array type have no MethodDef token to create them from.
            var arrayMethod = declaring != null && declaring.IsArray ? new MetadataOnlyMethodInfo(WrapModule(method.Module), method) : null;
            Lmr.MethodBase created = arrayMethod == null ? Factory.CreateMethodOrConstructor(WrapModule(method.Module), new Token(method.MetadataToken), typeArgs, methodArgs)
                : method is ConstructorInfo ? new MetadataOnlyConstructorInfo(arrayMethod) : (Lmr.MethodBase)arrayMethod;
            return (Lmr.MethodBase)m_wrappers.GetOrAdd(method, created);
        }

        internal Lmr.FieldInfo WrapField(FieldInfo field)
        {
            if (field == null) return null;
            return (Lmr.FieldInfo)m_wrappers.GetOrAdd(field, f => new MetadataOnlyFieldInfo(this, (FieldInfo)f));
        }

        internal Lmr.MemberInfo WrapMember(MemberInfo member)
        {
            if (member == null) return null;
            if (member is System.Type) return Wrap((System.Type)member);
            if (member is MethodBase) return WrapMethod((MethodBase)member);
            if (member is FieldInfo) return WrapField((FieldInfo)member);
            if (member is PropertyInfo) return new MetadataOnlyPropertyInfo(this, (PropertyInfo)member);
            throw new ArgumentException("Unknown member kind " + member.MemberType, nameof(member));
        }

        internal IList<Lmr.CustomAttributeData> WrapAttributes(IList<CustomAttributeData> attributes)
        {
            return attributes.Select(a => new Lmr.CustomAttributeData(
                (Lmr.ConstructorInfo)WrapMethod(a.Constructor),
                a.ConstructorArguments.Select(WrapArgument).ToList(),
                a.NamedArguments.Select(n => new Lmr.CustomAttributeNamedArgument(WrapMember(n.MemberInfo), WrapArgument(n.TypedValue))).ToList()))
                .ToList();
        }

        Lmr.CustomAttributeTypedArgument WrapArgument(CustomAttributeTypedArgument argument)
        {
            object value = argument.Value;
            if (value is System.Type)
                value = Wrap((System.Type)value);
            else if (value is IEnumerable<CustomAttributeTypedArgument>)
                value = ((IEnumerable<CustomAttributeTypedArgument>)value).Select(WrapArgument).ToList().AsReadOnly();
            return new Lmr.CustomAttributeTypedArgument(Wrap(argument.ArgumentType), value);
        }

        internal static System.Type Unwrap(Lmr.Type type) { return type == null ? null : type.UnderlyingMetadataType; }

        internal static System.Type[] Unwrap(Lmr.Type[] types) { return types == null ? null : types.Select(Unwrap).ToArray(); }

        internal static BindingFlags Flags(Lmr.BindingFlags flags) { return (BindingFlags)(int)flags; }

        public void Dispose() { m_context.Dispose(); }
    }
}
