using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Services.DebugVisualizers;
using SolvaVex.StatementVisualization.SpecialDataValues;
using Visualizer2010.Misc;
using Xunit;

namespace SolvaVex.Tests.Margin
{
    public class DebugVisualizerServiceTests
    {
        private class VisualizableValue : PrimitiveDataValue, ISupportsVisualizers
        {
            public VisualizableValue() : base("<html/>") { }

            public IEnumerable<DebuggerVisualization> GetVisualizerInfos()
            {
                return new[] { new DebuggerVisualization("HTML Visualizer"), new DebuggerVisualization("Text Visualizer") };
            }
        }

        [Fact]
        public void VisualizersComeFromTheValueOnlyWhenItSupportsThem()
        {
            var service = new DebugVisualizerService();

            Assert.Equal(new[] { "HTML Visualizer", "Text Visualizer" }, service.GetVisualizers(new VisualizableValue()).Select(v => v.Name));
            Assert.Empty(service.GetVisualizers(new PrimitiveDataValue(3)));
        }
    }
}
