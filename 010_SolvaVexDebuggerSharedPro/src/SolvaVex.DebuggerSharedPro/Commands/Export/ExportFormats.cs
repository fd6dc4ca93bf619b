/*
 * Lists the formats an export can be written in: XML, JSON, C# or Excel.
 */
namespace SolvaVex.DebuggerSharedPro.Commands.Export
{
    public enum ExportFormats
    {
        Xml,
        Json,
        CSharp,
        Excel,
    }
}
