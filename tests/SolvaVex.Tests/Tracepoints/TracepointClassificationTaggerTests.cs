using System.Linq;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Moq;
using SolvaVex.DebuggerSharedPro.Visualizer.TracePoints.Editor;
using Xunit;

namespace SolvaVex.Tests.Tracepoints
{
    public class TracepointClassificationTaggerTests
    {
        private static ITextSnapshot Snapshot(string text)
        {
            var snapshot = new Mock<ITextSnapshot>();
            snapshot.SetupGet(s => s.Length).Returns(text.Length);
            snapshot.Setup(s => s.GetText()).Returns(text);
            return snapshot.Object;
        }

        [Fact]
        public void EachBracedExpressionOfTheMessageIsClassifiedWhereTheEditorAsks()
        {
            var registry = new Mock<IClassificationTypeRegistryService>();
            var scopeType = new Mock<IClassificationType>().Object;
            registry.Setup(r => r.GetClassificationType("Tracepoint Curly Braces Scope")).Returns(scopeType);
            var tagger = new TracepointClassificationTagger(registry.Object);
            const string message = "x is {x}, y is {y + 1} and {unclosed";
            ITextSnapshot snapshot = Snapshot(message);

            var whole = tagger.GetTags(new NormalizedSnapshotSpanCollection(new SnapshotSpan(snapshot, 0, message.Length))).ToList();
            var start = tagger.GetTags(new NormalizedSnapshotSpanCollection(new SnapshotSpan(snapshot, 0, 8))).ToList();

            Assert.Equal(new[] { "{x}", "{y + 1}" }, whole.Select(tag => message.Substring(tag.Span.Start, tag.Span.Length)));
            Assert.All(whole, tag => Assert.Same(scopeType, tag.Tag.ClassificationType));
            Assert.Equal(new[] { "{x}" }, start.Select(tag => message.Substring(tag.Span.Start, tag.Span.Length)));
        }
    }
}
