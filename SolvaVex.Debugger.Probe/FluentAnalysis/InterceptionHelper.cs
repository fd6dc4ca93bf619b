using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace P_F_A.Debugger.Probe.Interception
{
    /// <summary>
    /// Runs a woven query assembly inside the debugged program: the expression evaluator compiled the query as
    /// <c>&lt;&gt;x.&lt;&gt;m0</c>, a method that (its parameters removed by JittedCodeModuleWeaver) returns the query as a
    /// delegate over the values it reads; the helper closes its generic parameters and calls the delegate with them.
    /// </summary>
    public static class InterceptionHelper
    {
        private const string QueryTypeName = "<>x";
        private const string QueryMethodName = "<>m0";

        private static readonly Dictionary<string, Assembly> _loadedAssemblies = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);

        public static object CallInspectionQueryMethod(string assemblyPath, object[] arguments, Type[] typeGenericArguments, Type[] methodGenericArguments)
        {
            var type = LoadOnce(assemblyPath).GetType(QueryTypeName, true);
            if (type.IsGenericTypeDefinition)
            {
                type = type.MakeGenericType(typeGenericArguments);
            }
            var method = type.GetMethod(QueryMethodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (method.IsGenericMethodDefinition)
            {
                method = method.MakeGenericMethod(methodGenericArguments);
            }
            try
            {
                var query = (Delegate)method.Invoke(null, new object[0]);
                return query.DynamicInvoke(arguments);
            }
            catch (TargetInvocationException exception) when (exception.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
                throw;
            }
        }

        /// <summary>Each woven file is a new assembly of the same name, so it is loaded from its bytes, once per file.</summary>
        private static Assembly LoadOnce(string assemblyPath)
        {
            lock (_loadedAssemblies)
            {
                if (!_loadedAssemblies.TryGetValue(assemblyPath, out var assembly))
                {
                    assembly = Assembly.Load(File.ReadAllBytes(assemblyPath));
                    _loadedAssemblies.Add(assemblyPath, assembly);
                }
                return assembly;
            }
        }
    }
}
