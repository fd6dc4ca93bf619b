/*
 * Searches a Lucene index held in the given Directory, with one analyzer shared by the
 * LuceneIndexer that writes documents and the parser that reads queries. PrepareQuery escapes user
 * text, makes each word a prefix term unless it is quoted, ANDs the terms and excludes
 * $HasMembers. Search then refreshes a near-real-time SearcherManager built on the indexer's
 * writer and returns up to 100000 documents. Suggestions split each hit's Content field on " -|- "
 * and count distinct matching segments. One lock keeps searches and Close from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Util;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;
using SolvaVex.Infrastructure.Common.Extensions;
using SolvaVex.DebuggerSharedPro.Search;

namespace SolvaVex.DebuggerSharedPro.ExtensionMethods.Helpers.JsonSerializedDebugValues
{
    public class LuceneSearcher
    {
        private const int hitsLimit = 100000;
        private static readonly List<string> _searchableFields = new List<string> { "Content" };
        private object _searchLock = new object();
        private static readonly Analyzer _analyzer = CreateAnalyzer();
        public EventHandler OnFinishSearching;
        private Lucene.Net.Search.SearcherManager _searcherManager;
        private QueryParser _queryParser;
        private Directory _directory;
        public LuceneIndexer Indexer { get; }

        private static Analyzer CreateAnalyzer()
        {
            return Analyzer.NewAnonymous((fieldName, reader) =>
            {
                var tok = new WhitespaceTokenizer(LuceneVersion.LUCENE_48, reader);
                // The tokenizer splits on whitespace. The word-delimiter filter then runs with
                // every flag except English-possessive stemming, splitting on case changes and
                // digits and emitting parts, catenations and the original token. The lowercase
                // filter runs last.
                TokenStream output = new WordDelimiterFilter(LuceneVersion.LUCENE_48, tok, ~(WordDelimiterFlags.STEM_ENGLISH_POSSESSIVE),
                    CharArraySet.EMPTY_SET);
                output = new LowerCaseFilter(LuceneVersion.LUCENE_48, output);
                return new TokenStreamComponents(tok, output);
            });
        }

        public LuceneSearcher(Directory directory)
        {
            _directory = directory;
            _queryParser = new QueryParser(LuceneVersion.LUCENE_48, _searchableFields.First(), _analyzer);

            Indexer = new LuceneIndexer(_directory, _analyzer);
            var writer = GetIndexWriter();
            // applyAllDeletes is true and no SearcherFactory is given. Searchers from this manager
            // see the writer's uncommitted changes after each refresh.
            _searcherManager = new SearcherManager(writer, true, null);
        }

        private IndexWriter GetIndexWriter() => Indexer.GetWriter();

        private IEnumerable<Document> SearchInternal(IndexSearcher searcher, string searchQuery)
        {
            // A query made only of * and ? characters gets an empty list without being parsed.
            if (string.IsNullOrEmpty(searchQuery.Replace("*", "").Replace("?", "")))
                return new List<Document>();

            var searchQueryParser = _queryParser.Parse(searchQuery);
            var docs = searcher.Search(searchQueryParser, hitsLimit).ScoreDocs.Distinct();
            return docs.Select(x => searcher.Doc(x.Doc));
        }

        public List<Document> Search(String input)
        {
            if (string.IsNullOrEmpty(input)) return new List<Document>();
            var query = PrepareQuery(input);
            var result = new List<Document>();
            if (Indexer.IsClosed)
                return result;

            lock (_searchLock)
            {
                // Checked again inside the lock, because Close may run between the first check and
                // taking the lock.
                if (Indexer.IsClosed)
                    return result;

                using (GetIndexWriter().GetReader(true))
                {
                    // Blocks until refreshed, so the searcher includes documents added since the
                    // last search. The finally block releases it even if parsing or searching
                    // throws.
                    _searcherManager.MaybeRefreshBlocking();
                    var searcher = _searcherManager.Acquire();
                    try
                    {
                        return SearchInternal(searcher, query).ToList();
                    }
                    finally
                    {
                        _searcherManager.Release(searcher);
                    }
                }
            }
        }

        private string PrepareQuery(string queryStr)
        {
            // Reads queryStr[0], so the input must be non-empty; Search returns early on empty
            // input to ensure that.
            queryStr = RemoveFirstProblematicChar(queryStr);
            queryStr = EscapeSpecialCharacters(queryStr);
            var terms = queryStr.Split(new[] { ' ', '.' }, StringSplitOptions.RemoveEmptyEntries);
            // Example: "Foo.bar" gives "Foo* AND bar* NOT $HasMembers". A quoted word arrives
            // escaped as \"abc\" and is restored to the exact phrase "abc" with no star. A length
            // above 4 requires at least one character between the escaped quotes.
            terms = terms.Select(term => term.Length > 4 && term.StartsWith("\\\"") && term.EndsWith("\\\"") ? "\"" + term.Substring(2, term.Length - 4) + "\"" : term + "*").ToArray();
            return string.Join(" AND ", terms) + " NOT $HasMembers";
        }

        private string RemoveFirstProblematicChar(string queryStr)
        {
            var firstChar = queryStr[0];
            //1st optimization - not supported by Lucene
            if (firstChar == '*' || firstChar == '~')
            {
                return queryStr.Substring(1);
            }

            return queryStr;
        }

        private string EscapeSpecialCharacters(string queryStr)
        {
            // The backslash is replaced first, so the backslashes added for the other characters
            // are not doubled. The user's * and ? become literals, while PrepareQuery's appended *
            // stays a wildcard.
            return queryStr.Replace("\\", "\\\\")
                .Replace("[", "\\[").Replace("]", "\\]")
                .Replace("(", "\\(").Replace(")", "\\)")
                .Replace("?", "\\?")
                .Replace("\"", "\\\"").Replace("!", "\\!")
                .Replace("~", "\\~")
                .Replace("*", "\\*")
                .Replace(":", "\\:")
                .Replace("^", "\\^")
                .Replace("-", "\\-").Replace("/", "\\/")
                .Replace("{", "\\{").Replace("}", "\\}");
        }


        public IEnumerable<SearchSuggestion> GetSuggestions(string query)
        {
            var result = Search(query);
            return GetSuggestionsAfterSearch(query, result);
        }

        public IEnumerable<SearchSuggestion> GetSuggestionsAfterSearch(string query, IEnumerable<Document> docs)
        {
            // Each document contributes its first segment containing the query, and documents with
            // none are dropped. Segments are grouped after trimming, and each suggestion carries
            // the key without surrounding quotes plus its document count. Example: two documents
            // whose matching segment is "Name" give one suggestion Name with count 2.
            return
                (from doc in docs
                    let match = doc.GetField("Content").GetStringValue().Split(new[] { " -|- " }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault(match => match.Contains(query, false))
                    where match != null
                    select match
                    into res
                    group res by res.Trim()
                    into g
                    select new SearchSuggestion(g.Key.Trim('"'), g.Count(), query));
        }

        public void Close()
        {
            // Taken under the search lock, so no search holds a searcher while the manager and the
            // indexer are closed.
            lock (_searchLock)
            {
                _searcherManager?.Dispose();
                Indexer.Close();
            }
        }
    }
}
