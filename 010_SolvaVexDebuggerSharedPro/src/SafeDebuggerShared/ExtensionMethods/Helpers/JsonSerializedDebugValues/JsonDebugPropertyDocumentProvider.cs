/*
 * Turns one debugger property, with its location and a collection-filter flag, into a Lucene
 * document with three stored text fields. The Document and its Field objects are built once in the
 * constructor, and each call only overwrites their values. Every call therefore returns the same
 * instance, so a caller must add it to the index before calling the same provider again.
 */
using DebuggerShared;
using Lucene.Net.Documents;
using SolvaVex.Infrastructure.Common.Extensions;
using static DebuggerShared.DebuggerNameAndValueStringParser;
using Field = Lucene.Net.Documents.Field;

namespace SolvaVex.DebuggerSharedPro.ExtensionMethods.Helpers.JsonSerializedDebugValues
{
    public class JsonDebugPropertyDocumentProvider : IDocumentProvider
    {
        private readonly Document _document;
        private readonly Field _contentField;
        private readonly Field _locationField;
        private readonly Field _matchesCollectionFilter;

        public const string Separator = " -|- ";

        public JsonDebugPropertyDocumentProvider()
        {

            _document = new Document();
            _contentField = CreateField("Content", string.Empty);
            _locationField = CreateField("Location", string.Empty);
            _matchesCollectionFilter = CreateField("MatchesCollectionFilter", true.ToString());

            _document.Add(_contentField);
            _document.Add(_locationField);
            _document.Add(_matchesCollectionFilter);
        }

        public Document CreateDocument((IVsDebugPropertyAbstraction debugProperty, string location, bool matchesFilter) toIndex)
        {
            var (debugProperty, location, matchesFilter) = toIndex;

            if (debugProperty.Type.IsAnonymousType())
            {
                // Anonymous-typed properties give null, which LuceneIndexer treats as nothing to
                // add.
                return null;
            }

            // Display names accepted by IsCollectionIndex are left out. For DisplayName Name and
            // Value "Bob" (quotes included) the content is Name -|- Bob; for a collection element
            // only Bob remains.
            string indexContent = !IsCollectionIndex(debugProperty.DisplayName)
                                      ? debugProperty.DisplayName + Separator + debugProperty.Value.Trim('"')
                                      : debugProperty.Value.Trim('"');

            var indexLocation = location ?? string.Empty;
            var filter = matchesFilter.ToString();

            _contentField.SetStringValue(indexContent);
            _locationField.SetStringValue(indexLocation);
            _matchesCollectionFilter.SetStringValue(filter);

            return _document;
        }

        private Field CreateField(string fieldName, string v)
        {
            return new TextField(fieldName, v, Field.Store.YES);
        }

    }
}
