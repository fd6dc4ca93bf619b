namespace SolvaVex.CloudDebugger.Protocol
{
    public class OzValue
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Type { get; set; }
        public bool HasChildren { get; set; }
        public string InternalName { get; set; }
    }
}
