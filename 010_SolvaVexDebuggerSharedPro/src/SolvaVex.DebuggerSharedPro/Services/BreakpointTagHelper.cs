/*
 * Writes a breakpoint's identifier and extra data into its Tag string as a fixed prefix followed
 * by JSON with embedded type names, and reads them back. Because TypeNameHandling.Auto lets the
 * JSON choose which type is created, parsing first checks every $type property. The text is
 * accepted only when each $type names a type defined in one of three assemblies: those holding the
 * two breakpoint types and this helper.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using DebuggerShared.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SolvaVex.DebuggerSharedPro.Services
{
    public static class BreakpointTagHelper
    {
        public static bool TryParse(string s, out BreakpointIdentifier identifier, out BreakpointInfoAdditionalDataBase additionalDataBase)
        {
            try
            {
                // The checks run in order, so the type scan only sees text that carries the
                // prefix; a JSON error during the scan is caught below like any other failure.
                if (!String.IsNullOrWhiteSpace(s) && s.StartsWith(SolvaVexPrefix) && HasOnlyOwnTypeNames(s.Substring(SolvaVexPrefix.Length)))
                {
                    TagPropertiesContainer container = JsonConvert.DeserializeObject<TagPropertiesContainer>(s.Substring(SolvaVexPrefix.Length), new JsonSerializerSettings()
                    {
                        TypeNameHandling = TypeNameHandling.Auto
                    });

                    // A JSON literal null deserializes to a null container and counts as a
                    // failure.
                    if (container != null)
                    {
                        identifier = container.Identifier;
                        additionalDataBase = container.AdditionalData;
                        return true;
                    }
                }
            }
            catch
            {
                // Do nothing, lets return null if parsing failed
            }

            // Both outputs are null on every failure path, including exceptions.
            identifier = null;
            additionalDataBase = null;
            return false;
        }

        private static bool HasOnlyOwnTypeNames(string json)
        {
            JContainer root = JToken.Parse(json) as JContainer;
            // A scalar root has no properties, so it passes here and is left to deserialization.
            if (root == null)
                return true;

            foreach (JProperty property in root.Descendants().OfType<JProperty>())
            {
                if (property.Name == "$type" &&
                    !IsOwnType(property.Value.Type == JTokenType.String ? (string)property.Value : null))
                    return false;
            }
            return true;
        }

        private static bool IsOwnType(string typeName)
        {
            if (typeName == null)
                return false;

            // Finds the first comma outside square brackets, which separates the type name from
            // the assembly name; for "Ns.Foo`1[[Ns.Bar, LibB]], LibA" the split falls before LibA.
            int depth = 0;
            int split = -1;
            for (int i = 0; i < typeName.Length && split < 0; i++)
            {
                char c = typeName[i];
                if (c == '[') depth++;
                else if (c == ']') depth--;
                else if (c == ',' && depth == 0) split = i;
            }
            if (split < 0)
                return false;

            string name = typeName.Substring(0, split).Trim();
            // AssemblyName keeps only the simple name, so version and culture are not compared.
            string assemblyName = new AssemblyName(typeName.Substring(split + 1).Trim()).Name;
            Assembly[] ownAssemblies =
            {
                typeof(BreakpointInfoAdditionalDataBase).Assembly,
                typeof(BreakpointIdentifier).Assembly,
                typeof(BreakpointTagHelper).Assembly
            };

            foreach (Assembly assembly in ownAssemblies)
            {
                // The type must come from an assembly with that name and also resolve in it;
                // GetType with false returns null instead of throwing.
                if (String.Equals(assembly.GetName().Name, assemblyName, StringComparison.OrdinalIgnoreCase) &&
                    assembly.GetType(name, false) != null)
                    return true;
            }
            return false;
        }

        public static string ToString(BreakpointIdentifier identifier, BreakpointInfoAdditionalDataBase additionalDataBase)
        {
            // Auto writes $type only where the runtime type differs from the declared one, such as
            // a subclass of the additional-data base.
            return SolvaVexPrefix + JsonConvert.SerializeObject(new TagPropertiesContainer(identifier, additionalDataBase), new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.Auto
            });
        }

        [DataContract]
        private class TagPropertiesContainer
        {
            public TagPropertiesContainer(BreakpointIdentifier identifier, BreakpointInfoAdditionalDataBase additionalData)
            {
                Identifier = identifier;
                AdditionalData = additionalData;
            }

            [DataMember]
            public BreakpointIdentifier Identifier { get; private set; }

            [DataMember]
            public BreakpointInfoAdditionalDataBase AdditionalData { get; private set; }

            public string Prefix { get; private set; }
        }

        public static string SolvaVexPrefix = "SolvaVexPrefix";
    }
}
