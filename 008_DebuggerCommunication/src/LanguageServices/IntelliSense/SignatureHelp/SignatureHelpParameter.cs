namespace SolvaVex.CloudDebugger.Protocol.Intellisense.SignatureHelp
{
    public class SignatureHelpParameter
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Documentation { get; set; }

        public override bool Equals(object obj)
        {
            var parameter = obj as SignatureHelpParameter;
            if (parameter == null)
                return false;
            return
                Name == parameter.Name &&
                Label == parameter.Label &&
                Documentation == parameter.Documentation;
        }

        public override int GetHashCode()
        {
            return 17 * (Name?.GetHashCode() ?? 0) +
                23 * (Label?.GetHashCode() ?? 0) +
                31 * (Documentation?.GetHashCode() ?? 0);
        }
    }
}
