// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit, not served here): the registry of highlighting definitions by name.
// It starts with AvalonEdit's built-in C# and XML modes, by the names of their colours.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public class HighlightingManager : IHighlightingDefinitionReferenceResolver
    {
        private readonly Dictionary<string, IHighlightingDefinition> _definitions =
            new Dictionary<string, IHighlightingDefinition>(StringComparer.OrdinalIgnoreCase);

        public static HighlightingManager Instance { get; } = new HighlightingManager();

        public HighlightingManager()
        {
            Register("C#", "Comment", "String", "Char", "Preprocessor", "Punctuation", "ValueTypes", "ReferenceTypes",
                "MethodCall", "NumberLiteral", "ThisOrBaseReference", "NullOrValueKeywords", "Keywords", "GotoKeywords",
                "ContextKeywords", "ExceptionKeywords", "CheckedKeyword", "UnsafeKeywords", "OperatorKeywords",
                "ParameterModifiers", "Modifiers", "Visibility", "NamespaceKeywords", "GetSetAddRemove", "TrueFalse",
                "TypeKeywords", "SemanticKeywords");
            Register("XML", "Comment", "CData", "DocType", "XmlDeclaration", "XmlTag", "AttributeName", "AttributeValue",
                "Entity", "BrokenEntity");
        }

        public IHighlightingDefinition GetDefinition(string name)
        {
            return name != null && _definitions.TryGetValue(name, out var definition) ? definition : null;
        }

        public void RegisterHighlighting(IHighlightingDefinition definition)
        {
            _definitions[definition.Name] = definition;
        }

        private void Register(string name, params string[] colorNames)
        {
            RegisterHighlighting(new HighlightingDefinition(name, colorNames.Select(c => new HighlightingColor { Name = c })));
        }
    }
}
