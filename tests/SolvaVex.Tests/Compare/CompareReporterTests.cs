using System.IO;
using SolvaVex.DebuggerSharedPro.Commands.Compare;
using SolvaVex.Infrastructure.Common;
using Xunit;

namespace SolvaVex.Tests.Compare
{
    public class CompareReporterTests
    {
        [Fact]
        public void TheDiffToolGetsTwoFilesNamedAfterTheComparedValues()
        {
            // As ShowDiffViewer hands them to the diff tool: the right side first.
            var paths = CompareReporter.CreateFiles("Tea x2", "Jam x1", "order.Lines[0]", "saved <order> | \"old\"");
            try
            {
                Assert.Equal("Jam x1", File.ReadAllText(paths[0]));
                Assert.Equal("Tea x2", File.ReadAllText(paths[1]));
                Assert.StartsWith("saved order  old ", Path.GetFileName(paths[0]));
                Assert.StartsWith("order.Lines[0] ", Path.GetFileName(paths[1]));
            }
            finally
            {
                File.Delete(paths[0]);
                File.Delete(paths[1]);
            }

            // A long name keeps its end (the time and the extension) within the path length the tools accept.
            var longPaths = CompareReporter.CreateFiles("a", "b", new string('x', 300), "right");
            try
            {
                Assert.True(Path.GetFileName(longPaths[1]).Length <= 254 - Consts.TempFolder.Length);
                Assert.EndsWith("2.txt", longPaths[1]);
            }
            finally
            {
                File.Delete(longPaths[0]);
                File.Delete(longPaths[1]);
            }
        }
    }
}
