/*
 * Post-processes the assembly that Mono.Cecil read from Consts.PEPath. Weave clears the parameters
 * of method <>m0 on type <>x and runs the StaticProxy.Fody ModuleWeaver over the main module. It
 * then adds one IgnoresAccessChecksTo attribute per referenced assembly and writes the result to a
 * new file, running PEVerify only when asked. The remaining private helpers strip generic
 * parameters, clone types or adjust the <>m0 parameter list within the same module.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Mono.Cecil;
using Mono.Cecil.Rocks;
using SolvaVex.Infrastructure.Common;
using SolvaVex.DebuggerSharedPro.ExtensionMethods;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.ExpressionEvaluation;

namespace SolvaVex.DebuggerSharedPro.Services.JittedCodeEvaluator
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class JittedCodeModuleWeaver
    {
        public string Weave(AssemblyDefinition assemblyDefinition, IAssemblyResolver assemblyResolver, bool skipVerify = true)
        {
            var tempDebuggerPath = Consts.PEPath.Replace(".dll", $"_Transformed_{DateTime.Now.ToFileTime()}.dll");
            var innerWeaver = new StaticProxy.Fody.ModuleWeaver { ModuleDefinition = assemblyDefinition.MainModule, AssemblyResolver = assemblyResolver };

            // Runs before the inner weaver, so the weaver sees <>m0 without parameters. GetType
            // returns null and First throws if <>x or <>m0 is absent.
            RemoveParametersFromMainMethod(assemblyDefinition.MainModule);

            innerWeaver.Execute();

            // Runs after the weaver, so the loop also covers any assembly references the weaver
            // added.
            AddIgnoreAccessChecksAttribute(assemblyDefinition);

            assemblyDefinition.Write(tempDebuggerPath, new WriterParameters() { WriteSymbols = false });

            // skipVerify defaults to true, so verification happens only when a caller passes
            // false.
            if (!skipVerify)
            {
                PEVerifier.PEVerify(tempDebuggerPath);
            }

            return tempDebuggerPath;
        }

        private void RemoveGenericTypeDefinitaionFromNestedTypes(IEnumerable<TypeDefinition> types)
        {
            foreach (var type in types)
            {
                // Skipping <Module> with continue also skips its nested types. <>x keeps its own
                // generic parameters, but its nested types are still visited.
                if (type.Name == "<Module>")
                    continue;
                if (type.Name != "<>x")
                    RemoveGenericTypeDefinitaion(type);

                RemoveGenericTypeDefinitaionFromNestedTypes(type.NestedTypes);
            }
        }

        private void RemoveGenericTypeDefinitaion(TypeDefinition type)
        {
            type.GenericParameters.Clear();
        }

        private void RemoveGenericTypeDefinitaionFromNestedTypes(ModuleDefinition module)
        {
            // Builds a flat list of clones, then cuts the last seven characters, the length of
            // "_Cloned", from every name. It then re-adds all of them as top-level types.
            List<TypeDefinition> newTypes = new List<TypeDefinition>();
            CloneTypes(module.Types, newTypes);
            module.Types.Clear();
            newTypes.ForEach(
                type => { type.Name = type.Name.Substring(0, type.Name.Length - "_Cloned".Length); });
            newTypes.ForEach(type => { module.Types.Add(type); });
        }

        private static void CloneTypes(IEnumerable<TypeDefinition> types, List<TypeDefinition> clonedTypes)
        {
            foreach (var type in types)
            {
                // <>x and <Module> are added as they are rather than cloned, and <Module> is not
                // recursed into.
                if (type.Name == "<>x")
                {
                    clonedTypes.Add(type);
                }
                else
                {
                    if (type.Name == "<Module>")
                    {
                        clonedTypes.Add(type);
                        continue;
                    }
                    else
                    {
                        clonedTypes.Add(type.CloneType());
                    }
                }
                // Nested types are added to the same flat list, after their parent.
                CloneTypes(type.NestedTypes, clonedTypes);
            }
        }


        private void AddGenericTypeParameter(ModuleDefinition mainModule)
        {
            // Appends an unnamed Type[] parameter to <>m0.
            mainModule.GetType("<>x")
                    .Methods.First(m => m.Name == "<>m0").Parameters.Add(
                        new ParameterDefinition(mainModule.Import(typeof(Type[]))));
        }

        private void RemoveParametersFromMainMethod(ModuleDefinition mainModule)
        {
            mainModule.GetType("<>x")
                    .Methods.First(m => m.Name == "<>m0").Parameters.Clear();
        }

        private void RemoveCompilerGeneratedTypeParameterFromMainMethod(ModuleDefinition mainModule)
        {
            var method = mainModule.GetType("<>x")
                    .Methods.First(m => m.Name == "<>m0");
            // Removes parameters whose type name starts with "<". Decrementing i after RemoveAt
            // keeps the index on the element that shifted down: removing index 1 of three
            // re-checks the old index 2 at index 1.
            for (int i = 0; i < method.Parameters.Count; i++)
            {
                if (method.Parameters[i].ParameterType.Name.StartsWith("<"))
                {
                    method.Parameters.RemoveAt(i);
                    i--;
                }
            }
        }

        private void AddIgnoreAccessChecksAttribute(AssemblyDefinition assembly)
        {
            // The provider adds the attribute type to the module, and its first constructor is
            // imported for use.
            var constructorToCall = IgnoresAccessChecksToAttributeProvider.Add(assembly.MainModule).GetConstructors().First();
            var methodReference = assembly.MainModule.Import(constructorToCall);
            foreach (var assemblyNameReference in assembly.MainModule.AssemblyReferences)
            {
                var attribute = new CustomAttribute(methodReference);
                // Each attribute takes the referenced assembly's simple name as its only
                // constructor argument.
                attribute.ConstructorArguments.Add(new CustomAttributeArgument(assembly.MainModule.TypeSystem.String, assemblyNameReference.Name));
                assembly.CustomAttributes.Add(attribute);
            }
        }

        /// <summary>
        /// Adds a private static field named after the field's type name, so two fields of the same
        /// type would share a name.
        /// </summary>
        private static FieldDefinition AddPrivateStaticField(TypeDefinition typeToProxy, TypeReference typeOfField)
        {
            var fieldDefinition = new FieldDefinition(typeOfField.Name, FieldAttributes.Private |
                                                                        FieldAttributes.Static, typeOfField);
            typeToProxy.Fields.Add(fieldDefinition);
            return fieldDefinition;
        }
    }
}
