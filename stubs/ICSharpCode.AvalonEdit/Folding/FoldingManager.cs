// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit, not served here): keeps the foldings of a document.
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit.Folding
{
    public class FoldingManager
    {
        private readonly List<NewFolding> _foldings = new List<NewFolding>();

        public FoldingManager(TextDocument document)
        {
        }

        public IEnumerable<NewFolding> AllFoldings => _foldings;

        /// <summary>A folding manager for the text area's document.</summary>
        public static FoldingManager Install(TextArea textArea)
        {
            return new FoldingManager(textArea.TextView.Document);
        }

        /// <summary>Removes the manager's foldings.</summary>
        public static void Uninstall(FoldingManager manager)
        {
            manager._foldings.Clear();
        }

        /// <summary>Replaces the foldings with new ones, keeping those after <paramref name="firstErrorOffset"/> (where the text does not parse) when it is set.</summary>
        public void UpdateFoldings(IEnumerable<NewFolding> newFoldings, int firstErrorOffset)
        {
            var kept = firstErrorOffset < 0 ? new List<NewFolding>() : _foldings.Where(f => f.StartOffset >= firstErrorOffset).ToList();
            _foldings.Clear();
            _foldings.AddRange(newFoldings.Where(f => firstErrorOffset < 0 || f.StartOffset < firstErrorOffset));
            _foldings.AddRange(kept);
        }
    }
}
