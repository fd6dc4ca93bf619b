using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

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

        public static string SourcePath => ThisFile();

        private static string ThisFile([CallerFilePath] string path = null) => path;
    }
}
