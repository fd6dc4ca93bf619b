/*
 * Carries two string renderings of an export, one C#, one JSON.
 */
namespace SolvaVex.CloudDebugger.Protocol.Export
{
    public class OzExportResult
    {
        public string CSharpOutput { get; set; }
        public string JsonOutput { get; set; }
    }
}
