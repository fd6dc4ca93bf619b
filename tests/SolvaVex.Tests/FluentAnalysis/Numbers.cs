using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using static System.Math;

namespace SolvaVex.Tests.FluentAnalysis
{
    /// <summary>
    /// The debugged program's code for <see cref="JittedCodeEvaluatorTests"/>: compiled into the test assembly (the
    /// debugged program running), and read as source (what the extension analyses).
    /// </summary>
    public class Numbers
    {
        public int Factor = 10;

        public List<int> Run(int[] items)
        {
            var result = items.Where(x => x % 2 == 0).Select(x => x * Factor).ToList();
            return result;
        }

        public List<string> Describe(int[] items)
        {
            var described = items.Select(x => (Value: x, Bigger: Max(x, Factor))).Where(t => t.Bigger > t.Value)
                .Select(t => t.Value + " of " + Assembly.GetExecutingAssembly().GetName().Name).ToList();
            return described;
        }

        public static string SourcePath => ThisFile();

        private static string ThisFile([CallerFilePath] string path = null) => path;
    }
}
