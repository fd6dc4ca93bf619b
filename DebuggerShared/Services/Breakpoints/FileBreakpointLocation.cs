using System;
using System.Runtime.Serialization;

namespace DebuggerShared.Services
{
    /// <summary>A breakpoint set at a line and column of a source file.</summary>
    [DataContract]
    public sealed class FileBreakpointLocation : BreakpointLocation, IEquatable<FileBreakpointLocation>
    {
        public FileBreakpointLocation(string file, int fileLine, int fileColumn)
        {
            File = file;
            FileLine = fileLine;
            FileColumn = fileColumn;
        }

        [DataMember]
        public string File { get; private set; }

        [DataMember]
        public int FileLine { get; private set; }

        [DataMember]
        public int FileColumn { get; private set; }

        public bool Equals(FileBreakpointLocation other)
        {
            if (ReferenceEquals(other, null)) return false;
            return string.Equals(File, other.File, StringComparison.OrdinalIgnoreCase) && FileLine == other.FileLine && FileColumn == other.FileColumn;
        }

        public override bool Equals(object obj) => Equals(obj as FileBreakpointLocation);

        public override int GetHashCode() =>
            ((File == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(File)) * 397 ^ FileLine) * 397 ^ FileColumn;

        public override string ToString() => $"{File}({FileLine},{FileColumn})";
    }
}
