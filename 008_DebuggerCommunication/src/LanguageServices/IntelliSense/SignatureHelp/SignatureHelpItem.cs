/*
 * One signature entry for signature help, with value equality over Name, Label, Documentation and
 * the parameter sequence; StructuredDocumentation affects neither Equals nor GetHashCode.
 */
using System.Collections.Generic;
using System.Linq;

namespace SolvaVex.CloudDebugger.Protocol.Intellisense.SignatureHelp
{
    public class SignatureHelpItem
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Documentation { get; set; }
        public IEnumerable<SignatureHelpParameter> Parameters { get; set; }
        public DocumentationComment StructuredDocumentation { get; set; }

        public override bool Equals(object obj)
        {
            var item = obj as SignatureHelpItem;
            if (item == null)
                return false;
            return
                Name == item.Name &&
                Label == item.Label &&
                Documentation == item.Documentation &&
                Parameters.SequenceEqual(item.Parameters);
        }

        public override int GetHashCode()
        {
            return 17 * Name.GetHashCode() +
                23 * Label.GetHashCode() +
                31 * (Documentation == null ? 0 : Documentation.GetHashCode()) +
                Parameters.Aggregate(37, (current, element) => current + element.GetHashCode());
        }
    }
}
