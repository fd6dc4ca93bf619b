using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace SolvaVex.DebuggerSharedPro.Services.JittedCodeEvaluator
{
    /// <summary>
    /// Adds System.Runtime.CompilerServices.IgnoresAccessChecksToAttribute to a module (the framework declares it
    /// nowhere; the runtime honours it by name): the woven query names each referenced assembly in one, so it may
    /// reach their non-public members.
    /// </summary>
    internal static class IgnoresAccessChecksToAttributeProvider
    {
        private const string Namespace = "System.Runtime.CompilerServices";
        private const string Name = "IgnoresAccessChecksToAttribute";

        public static TypeDefinition Add(ModuleDefinition module)
        {
            var existing = module.GetType(Namespace, Name);
            if (existing != null)
            {
                return existing;
            }

            var attributeType = new TypeDefinition(Namespace, Name,
                TypeAttributes.NotPublic | TypeAttributes.Class | TypeAttributes.Sealed | TypeAttributes.BeforeFieldInit,
                module.ImportReference(typeof(System.Attribute)));

            var usage = new CustomAttribute(module.ImportReference(typeof(System.AttributeUsageAttribute).GetConstructor(new[] { typeof(System.AttributeTargets) })));
            usage.ConstructorArguments.Add(new CustomAttributeArgument(module.ImportReference(typeof(System.AttributeTargets)), System.AttributeTargets.Assembly));
            usage.Properties.Add(new CustomAttributeNamedArgument(nameof(System.AttributeUsageAttribute.AllowMultiple), new CustomAttributeArgument(module.TypeSystem.Boolean, true)));
            attributeType.CustomAttributes.Add(usage);

            var assemblyNameField = new FieldDefinition("<AssemblyName>k__BackingField", FieldAttributes.Private | FieldAttributes.InitOnly, module.TypeSystem.String);
            attributeType.Fields.Add(assemblyNameField);

            var getter = new MethodDefinition("get_AssemblyName",
                MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName, module.TypeSystem.String);
            var getterIl = getter.Body.GetILProcessor();
            getterIl.Emit(OpCodes.Ldarg_0);
            getterIl.Emit(OpCodes.Ldfld, assemblyNameField);
            getterIl.Emit(OpCodes.Ret);
            attributeType.Methods.Add(getter);
            attributeType.Properties.Add(new PropertyDefinition("AssemblyName", PropertyAttributes.None, module.TypeSystem.String) { GetMethod = getter });

            var constructor = new MethodDefinition(".ctor",
                MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName | MethodAttributes.RTSpecialName, module.TypeSystem.Void);
            constructor.Parameters.Add(new ParameterDefinition("assemblyName", ParameterAttributes.None, module.TypeSystem.String));
            var baseConstructor = module.ImportReference(typeof(System.Attribute).GetConstructors(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Single(c => c.GetParameters().Length == 0));
            var il = constructor.Body.GetILProcessor();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Call, baseConstructor);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Stfld, assemblyNameField);
            il.Emit(OpCodes.Ret);
            attributeType.Methods.Add(constructor);

            module.Types.Add(attributeType);
            return attributeType;
        }
    }
}
