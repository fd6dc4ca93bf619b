// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit, not served here): finds the definitions a definition refers to.
namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinitionReferenceResolver
    {
        IHighlightingDefinition GetDefinition(string name);
    }
}
