/*
 * Maps a method token and an IL offset in an assembly file to a source sequence point, using
 * Mono.Cecil with symbols. Results go into _resultsCache per key and loaded assemblies into
 * _assemblyCache per path, both filled through GetOrCreateValue. ClearCachedData disposes the
 * assemblies and empties both dictionaries, so the next lookup reads the file again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using SolvaVex.DebuggerSharedPro.ExtensionMethods;
using SolvaVex.Infrastructure.DataValues;

namespace SolvaVex.DebuggerSharedPro.Visualizer
{
    public class PdbInfoReader
    {
        private readonly Dictionary<string, AssemblyDefinition> _assemblyCache = new Dictionary<string, AssemblyDefinition>();
        private readonly Dictionary<string, SequencePoint> _resultsCache = new Dictionary<string, SequencePoint>();

        public SequencePoint FindSequencePoint(string assemblyFileName, int methodDefToken, int ilOffset)
        {
            if (ilOffset < 0)
            {
                throw new ArgumentException($"ILOffset cannot be a negative number, but was {ilOffset}", nameof(ilOffset));
            }
            
            // For file a.dll, token 6 and offset 12, the key is "a.dll6-12".
            var key = $"{assemblyFileName}{methodDefToken}-{ilOffset}";
            return _resultsCache.GetOrCreateValue(key, _ => FindSequencePointInternal(assemblyFileName, methodDefToken, ilOffset));
        }

        private SequencePoint FindSequencePointInternal(string assemblyFileName, int methodDefToken, int ilOffset)
        {
            var assembly = _assemblyCache.GetOrCreateValue(assemblyFileName, GetAssembly);
            var methodDefinition = (MethodDefinition)assembly.MainModule.LookupToken(methodDefToken);
            // Single throws when no instruction starts exactly at ilOffset, so the offset must
            // fall on an instruction boundary in that method's body.
            var lastSequencePoint = methodDefinition.Body.Instructions.Single(a => a.Offset == ilOffset).FindLastSequencePoint();
            return lastSequencePoint;
        }

        private static AssemblyDefinition GetAssembly(string assemblyFileName)
        {
            // Deferred mode reads metadata on demand, and ReadSymbols also loads the symbol file
            // that belongs to the assembly.
            var readerParameters = new ReaderParameters(ReadingMode.Deferred)
            {
                ReadSymbols = true
            };
            return AssemblyDefinition.ReadAssembly(assemblyFileName, readerParameters);
        }

        public void ClearCachedData()
        {
            foreach (var assembly in _assemblyCache.Values)
            {
                assembly.Dispose();
            }
            _assemblyCache.Clear();
            _resultsCache.Clear();
        }
    }
}
