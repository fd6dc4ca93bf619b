using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using SolvaVex.Infrastructure.Decompilation;
using SolvaVex.StatementVisualization;
using Xunit;

namespace SolvaVex.Tests.StatementVisualization
{
    public class CompilationCacheTests
    {
        [Fact]
        public void ADebuggedAssemblyIsCompiledWithItsReferencesOnceThenTakenFromTheCache()
        {
            var folder = Path.Combine(Path.GetTempPath(), "SolvaVexCompilationCache", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var mscorlib = typeof(object).Assembly.Location;
            var core = Emit(folder, "Warehouse.Core", "namespace Warehouse { public class Stock { private int _count; } }", mscorlib);
            var app = Emit(folder, "Warehouse", "namespace Warehouse { public class Shelf : Stock { private string _label; } }", mscorlib, core);
            var tracker = new LoadedModules(mscorlib, core, app);

            var creator = new CompilationCreatorBase(tracker);
            var compilation = creator.GetOrCreateCompilation(app);

            var shelf = compilation.GetTypeByMetadataName("Warehouse.Shelf");
            Assert.Equal("Warehouse.Stock", shelf.BaseType.ToDisplayString());
            Assert.NotEqual(TypeKind.Error, shelf.BaseType.TypeKind);
            Assert.Single(shelf.GetMembers("_label"));                 // private members are there, for the locals
            Assert.Single(shelf.BaseType.GetMembers("_count"));
            Assert.Equal(new[] { "Warehouse", "Warehouse.Core", "mscorlib" }.OrderBy(n => n),
                compilation.References.Select(r => compilation.GetAssemblyOrModuleSymbol(r).Name).OrderBy(n => n));

            Assert.Same(compilation, creator.GetOrCreateCompilation(app));
            Assert.Null(creator.GetOrCreateCompilation(Path.Combine(folder, "NotLoaded.dll")));
            Directory.Delete(folder, true);
        }

        private static string Emit(string folder, string name, string source, params string[] references)
        {
            var path = Path.Combine(folder, name + ".dll");
            var result = CSharpCompilation.Create(name, new[] { CSharpSyntaxTree.ParseText(source) },
                    references.Select(r => MetadataReference.CreateFromFile(r)),
                    new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary))
                .Emit(path);
            Assert.True(result.Success, string.Join("\n", result.Diagnostics));
            return path;
        }

        /// <summary>
        /// The debugger's part: the paths of the modules loaded in the debugged process
        /// </summary>
        private class LoadedModules : IModuleLoadTracker
        {
            private readonly string[] _paths;

            public LoadedModules(params string[] paths)
            {
                _paths = paths;
            }

            public IEnumerable<string> GetLoadedAssembliesBySimpleName(string simpleAssemblyName) =>
                _paths.Where(p => Path.GetFileNameWithoutExtension(p) == simpleAssemblyName);

            public string GetModulePath(string moduleName, Guid mvid) => _paths.FirstOrDefault(p => Path.GetFileName(p) == moduleName);

            public event EventHandler ModuleLoaded = delegate { };
        }
    }
}
