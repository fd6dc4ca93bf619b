/*
 * Memoizes type-string resolution per analyzer instance, so each distinct string goes through the
 * base resolution once and later lookups return the stored TypeInfo.
 */
using System.Collections.Concurrent;
using Microsoft.CodeAnalysis;

namespace SolvaVex.Infrastructure.Roslyn.FindingTypes
{
    public class CachingDebuggerTypeStringAnalyzer : DebuggerTypeStringAnalyzer
    {
        private readonly ConcurrentDictionary<string, TypeInfo> _findTypeResults = new ConcurrentDictionary<string, TypeInfo>();

        public CachingDebuggerTypeStringAnalyzer(SemanticModel model, int debuggerPosition) : base(model, debuggerPosition)
        {
        }

        public override TypeInfo GetTypeInfo(string typeInCSharp)
        {
            // Keyed by the exact string. Concurrent first calls may each run the base lookup, but
            // only one result is kept. The class-part lookups inside IsFullNameOfAMethod also call
            // this virtual method, so they are cached too.
            return _findTypeResults.GetOrAdd(typeInCSharp, base.GetTypeInfo);
        }
    }
}
