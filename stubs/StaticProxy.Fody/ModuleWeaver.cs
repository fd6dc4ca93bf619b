// Stand-in for StaticProxy.Fody's ModuleWeaver (the Fody add-in is not served). StaticProxy.Fody weaves a proxy into
// each type marked [StaticProxy]; JittedCodeModuleWeaver runs it over the expression evaluator's compiled query, whose
// types the project never marks. This stand-in finds the marked types; a module holding one cannot be woven here.
using System;
using System.Linq;
using Mono.Cecil;

namespace StaticProxy.Fody
{
    public class ModuleWeaver
    {
        private const string StaticProxyAttributeName = "StaticProxyAttribute";

        public ModuleDefinition ModuleDefinition { get; set; }

        public IAssemblyResolver AssemblyResolver { get; set; }

        public void Execute()
        {
            var typesToProxy = ModuleDefinition.GetTypes()
                .Where(type => type.CustomAttributes.Any(attribute => attribute.AttributeType.Name == StaticProxyAttributeName))
                .Select(type => type.FullName)
                .ToList();
            if (typesToProxy.Count > 0)
            {
                throw new InvalidOperationException(
                    $"StaticProxy weaving of {string.Join(", ", typesToProxy)} needs the StaticProxy.Fody add-in");
            }
        }
    }
}
