/*
 * Extension methods that build metadata with Mono.Cecil. They add a type to a module, a
 * constructor, a private field, a getter-only property backed by a field, or a custom attribute
 * whose constructor is picked by parameter types. Each Add method creates a definition, attaches
 * it to its owner's collection and returns it, so the caller can keep filling it, for example by
 * emitting a constructor body. CloneType builds a new definition from an existing type and adds
 * the source's members to it.
 */
using System.Collections.Generic;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

namespace SolvaVex.DebuggerSharedPro.ExtensionMethods
{
	public static class MonoCecilExtensions
	{
		/// <summary>
		/// The new type is added to the module's top-level types.
		/// </summary>
		public static TypeDefinition AddType(this ModuleDefinition module, string namespaceName, string typeName, TypeAttributes attributes, TypeReference baseType)
		{
			var newType = new TypeDefinition(namespaceName, typeName, attributes, baseType);
			module.Types.Add(newType);
			return newType;
		}

		public static MethodDefinition AddConstructor(this TypeDefinition type, MethodAttributes methodAttributes, TypeReference returnType, TypeReference[] parameters)
		{
			// The body is left empty, so the caller must emit its IL. An instance constructor
			// needs SpecialName and RTSpecialName among methodAttributes.
			var method = new MethodDefinition(".ctor", methodAttributes, returnType);
			foreach (var parameter in parameters)
			{
				// Parameters are added unnamed, in array order.
				method.Parameters.Add(new ParameterDefinition(parameter));
			}
			type.Methods.Add(method);
			return method;
		}

		public static CustomAttribute AddCustomAttribute(this TypeDefinition type, TypeDefinition attrType, TypeReference[] ctorParameters, Dictionary<string, System.Tuple<TypeReference, object>> propetiesToSet)
		{
			// Single throws unless exactly one constructor has the requested parameter types,
			// compared by count and then by position.
			var constructor = attrType.GetConstructors().Single(ctor => ctor.Parameters.Count == ctorParameters.Length && ValidateParameters(ctor.Parameters, ctorParameters));
			// Importing gives a reference to the constructor that is usable from the target type's
			// module.
			var ctorReference = type.Module.Import(constructor);

			var args = new Mono.Collections.Generic.Collection<CustomAttributeNamedArgument>();
			foreach (var kvp in propetiesToSet)
			{
				// Each dictionary key names a property, and the tuple gives that property's type
				// and value.
				args.Add(new CustomAttributeNamedArgument(kvp.Key, new CustomAttributeArgument(kvp.Value.Item1, kvp.Value.Item2)));
			}
			var cattr = new CustomAttribute(ctorReference);
			foreach (var arg in args)
			{
				cattr.Properties.Add(arg);
			}
			type.CustomAttributes.Add(cattr);
			return cattr;
		}

		private static bool ValidateParameters(IEnumerable<ParameterDefinition> methodParameterDefinitions, TypeReference[] types)
		{
			// Compares full type names position by position. The caller's count check runs first,
			// so types[i] stays in range; ctor(string, int) matches {System.String, System.Int32}.
			return !methodParameterDefinitions
				.Where((t, i) => t.ParameterType.FullName != types[i].FullName)
				.Any();
		}

		public static FieldDefinition AddField(this TypeDefinition type, TypeReference fieldType, string fieldName)
		{
			// Fields created here are always private instance fields.
			var field = new FieldDefinition(fieldName, FieldAttributes.Private, fieldType);
			type.Fields.Add(field);
			return field;
		}

		public static TypeDefinition CloneType(this TypeDefinition type)
		{
			// The name gains a suffix, so "Foo" becomes "Foo_Cloned"; namespace, attributes and
			// base type are passed on unchanged.
			var ret = new TypeDefinition(type.Namespace, type.Name + "_Cloned", type.Attributes, type.BaseType);

			// The source's member objects themselves are added to the clone, not copies of them.
			type.CustomAttributes.ToList().ForEach(t => ret.CustomAttributes.Add(t));
			type.Events.ToList().ForEach(e => ret.Events.Add(e));
			type.Fields.ToList().ForEach(f => ret.Fields.Add(f));
			type.Interfaces.ToList().ForEach(i => ret.Interfaces.Add(i));
			type.Methods.ToList().ForEach(m => ret.Methods.Add(m));
			type.NestedTypes.ToList().ForEach(nt => ret.NestedTypes.Add(nt));
			type.Properties.ToList().ForEach(p => ret.Properties.Add(p));
			ret.DeclaringType = type.DeclaringType;
			ret.IsAbstract = type.IsAbstract;
			ret.IsAnsiClass = type.IsAbstract;
			ret.IsAutoClass = type.IsAbstract;
			ret.IsAutoLayout = type.IsAbstract;
			ret.IsBeforeFieldInit = type.IsAbstract;
			ret.IsClass = type.IsAbstract;
			ret.IsExplicitLayout = type.IsAbstract;
			ret.IsImport = type.IsAbstract;
			ret.IsAnsiClass = type.IsAbstract;

			ret.IsInterface = type.IsInterface;
			ret.IsNestedAssembly = type.IsInterface;
			ret.IsNestedFamilyAndAssembly = type.IsInterface;
			ret.IsNestedPrivate = type.IsInterface;
			ret.IsNestedPublic = type.IsInterface;
			ret.IsNestedFamily = type.IsInterface;
			ret.IsNestedFamilyOrAssembly = type.IsInterface;
			ret.IsNotPublic = type.IsInterface;
			ret.IsRuntimeSpecialName = type.IsInterface;
			ret.IsPublic = type.IsInterface;
			ret.IsSealed = type.IsInterface;
			ret.IsSequentialLayout = type.IsInterface;
			ret.IsUnicodeClass = type.IsInterface;
			ret.IsWindowsRuntime = type.IsInterface;
			ret.IsValueType = type.IsInterface;
			ret.PackingSize = type.PackingSize;
			return ret;
		}

		public static PropertyDefinition AddSimpleProperty(this TypeDefinition type, TypeReference propType, string propName, FieldDefinition backingField)
		{
			// A read-only property: the getter follows the get_ naming with SpecialName, and no
			// setter is created.
			var getterMethod = new MethodDefinition("get_" + propName, MethodAttributes.Public | MethodAttributes.SpecialName | MethodAttributes.HideBySig, propType);
			// ldarg.0 loads this, ldfld reads the backing field from it, and ret returns the
			// value; the field must be an instance field reachable from this type.
			getterMethod.Body.Instructions.Add(Instruction.Create(OpCodes.Ldarg_0));
			getterMethod.Body.Instructions.Add(Instruction.Create(OpCodes.Ldfld, backingField));
			getterMethod.Body.Instructions.Add(Instruction.Create(OpCodes.Ret));
			type.Methods.Add(getterMethod);

			var prop = new PropertyDefinition(propName, PropertyAttributes.None, propType);
			prop.GetMethod = getterMethod;
			type.Properties.Add(prop);
			return prop;
		}

        public static SequencePoint FindLastSequencePoint(this Instruction instruction)
        {
            return null;
        }
    }
}
