/*
 * Builds a Lucene index in the background from debugger properties. Callers post (property,
 * location, matchesFilter) tuples to an ActionBlock, whose worker threads turn them into documents
 * through a per-thread JsonDebugPropertyDocumentProvider and add them to one shared IndexWriter.
 * Initialize must run before anything is posted. EndIndexing completes the block and reports
 * progress from a timer until the queue drains, and Close waits for the work and disposes the
 * writer.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using DebuggerShared;
using Lucene.Net.Analysis;
using Lucene.Net.Index;
using Lucene.Net.Store;
using Lucene.Net.Util;
using SolvaVex.DebuggerSharedPro.ExtensionMethods.Helpers.JsonSerializedDebugValues;

namespace SolvaVex.DebuggerSharedPro.ExtensionMethods.Helpers.JsonSerializedDebugValues
{
    public class LuceneIndexer
    {
        private Analyzer _analyzer;
        private ActionBlock<object> _indexActionBlock;
        /// <summary>
        /// One provider per thread, because each provider reuses a single Document instance between
        /// calls.
        /// </summary>
        private ThreadLocal<IDocumentProvider> _documentProvider;
        private Timer _checkProgressTimer;
        private double _overalDocs;
        private IndexWriter _writer;
        public bool IsInIndexingProgress;
        private Directory _directory;
        private CancellationTokenSource _cancellationTokenSource;
        private int _totalIndexingJobs;

        public event Action<double> IndexProgressValueChanged;

        private double _indexProgressValue { get; set; }

        public double IndexProgressValue
        {
            get => _indexProgressValue;
            set
            {
                if (value != _indexProgressValue)
                {
                    _indexProgressValue = value;
                    IndexProgressValueChanged?.Invoke(value);
                }
            }
        }

        public bool IsClosed { get; set; }

        /// <summary>
        /// Starts signalled and is reset only while EndIndexing awaits completion, so
        /// CancelIndexingPendingTasks waits out that await.
        /// </summary>
        private ManualResetEvent _waitingForCompletionInProgress = new ManualResetEvent(true);

        public LuceneIndexer(Directory directory, Analyzer analyzer)
        {
            this._analyzer = analyzer;
            this._directory = directory;
        }

        public void Initialize()
        {
            GetWriter();

            _documentProvider = new ThreadLocal<IDocumentProvider>(() => { return new JsonDebugPropertyDocumentProvider(); });
            _cancellationTokenSource = new CancellationTokenSource();
            _indexActionBlock = new ActionBlock<object>(o =>
                                                                    {
                                                                        IndexDataInternal((ValueTuple<IVsDebugPropertyAbstraction, string, bool>) o);
                                                                    },
                                                        new ExecutionDataflowBlockOptions()
                                                        {
                                                            MaxDegreeOfParallelism = Math.Max(1, Environment.ProcessorCount / 2),
                                                            CancellationToken = _cancellationTokenSource.Token
                                                        });
            // Created without a schedule, so it does not fire until EndIndexing calls Change.
            _checkProgressTimer = new Timer(ProgressChanged);
            _totalIndexingJobs = 0;
        }

        public IndexWriter GetWriter()
        {
            if (_writer == null)
            {
                _writer = new IndexWriter(_directory, new IndexWriterConfig(LuceneVersion.LUCENE_48, _analyzer));
            }
            
            return _writer;
        }

        private void ProgressChanged(object state)
        {
            var inputCount = _indexActionBlock.InputCount;
            // Percentage of posted jobs no longer waiting in the block: 200 jobs with 50 queued
            // gives 100 - 25 = 75. This runs on a thread-pool thread, so IndexProgressValueChanged
            // is raised there too.
            IndexProgressValue = 100 - ((double) inputCount / (double) _totalIndexingJobs) * 100;
        }

        public void Cancel()
        {
            IsInIndexingProgress = false;
            DisposeOfCheckProgressTimer();
        }

        private void IndexDataInternal((IVsDebugPropertyAbstraction vsDebugPropertyAbstraction, string location, bool matchesFilter) obj)
        {
            try
            {
                // After Close, remaining items are dropped and the progress timer is stopped.
                if (IsClosed)
                {
                    Cancel();
                    return;
                }

                var doc = _documentProvider.Value.CreateDocument(obj);

                if(doc != null)
                {
                    _overalDocs++;
                    GetWriter().AddDocument(doc);
                }
            }
            catch (Exception ex)
            {
                global::DebuggerShared.Services.ErrorNotification.ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(ex.Message, ex, global::DebuggerShared.Services.ErrorNotification.WarnOrErrorLevel.Warn);
            }
        }

        public void IndexDataInBackground((IVsDebugPropertyAbstraction vsDebugPropertyAbstraction , string location, bool matchesFilter) toIndex)
        {
            // Every post is counted, giving ProgressChanged its total.
            ++_totalIndexingJobs;
            _indexActionBlock.Post(toIndex);
        }

        public async void EndIndexing()
        {
            if (this.IsClosed)
            {
                return;
            }
            
            // A null timer means EndIndexing or Cancel already ran since the last Initialize, so
            // the call is ignored.
            if (this._checkProgressTimer == null)
            {
                return ;
            }

            this._indexActionBlock.Complete();
            this.IsInIndexingProgress = true;
            this._checkProgressTimer.Change(0, 250);

            try
            {
                _waitingForCompletionInProgress.Reset();

                if (!_cancellationTokenSource.Token.IsCancellationRequested)
                {
                    // Skipped once pending tasks were cancelled; ConfigureAwait(true) resumes on
                    // the captured context.
                    await this._indexActionBlock.Completion.ConfigureAwait(true);
                }
            }
            finally
            {
                _waitingForCompletionInProgress.Set();
            }
            
            this.IsInIndexingProgress = false;

            DisposeOfCheckProgressTimer();
        }

        private void DisposeOfCheckProgressTimer()
        {
            this._checkProgressTimer?.Dispose();
            this._checkProgressTimer = null;
        }

        public void Close()
        {
            IsClosed = true;
            this._indexActionBlock?.Complete();

            // The completion wait is skipped once cancellation was requested.
            if (!_cancellationTokenSource.Token.IsCancellationRequested)
            {
                this._indexActionBlock?.Completion.Wait();
            }

            this._writer?.Dispose();

            this._writer = null;
        }

        internal void CancelIndexingPendingTasks()
        {            
            // Waits for a running EndIndexing to finish its await before cancelling the block's
            // token.
            _waitingForCompletionInProgress.WaitOne();
            _cancellationTokenSource.Cancel();
        }

        internal void Reset()
        {
            // Clears every document from the existing writer. Initialize then keeps that writer
            // and builds a new block, providers, token source and timer, with the job count at
            // zero.
            this._writer.DeleteAll();
            this.Initialize();
        }
    }
}
