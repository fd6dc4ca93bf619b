using System.ComponentModel.Composition;
using DebuggerShared.Services;
using DebuggerShared.Visualizer;
using SafeDebuggerShared.Visualizer.Controller;
using SolvaVex.Infrastructure.Roslyn.FindingTypes;

namespace DebuggerShared.Package.VisualizerShared
{
    /// <summary>Finds the types the debugger names (C# type strings) in the code where the debugger broke.</summary>
    [Export]
    public class TypeFinder
    {
        /// <summary>The type of a debugger type string; a type info without symbol outside break mode.</summary>
        public static TypeInfo GetTypeInfo(string typeInCSharp)
        {
            DebuggerBreakParseData parseData = VisualStudioServices.ComponentModel?.GetService<DebugController>()?.GetUpdatedParseData();
            if (parseData?.SemanticModel == null || string.IsNullOrEmpty(typeInCSharp))
            {
                return new TypeInfo();
            }
            return new DebuggerTypeStringAnalyzer(parseData.SemanticModel, parseData.DebuggerPosition).GetTypeInfo(typeInCSharp);
        }
    }
}
