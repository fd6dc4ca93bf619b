using System;
using System.Runtime.Serialization;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Services
{
    /// <summary>The place in a source file where a breakpoint actually stands.</summary>
    [DataContract]
    public sealed class FileLocation : IEquatable<FileLocation>
    {
        public FileLocation(string filePath, DebuggerPosition location)
        {
            FilePath = filePath;
            Location = location;
        }

        [DataMember]
        public string FilePath { get; private set; }

        [DataMember]
        public DebuggerPosition Location { get; private set; }

        public bool Equals(FileLocation other)
        {
            if (ReferenceEquals(other, null)) return false;
            return string.Equals(FilePath, other.FilePath, StringComparison.OrdinalIgnoreCase) && Location == other.Location;
        }

        public override bool Equals(object obj) => Equals(obj as FileLocation);

        public override int GetHashCode() =>
            (FilePath == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(FilePath)) * 397 ^ Location.GetHashCode();

        public static bool operator ==(FileLocation left, FileLocation right) =>
            ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);

        public static bool operator !=(FileLocation left, FileLocation right) => !(left == right);

        public override string ToString() => FilePath + Location;
    }
}
