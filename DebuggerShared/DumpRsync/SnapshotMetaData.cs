namespace DumpRsync
{
    /// <summary>
    /// What the cloud debugger server is told about an uploaded snapshot (dump): it is written beside the dump as a
    /// metadata file, kept with the process's signature, and read back when the upload completes.
    /// </summary>
    public class SnapshotMetaData
    {
        public string Id { get; set; }

        public string SessionId { get; set; }

        public string VersionID { get; set; }

        public string ProcessName { get; set; }

        public string[] Pdbs { get; set; }

        /// <summary>
        /// The snapshot whose signature a delta was computed against; null for a full dump.
        /// </summary>
        public string SourceSnapshotId { get; set; }
    }
}
