namespace DebuggerShared
{
    /// <summary>A value the user saved to a file to compare against later: its name, type and file.</summary>
    public class SavedValueUniques
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string FilePath { get; set; }
    }
}
