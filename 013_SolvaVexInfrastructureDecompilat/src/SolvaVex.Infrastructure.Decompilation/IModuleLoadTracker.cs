/*
 * Contract that resolves module paths by name and MVID, lists loaded assemblies by simple name and
 * raises ModuleLoaded.
 */
using System;
using System.Collections.Generic;

namespace SolvaVex.Infrastructure.Decompilation
{
    public interface IModuleLoadTracker
    {
        string GetModulePath(string moduleName, Guid mvid);
        IEnumerable<string> GetLoadedAssembliesBySimpleName(string simpleAssemblyName);
        event EventHandler ModuleLoaded;
    }
}
