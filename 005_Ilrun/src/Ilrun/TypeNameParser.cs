using System;
using System.Collections.Generic;
using System.Reflection.Adds;
using System.Text;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    /// <summary>
    /// Finds the type a reflection type name names (as Type.GetType takes it): "Ns.Outer+Inner", generic arguments
    /// in [[...]], array, pointer and by-ref suffixes, and an optional ", AssemblyName". A name without an assembly is
    /// looked up in the given module, then the system assembly, then the entry point assembly.
    /// </summary>
    internal static class TypeNameParser
    {
        internal static Type ParseTypeName(ITypeUniverse universe, Module defaultModule, string name, bool throwOnError)
        {
            Type result = null;
            try
            {
                int position = 0;
                result = Parse(universe, defaultModule, name, ref position, false);
                if (result == null && throwOnError)
                {
                    throw new TypeLoadException("Could not load type '" + name + "'.");
                }
            }
            catch (ArgumentException) when (!throwOnError)
            {
            }
            catch (TypeLoadException) when (!throwOnError)
            {
            }
            return result;
        }

        private static Type Parse(ITypeUniverse universe, Module defaultModule, string text, ref int position, bool nested)
        {
            var name = new StringBuilder();
            List<Type> typeArgs = null;
            var suffixes = new List<string>();

            while (position < text.Length)
            {
                char c = text[position];
                if (c == '\\' && position + 1 < text.Length)
                {
                    name.Append(text[position + 1]);
                    position += 2;
                }
                else if (c == '[' && position + 1 < text.Length && text[position + 1] == '[' && typeArgs == null)
                {
                    typeArgs = ParseTypeArguments(universe, defaultModule, text, ref position);
                }
                else if (c == '[' || c == '*' || c == '&')
                {
                    int end = c == '[' ? text.IndexOf(']', position) : position;
                    if (end < 0)
                    {
                        throw new ArgumentException("Unbalanced brackets in type name " + text);
                    }
                    suffixes.Add(text.Substring(position, end - position + 1));
                    position = end + 1;
                }
                else if (c == ',' || (nested && c == ']'))
                {
                    break;
                }
                else
                {
                    name.Append(c);
                    position++;
                }
            }

            string assemblyName = null;
            if (position < text.Length && text[position] == ',')
            {
                int end = nested ? text.IndexOf(']', position) : text.Length;
                assemblyName = text.Substring(position + 1, end - position - 1).Trim();
                position = end;
            }

            Type type = FindType(universe, defaultModule, name.ToString().Trim(), assemblyName);
            if (type == null)
            {
                return null;
            }
            if (typeArgs != null)
            {
                type = type.MakeGenericType(typeArgs.ToArray());
            }
            foreach (string suffix in suffixes)
            {
                if (suffix == "*")
                {
                    type = type.MakePointerType();
                }
                else if (suffix == "&")
                {
                    type = type.MakeByRefType();
                }
                else if (suffix == "[]")
                {
                    type = type.MakeArrayType();
                }
                else
                {
                    type = type.MakeArrayType(suffix.Length - 1);
                }
            }
            return type;
        }

        private static List<Type> ParseTypeArguments(ITypeUniverse universe, Module defaultModule, string text, ref int position)
        {
            var args = new List<Type>();
            position++; // the outer '['
            while (position < text.Length && text[position] != ']')
            {
                if (text[position] == ',' || text[position] == ' ')
                {
                    position++;
                    continue;
                }
                bool bracketed = text[position] == '[';
                if (bracketed)
                {
                    position++;
                }
                Type arg = Parse(universe, defaultModule, text, ref position, true);
                if (arg == null)
                {
                    throw new TypeLoadException("Could not load a type argument of '" + text + "'.");
                }
                args.Add(arg);
                if (bracketed && position < text.Length && text[position] == ']')
                {
                    position++;
                }
            }
            position++; // the outer ']'
            return args;
        }

        private static Type FindType(ITypeUniverse universe, Module defaultModule, string typeName, string assemblyName)
        {
            if (assemblyName != null)
            {
                Assembly assembly = universe.ResolveAssembly(new AssemblyName(assemblyName));
                return assembly == null ? null : assembly.GetType(typeName, false);
            }
            Type type = defaultModule == null ? null : defaultModule.GetType(typeName, false, false);
            if (type == null)
            {
                type = universe.GetSystemAssembly().GetType(typeName, false);
            }
            if (type == null)
            {
                Assembly entryPoint = universe.TryGetEntryPointAssembly();
                type = entryPoint == null ? null : entryPoint.GetType(typeName, false);
            }
            return type;
        }
    }
}
