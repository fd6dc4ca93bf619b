using System;
using System.IO;
using System.Linq;
using SolvaVex.Infrastructure.ExtensionMethods;
using Xunit;

namespace SolvaVex.Tests.Infrastructure
{
    public class StreamAndPathExtensionsTests
    {
        [Fact]
        public void AStringWrittenToAStreamReadsBackWholeAcrossBufferBoundaries()
        {
            var text = "x" + string.Concat(Enumerable.Repeat("ä€𝄞", 700));
            using (var stream = new MemoryStream())
            {
                stream.WriteString(text);
                stream.Position = 0;

                Assert.Equal(text, stream.ReadString());
            }
        }

        [Fact]
        public void FileNamesCompareIgnoringCase()
        {
            Assert.True(@"C:\Src\Program.cs".IsSameFileName(@"c:\src\PROGRAM.CS"));
            Assert.False("a.cs".IsSameFileName("b.cs"));
        }

        [Fact]
        public void AnExistingFileGetsAFreshNameInTheSameFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "pe-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var existing = Path.Combine(folder, "report.xlsx");
            File.WriteAllText(existing, "");

            var fresh = existing.ValidateFileNameNotExist();

            Assert.Equal(folder, Path.GetDirectoryName(fresh));
            Assert.StartsWith("report_", Path.GetFileName(fresh));
            Assert.EndsWith(".xlsx", fresh);
            Assert.Equal(Path.Combine(folder, "new.xlsx"), Path.Combine(folder, "new.xlsx").ValidateFileNameNotExist());
            Directory.Delete(folder, true);
        }

        [Fact]
        public void InvalidFileNameCharactersAreReplaced()
        {
            Assert.Equal("a b c", "a/b\0c".RemoveFileNameInvalidCharacters());
            Assert.Equal("a_b", "a/b".RemoveFileNameInvalidCharacters("_"));
        }
    }
}
