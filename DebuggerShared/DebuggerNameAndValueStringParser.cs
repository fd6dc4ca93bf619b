namespace DebuggerShared
{
    /// <summary>Reads the names and values the debugger shows.</summary>
    public static class DebuggerNameAndValueStringParser
    {
        /// <summary>Whether the debugger's name is an item of a collection ("[0]", "[\"key\"]", "[1, 2]") rather than a member.</summary>
        public static bool IsCollectionIndex(string name)
        {
            return !string.IsNullOrEmpty(name) && name[0] == '[' && name[name.Length - 1] == ']';
        }
    }
}
