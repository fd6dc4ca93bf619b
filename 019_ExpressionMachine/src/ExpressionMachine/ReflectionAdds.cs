/*
 * Provides static helpers that classify debugger metadata types and methods, and that find the
 * type universe owning a metadata object. The type-universe lookups for modules, types, methods
 * and fields all reduce to the owning assembly, which is cast to IAssembly2 to read its universe.
 */
namespace System.Reflection.Adds
{
	using Microsoft.VisualStudio.Debugger.Machine.Plugins.Interpreter;
	using Microsoft.VisualStudio.Debugger.Machine.Plugins.TypeSystem;
	using Microsoft.VisualStudio.Debugger.Metadata;
	using Microsoft.VisualStudio.Debugger.Symbols;
	using System;
	using RuntimeMemberTypes = Microsoft.VisualStudio.Debugger.Metadata.RuntimeMemberTypes;
	using ConstructorInfo = Microsoft.VisualStudio.Debugger.Metadata.ConstructorInfo;
	using MethodInfo = Microsoft.VisualStudio.Debugger.Metadata.MethodInfo;
	using MemberInfo = Microsoft.VisualStudio.Debugger.Metadata.MemberInfo;
	using FieldInfo = Microsoft.VisualStudio.Debugger.Metadata.FieldInfo;
	using PropertyInfo = Microsoft.VisualStudio.Debugger.Metadata.PropertyInfo;
	using EventInfo = Microsoft.VisualStudio.Debugger.Metadata.EventInfo;
	using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;
	using CallingConventions = Microsoft.VisualStudio.Debugger.Metadata.CallingConventions;
	using Assembly = Microsoft.VisualStudio.Debugger.Metadata.Assembly;

	internal static class LmrPlumbing
	{
		public static bool IsVector(Type type)
		{
			// A type that does not implement ITypeForInterpreter yields false here instead of
			// throwing.
			ITypeForInterpreter interpreterType = type as ITypeForInterpreter;
			return interpreterType != null && interpreterType.IsVector;
		}

		public static bool IsObjectReferenceType(Type type)
		{
			// Managed pointer types are not object reference types (even though they appear that way in the metadata).
			if (type.IsValueType || type.IsPointer || type.IsByRef)
			{
				return false;
			}

			// For example, array types are reference types.
			return true;
		}

		public static bool IsConstructor(MethodBase method)
		{
			// Both checks must pass, so a ConstructorInfo whose attributes lack RTSpecialName
			// still returns false.
			return method is ConstructorInfo && (method.Attributes & MethodAttributes.RTSpecialName) == MethodAttributes.RTSpecialName;
		}

		/// <summary>
		/// The assembly must implement IAssembly2, otherwise the cast throws InvalidCastException.
		/// </summary>
		public static ITypeUniverse GetTypeUniverseForAssembly(Microsoft.VisualStudio.Debugger.Metadata.Assembly a) { return ((IAssembly2)a).TypeUniverse; }

		/// <summary>
		/// Module and type lookups reach the assembly through their Assembly property, while method
		/// and field lookups reach it through Module.
		/// </summary>
		public static ITypeUniverse GetTypeUniverseForModule(Module m) { return GetTypeUniverseForAssembly(m.Assembly); }
		public static ITypeUniverse GetTypeUniverseForType(Type t) { return GetTypeUniverseForAssembly(t.Assembly); }
		/// <summary>
		/// Declared as an extension method, so it can also be called as
		/// method.GetTypeUniverseForMethod().
		/// </summary>
		public static ITypeUniverse GetTypeUniverseForMethod(this MethodBase m) { return GetTypeUniverseForAssembly(m.Module.Assembly); }
		public static ITypeUniverse GetTypeUniverseForField(FieldInfo f) { return GetTypeUniverseForAssembly(f.Module.Assembly); }
	}
}
