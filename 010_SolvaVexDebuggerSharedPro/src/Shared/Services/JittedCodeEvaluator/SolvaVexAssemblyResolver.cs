using System.Collections.Generic;
using System.IO;
using Mono.Cecil;

namespace SolvaVex.DebuggerSharedPro.Services.JittedCodeEvaluator
{
    /// <summary>
    /// Resolves the assemblies that the expression evaluator's compiled query references, for reading and weaving it:
    /// those beside the query (the expression evaluator writes it beside the assemblies it copied), in the given folders
    /// (the extension's, which holds the probe), then where Mono.Cecil looks by default (the framework's).
    /// </summary>
    internal class SolvaVexAssemblyResolver : DefaultAssemblyResolver
    {
        public SolvaVexAssemblyResolver(string queryAssemblyPath, List<string> searchDirectories)
        {
            AddSearchDirectory(Path.GetDirectoryName(Path.GetFullPath(queryAssemblyPath)));
            foreach (var directory in searchDirectories)
            {
                AddSearchDirectory(directory);
            }
        }
    }
}
